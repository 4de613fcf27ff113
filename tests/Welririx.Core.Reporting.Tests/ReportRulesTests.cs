/*
 * Runs the ad hoc report business objects against the test database and checks what each rule
 * yields: row counts per filter condition, bracket grouping, DISTINCT, the added key column,
 * validation failures, saving and per-user listing. Most cases build an Employee report through
 * the Reports helpers and execute it with Run, so a failed run stops the case with the outcome's
 * message. Expected counts rest on the database's employee rows: nine in all, two of them sharing
 * the last name Berg.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Xunit;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>The rules that running, validating and saving a report rest on, on the module's business objects.</summary>
    public class ReportRulesTests : DbTest
    {
        /// <summary>
        /// Passes a null pager by ref for RunReport to fill, asserts Success with the outcome's
        /// message as failure text, and returns the first table of the filled pager.
        /// </summary>
        private static DataTablePager Run(AdhocReport report)
        {
            DataSetPager result = null;
            Result outcome = report.RunReport(ref result);
            Assert.True(outcome == Result.Success, outcome.Message);
            return result.Tables[0];
        }

        /// <summary>
        /// Each row pairs a property, condition and value with the count expected from the nine
        /// employees; IsBetween takes both bounds in one comma-separated value, and IsEmpty and
        /// IsNotEmpty still pass an empty string, giving 0 and all 9 rows.
        /// </summary>
        [Theory]
        [InlineData("LastName", AdhocCondition.EqualTo, "Berg", 2)]
        [InlineData("LastName", AdhocCondition.NotEqualTo, "Berg", 7)]
        [InlineData("LastName", AdhocCondition.IsBetween, "B,F", 4)]
        [InlineData("LastName", AdhocCondition.StartsWith, "B", 2)]
        [InlineData("LastName", AdhocCondition.Contains, "un", 2)]
        [InlineData("LastName", AdhocCondition.EndsWith, "d", 3)]
        [InlineData("LastName", AdhocCondition.LessThan, "D", 2)]
        [InlineData("LastName", AdhocCondition.IsEmpty, "", 0)]
        [InlineData("LastName", AdhocCondition.IsNotEmpty, "", 9)]
        [InlineData("Salary", AdhocCondition.GreaterThan, "60000", 3)]
        [InlineData("Salary", AdhocCondition.LessThanOrEqualTo, "48000", 2)]
        [InlineData("Salary", AdhocCondition.GreaterThanOrEqualTo, "70250", 1)]
        [InlineData("VacationDays", AdhocCondition.IsMultipleOf, "5", 5)]
        [InlineData("HireDate", AdhocCondition.EqualTo, "2014-06-15", 1)]
        public void EachConditionSelectsItsRows(string property, AdhocCondition condition, string value, int rows)
        {
            // The report outputs only LastName, so a filtered property such as Salary or HireDate
            // need not be an output column.
            AdhocReport report = Reports.Employees("LastName");
            Reports.Filter(report, property, condition, value);
            Assert.Equal(rows, Run(report).Rows.Count);
        }

        [Fact]
        public void ConcatinatorsAndBracketsGroupTheFilters()
        {
            AdhocReport report = Reports.Employees("LastName");
            // Without brackets the three filters give 5 rows, consistent with AND applying before
            // OR: department 3, or department 4 with a salary under 60000.
            AdhocReportFilter first = Reports.Filter(report, "DepartmentKey", AdhocCondition.EqualTo, "3", Concatinator.Or);
            AdhocReportFilter second = Reports.Filter(report, "DepartmentKey", AdhocCondition.EqualTo, "4", Concatinator.And);
            Reports.Filter(report, "Salary", AdhocCondition.LessThan, "60000");
            Assert.Equal(5, Run(report).Rows.Count);

            // Opening a bracket on the first filter and closing it on the second makes the OR
            // apply first, so the salary limit covers both departments and only 2 rows remain.
            first.Grouping1 = true;
            second.Grouping3 = true;
            Assert.Equal(2, Run(report).Rows.Count);
            Assert.Contains("(", report.ReportQuery);

            // With the closing bracket cleared the opening one is left unmatched, and validation
            // reports a Warning.
            second.Grouping3 = false;
            Assert.Equal(ResultSeverity.Warning, report.ValidateReportRun().Severity);
        }

        [Fact]
        public void DistinctDropsRepeatedRows()
        {
            // All nine employees listed by LastName; the two Berg rows are identical in the one
            // selected column, so DISTINCT drops one of them, giving 8.
            AdhocReport report = Reports.Employees("LastName");
            Assert.Equal(9, Run(report).Rows.Count);
            report.Distinct = true;
            Assert.Equal(8, Run(report).Rows.Count);
            Assert.Contains("DISTINCT", report.ReportQuery);
        }

        [Fact]
        public void KeyColumnComesFirstWhenOnlyTheIdColumnIsChosen()
        {
            // Only the ID column and Salary are chosen, yet the run puts EMPKEY first with caption
            // Employee.EmployeeKey, which moves EmployeeID to the second position.
            AdhocReport report = Reports.Employees("EmployeeID", "Salary");
            DataTablePager table = Run(report);
            Assert.Equal("EMPKEY", table.Columns[0].ColumnName);
            Assert.Equal("Employee.EmployeeKey", table.Columns[0].Caption);
            Assert.Equal("Employee.EmployeeID", table.Columns[1].Caption);
            // The column collection tells the two cases apart: the ID column is selected while the
            // key column is not, which is when the key is put in front.
            Assert.True(report.ReportColumns.IdColumnSelected() && !report.ReportColumns.KeyColumnSelected());
            Assert.NotNull(report.AssociatedData());

            // When the key is chosen explicitly with the ID, EMPID sits at index 1, so the key
            // does not appear a second time ahead of it.
            Assert.Equal("EMPID", Run(Reports.Employees("EmployeeKey", "EmployeeID")).Columns[1].ColumnName);
        }

        [Fact]
        public void IncompleteOrWronglyTypedFiltersAreRejected()
        {
            // A report with no business item and one with an item but no output columns both fail
            // validation with a Warning.
            AdhocReport noTable = Reports.New<AdhocReport>();
            Assert.Equal(ResultSeverity.Warning, noTable.ValidateReportRun().Severity);
            Assert.Equal(ResultSeverity.Warning, Reports.Employees().ValidateReportRun().Severity);

            AdhocReport report = Reports.Employees("LastName");
            AdhocReportFilter filter = Reports.Filter(report, "Salary", AdhocCondition.EqualTo, "abc");
            // Setting the column type to DECIMAL makes the text abc an invalid value for the
            // Salary filter.
            filter.ColumnType = "DECIMAL";
            Assert.True(filter.ValidatePropertyValue().Severity >= ResultSeverity.Warning);
            DataSetPager result = null;
            // RunReport refuses the invalid filter with a Warning and leaves the ref pager null,
            // so a caller must check the result before using it.
            Assert.Equal(ResultSeverity.Warning, report.RunReport(ref result).Severity);
            Assert.Null(result);

            // An empty value on a condition that needs one is reported, and the message names the
            // value.
            filter.PropertyValue = "";
            Assert.Contains("value", report.ValidateReportRun().Message);
            filter.PropertyValue = "1";
            // The condition must suit the column type: StartsWith is rejected on DECIMAL while
            // IsBetween is accepted, and DaysBeyond is accepted on TIMESTAMP but rejected on
            // VARCHAR.
            filter.Condition = AdhocCondition.StartsWith;
            Assert.True(filter.CheckColumnType().Severity >= ResultSeverity.Warning);
            filter.Condition = AdhocCondition.IsBetween;
            Assert.True(filter.CheckColumnType().IsSuccess);
            filter.Condition = AdhocCondition.DaysBeyond;
            filter.ColumnType = "TIMESTAMP";
            Assert.True(filter.CheckColumnType().IsSuccess);
            filter.ColumnType = "VARCHAR";
            Assert.True(filter.CheckColumnType().Severity >= ResultSeverity.Warning);
        }

        [Fact]
        public void RenamingACategoryByItsKeyKeepsItsRowAndParent()
        {
            // Adds a category under parent 2 so the parent can be checked after a later update.
            AdhocReportCategory child = Reports.New<AdhocReportCategory>();
            child.CategoryName = "Child";
            child.Parent.ReportCategoryKey = 2;
            Assert.True(child.Add().IsSuccess);

            // The second object carries only the key and the new name, never a parent, yet the
            // query finds CATPARENTKEY still 2 after Update.
            AdhocReportCategory renamed = Reports.New<AdhocReportCategory>();
            renamed.ReportCategoryKey = child.ReportCategoryKey;
            renamed.CategoryName = "Renamed";
            Assert.True(renamed.Update().IsSuccess);
            Assert.Equal(2L, Db.Scalar("SELECT CATPARENTKEY FROM ADHOCREPORTCATEGORY WHERE CATNAME = 'Renamed' AND CATKEY = @p0", child.ReportCategoryKey));
            // Four rows in total after one Add and one Update shows the rename changed the
            // existing row instead of inserting another.
            Assert.Equal(4L, Db.Scalar("SELECT COUNT(*) FROM ADHOCREPORTCATEGORY"));
        }

        [Fact]
        public void SavingWritesTheReportAndDeletesTheListedChildren()
        {
            // Two output columns and two filters, the first joined to the next with And, saved
            // with an empty deletion list so nothing is removed.
            AdhocReport report = Reports.Employees("LastName", "Salary");
            report.ReportName = "Saved";
            report.ReportScope = ReportScope.Private;
            Reports.Filter(report, "Salary", AdhocCondition.GreaterThan, "50000", Concatinator.And);
            Reports.Filter(report, "VacationDays", AdhocCondition.LessThan, "25");
            Assert.True(report.SaveReportInternal(new List<IComponent>()).IsSuccess);

            AdhocReport loaded = Reports.New<AdhocReport>();
            loaded.ReportKey = report.ReportKey;
            Assert.True(loaded.LoadByKey().IsSuccess);
            Assert.Equal(2, loaded.ReportFilters.Count);
            // The saved report records admin, the current user, as AddedBy.
            Assert.Equal("admin", loaded.AddedBy);

            // Children taken out of the collections must also be passed to SaveReportInternal; the
            // counts afterwards show the listed filter and column rows were deleted, leaving one
            // of each.
            var deleted = new List<IComponent> { loaded.ReportFilters[1], loaded.ReportColumns[1] };
            ((IComponentCollection)loaded.ReportFilters).Remove(deleted[0]);
            ((IComponentCollection)loaded.ReportColumns).Remove(deleted[1]);
            // The remaining filter is now the last one, so its concatinator is cleared to None
            // before saving.
            loaded.ReportFilters[0].Concatinator = Concatinator.None;
            Assert.True(loaded.SaveReportInternal(deleted).IsSuccess);
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM ADHOCREPORTFILTER WHERE RPTKEY = @p0", report.ReportKey));
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM ADHOCOUTPUTCOL WHERE RPTKEY = @p0", report.ReportKey));

            // A second report under an existing name fails to save.
            AdhocReport twin = Reports.Employees("LastName");
            twin.ReportName = "Saved";
            Assert.True(twin.SaveReportInternal(new List<IComponent>()).HasFailed);
        }

        [Fact]
        public void MyReportsArePrivatePerUserAndPublicPerCategory()
        {
            // Mine keeps the default scope and is listed as private; Shared is public in category
            // 2.
            AdhocReport mine = Reports.Employees("LastName");
            mine.ReportName = "Mine";
            Assert.True(mine.SaveReportInternal(new List<IComponent>()).IsSuccess);
            AdhocReport shared = Reports.Employees("LastName");
            shared.ReportName = "Shared";
            shared.ReportScope = ReportScope.Public;
            shared.ReportCategory.ReportCategoryKey = 2;
            Assert.True(shared.SaveReportInternal(new List<IComponent>()).IsSuccess);

            AdhocReportCollection reports = Reports.New<AdhocReportCollection>();
            // Loading private reports gives only Mine, and loading public ones with 2 gives only
            // Shared.
            reports.LoadMyReports(ReportScope.Private, 1);
            Assert.Equal(new[] { "Mine" }, reports.Select(r => r.ReportName).ToArray());
            reports = Reports.New<AdhocReportCollection>();
            reports.LoadMyReports(ReportScope.Public, 2);
            Assert.Equal(new[] { "Shared" }, reports.Select(r => r.ReportName).ToArray());

            // Switching the current user to clerk hides admin's private report, and LoadMyReports
            // returns NoDataFound rather than an empty success.
            ServerApplication.CurrentUserOverride = AccessUser.Load("clerk");
            reports = Reports.New<AdhocReportCollection>();
            Assert.Equal(Result.NoDataFound, reports.LoadMyReports(ReportScope.Private, 1));
        }
    }
}
