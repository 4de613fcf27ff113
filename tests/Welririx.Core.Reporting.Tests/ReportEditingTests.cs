/*
 * Drives the Ad Hoc Reporting applet as admin by posting its events, then checks the returned
 * commands, messages and grid rows and, through Sql, the stored rows behind them. Helpers come
 * from ScreenTests by static import: Seed saves a report and returns its key, Criteria gives a
 * session whose filter and output grids hold LastName and Salary rows, and Node gives the value
 * that checks a named property in the property popup. Tree node ids are built from keys,
 * PrivateRpt(key) for admin's own reports and PublicRpt(key)_Cat(n) for public ones. Each test
 * seeds under its own report name because the shared host keeps one database.
 */
using System.Text.RegularExpressions;
using Xunit;
using static Welririx.Core.Reporting.Tests.ScreenTests;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>A report's criteria, saving, opening, running and housekeeping on the Ad Hoc Reporting screen, through the pages.</summary>
    [Collection("web")]
    public class ReportEditingTests
    {
        private readonly WebHost _host;

        public ReportEditingTests(WebHost host)
        {
            _host = host;
        }

        /// <summary>admin's screen with "My Ad Hoc Reports" expanded.</summary>
        private Session Admin()
        {
            // Expanding PrivateRpt loads its child nodes, so the report nodes built by Mine can
            // then be selected, copied or deleted.
            return _host.NewSession().Launch(Applet, "admin").Post("PopulateNodeChildren", Tree, "PrivateRpt");
        }

        private static string Mine(int key)
        {
            // For key 7 this gives PrivateRpt(7).
            return "PrivateRpt(" + key + ")";
        }

        [Fact]
        public void PropertiesArePickedForFiltersAndColumns()
        {
            Session s = Criteria(_host.NewSession().Launch(Applet, "admin"));
            // Grid rows come back pipe-joined: the first field is the row key that deletes and
            // field postings use, the second is the order, and every filter but the last is joined
            // by And.
            Assert.Equal(new[] { "2|1|||Employee.LastName|EqualTo||||And|VARCHAR", "3|2|||Employee.Salary|EqualTo||||None|DECIMAL" }, s.Rows(F));
            Assert.Equal(new[] { "2|1|Employee.LastName|LastName|", "3|2|Employee.Salary|Salary|" }, s.Rows(O));
            // The condition list follows the property's type: the VARCHAR row offers StartsWith
            // and the DECIMAL row IsMultipleOf; each DoesNotContain reads the commands of the post
            // just made.
            Assert.Contains(F + "!gcCondition \"starts with\" StartsWith", s.Post("FilterRowChanging", "arg", "2").Commands);
            Assert.DoesNotContain("IsMultipleOf", s.Commands);
            Assert.Contains(F + "!gcCondition \"is a multiple of\" IsMultipleOf", s.Post("FilterRowChanging", "arg", "3").Commands);
            Assert.DoesNotContain("StartsWith", s.Commands);

            // Picking a property for output row 3 replaces Salary with HireDate in place, keeping
            // the row's key and order.
            s.Post("OnSelectColumn", "source", O + "!gcOpColPropName!3").OpenPopup();
            s.Post("OnOk", "trProperties.checked", Node(s, "HireDate"));
            // The row picked in the value popup ends up in filter row 2's value field.
            s.Post("OnSelectPropertyValue", "source", F + "!gcPropertyValue!2").OpenPopup().Post("OnSelect", "sGrid.selected", "3");
            Assert.Equal("2|1|||Employee.LastName|EqualTo|N|||And|VARCHAR", s.Rows(F)[0]);
            Assert.Equal("3|2|Employee.HireDate|HireDate|", s.Rows(O)[1]);
        }

        [Fact]
        public void PropertiesNeedTheBusinessItemFirst()
        {
            Session s = _host.NewSession().Launch(Applet, "admin").Post("OnCreatePrivateReport", Tree, "PrivateRpt");
            Assert.Contains("Select the Business Item before choosing the property.", s.Post("OnSelectMultipleProperties").Messages);
            Assert.Contains("Select the Business Item before choosing the property.", s.Post("OnSelectColumn", "source", F + "!gcColumnName").Messages);
        }

        [Fact]
        public void GridRowsAreAddedChangedAndDeleted()
        {
            Session s = Criteria(_host.NewSession().Launch(Applet, "admin"));
            // One post both deletes filter row 2 and renames output column 3.
            s.Post(null, F + ".delete", "2", O + ".3.gcDisplayName", "Pay");
            // With row 2 gone, row 3 moves to order 1 and, being last, takes None; once row 4 is
            // added after it, row 3 switches to And.
            Assert.Equal(new[] { "3|1|||Employee.Salary|EqualTo||||None|DECIMAL" }, s.Rows(F));
            Assert.Equal("3|2|Employee.Salary|Pay|", s.Rows(O)[1]);

            s.Post("OnSelectColumn", "source", F + "!gcColumnName").OpenPopup();
            s.Post("OnOk", "trProperties.checked", Node(s, "FirstName"));
            // Fields for the row just added are posted under .new, and the row receives the next
            // key, 4.
            s.Post(null, F + ".new.gcCondition", "StartsWith", F + ".new.gcPropertyValue", "J");
            Assert.Equal("4|2|||Employee.FirstName|StartsWith|J|||None|VARCHAR", s.Rows(F)[1]);
            Assert.Equal("3|1|||Employee.Salary|EqualTo||||And|DECIMAL", s.Rows(F)[0]);
        }

        [Fact]
        public void TheLastRowCannotBeDeleted()
        {
            Session s = Criteria(_host.NewSession().Launch(Applet, "admin")).Post(null, O + ".delete", "3");
            // Deleting row 3 left only row 2, so this deletion is refused and the row stays.
            Assert.Contains("This row cannot be deleted, at least one row is required for the report", s.Post(null, O + ".delete", "2").Messages);
            Assert.Equal(new[] { "2|1|Employee.LastName|LastName|" }, s.Rows(O));
        }

        [Fact]
        public void SavingValidatesThenTheTreeShowsTheReport()
        {
            // An empty new report reports both required fields in one save.
            Session s = _host.NewSession().Launch(Applet, "admin").Post("OnCreatePrivateReport", Tree, "PrivateRpt").Post("OnSaveButtonClicked");
            string first = s.Messages;
            Assert.Contains("Report Name is required", first);
            Assert.Contains("Report Based On is required", first);
            // Criteria alone leaves the filter values empty, so the save stops at the Salary
            // filter.
            Assert.Contains("Filter on Employee.Salary: enter a value.", Criteria(s).Post("OnSaveButtonClicked", C + "rptName", "Saved").Messages);

            s.Post("OnSaveButtonClicked", F + ".2.gcPropertyValue", "Berg", F + ".3.gcPropertyValue", "66000");
            // The new report's key is read from the tree node command; 4 stored rows means two
            // filters plus two output columns.
            Match node = Regex.Match(s.Commands, "CmdAddTreeNode " + Tree + " PrivateRpt PrivateRpt\\((\\d+)\\) \"Saved\"");
            Assert.True(node.Success, s.Commands);
            Assert.Equal(4L, Sql(_host, "SELECT (SELECT COUNT(*) FROM ADHOCREPORTFILTER WHERE RPTKEY = @p0) + (SELECT COUNT(*) FROM ADHOCOUTPUTCOL WHERE RPTKEY = @p0)", node.Groups[1].Value));
            Assert.DoesNotContain("No data found", first);
        }

        [Fact]
        public void ASecondReportOfOneNameInOneCategoryIsRefused()
        {
            Seed(_host, "admin", "Twice", 2);
            Session s = _host.NewSession().Launch(Applet, "admin").Post("PopulateNodeChildren", Tree, "PublicRpt");
            // Seeding with 2 places Twice in Cat(2), the category this public report is created
            // in, so the same name is refused there.
            Criteria(s, "OnCreatePublicReport", "Cat(2)").Post("OnSaveButtonClicked", C + "rptName", "Twice", F + ".2.gcPropertyValue", "Berg", F + ".3.gcPropertyValue", "1");
            Assert.Contains("Report Twice already exists.", s.Messages);
        }

        [Fact]
        public void OpeningAnotherReportAsksAboutUnsavedChanges()
        {
            int a = Seed(_host, "admin", "Open A"), b = Seed(_host, "admin", "Open B");
            Session s = Admin().Post("OnNodeSelected", Tree, Mine(a));
            Assert.Equal("Open A", s.Value(C + "rptName"));
            s.Post("OnNodeSelected", Tree, Mine(b), C + "rptName", "Open A2");
            Assert.Contains("CmdShowMessageBox YesNoCancel \"Save changes to the report? \" callback=OnConfirmUnSavedData", s.Commands);
            // Cancel keeps the edit Open A2 unsaved and selects node A again.
            Assert.Contains("CmdTreeSelectNode " + Tree + " " + Mine(a), s.Post("OnConfirmUnSavedData", "arg", "Cancel").Commands);
            Assert.Equal("Open A2", s.Value(C + "rptName"));

            // No drops the Open A2 edit and opens B; Yes then saves B's edit before opening A, so
            // the database ends with Open A and Open B2.
            s.Post("OnNodeSelected", Tree, Mine(b)).Post("OnConfirmUnSavedData", "arg", "No");
            Assert.Equal("Open B", s.Value(C + "rptName"));
            s.Post("OnNodeSelected", Tree, Mine(a), C + "rptName", "Open B2").Post("OnConfirmUnSavedData", "arg", "Yes");
            Assert.Equal("Open A", s.Value(C + "rptName"));
            Assert.Equal("Open A|Open B2", Sql(_host, "SELECT GROUP_CONCAT(RPTNAME, '|') FROM ADHOCREPORT WHERE RPTKEY IN (@p0, @p1)", a, b));
        }

        [Fact]
        public void RunShowsTheRowsTheFiltersLetThrough()
        {
            int key = Seed(_host, "admin", "Run me");
            Session s = Admin().Post("OnNodeSelected", Tree, Mine(key)).Post("OnRunReport");
            Assert.Contains("CmdSetCurrentTab tpMain tpResult", s.Commands);
            // Each header's title holds the column name in upper case.
            Assert.Contains("<th title=\"LASTNAME\">LastName title</th><th title=\"SALARY\">Salary title</th>", s.Html);
            Assert.Equal(new[] { "Dahl|Dahl|61500.5", "Fors|Fors|70250", "Berg|Berg|66000" }, s.Rows("gridResult"));
        }

        [Fact]
        public void RunAgainShowsOnlyTheColumnsLeft()
        {
            Session s = Admin().Post("OnNodeSelected", Tree, Mine(Seed(_host, "admin", "Run twice"))).Post("OnRunReport");
            // Swapping to the report tab gives the output grid, and its first row's key removes
            // the LastName column in the same post that runs the report again.
            string lastName = s.Post("Rule_TabSwapReport", "source", "tpMain", "arg", "tpReport").Rows(O)[0].Split('|')[0];
            s.Post("OnRunReport", O + ".delete", lastName);
            Assert.Equal(new[] { "61500.5|61500.5", "70250|70250", "66000|66000" }, s.Rows("gridResult"));
            Assert.DoesNotContain("LastName title", s.Html);
            // The print follows the last run, so it lacks the column too.
            Assert.DoesNotContain("LastName title", s.Post("OnPrintReport").OpenPopup().Html);
        }

        [Fact]
        public void ShowQueryShowsTheReportsSql()
        {
            int key = Seed(_host, "admin", "Query me");
            Assert.Contains("CmdShowMessageBox OK \"SELECT LASTNAME, SALARY FROM EMPLOYEE WHERE EMPKEY > 1 AND (SALARY > 60000)\" title=\"Report Query\"",
                Admin().Post("OnShowReportQuery", Tree, Mine(key)).Commands);
        }

        [Fact]
        public void CopiesArePrivateOrPublicWithoutAName()
        {
            int key = Seed(_host, "admin", "Copy source");
            Session s = Admin().Post("OnCopyPrivateReport", Tree, Mine(key));
            // A copy keeps the columns but clears the name; the join count 2 below is one report
            // times two columns times one filter, whose value 60000 came through the copy.
            Assert.Equal("", s.Value(C + "rptName"));
            Assert.Equal(new[] { "2|1|Employee.LastName|LastName title|", "3|2|Employee.Salary|Salary title|" }, s.Rows(O));
            Assert.Contains("PrivateRpt(", s.Post("OnSaveButtonClicked", C + "rptName", "Copied").Commands);
            Assert.Equal(2L, Sql(_host, "SELECT COUNT(*) FROM ADHOCREPORT r JOIN ADHOCOUTPUTCOL c ON c.RPTKEY = r.RPTKEY JOIN ADHOCREPORTFILTER f ON f.RPTKEY = r.RPTKEY WHERE RPTNAME = 'Copied' AND FLTVALUE = '60000'"));

            s.Post("OnCopyPublicReport", Tree, Mine(key)).Post("OnSaveButtonClicked", C + "rptName", "Copied public");
            // A public copy needs a category; picking Cat(2) fills in its name, General.
            Assert.Contains("Category is required", s.Messages);
            s.Post("OnCategoryPopup", "source", C + "rptCategory").OpenPopup().Post("LoadChildNodes", "trCategoryTree", "Root").Post("OnSelectCategory", "trCategoryTree", "Cat(2)");
            Assert.Equal("General", s.Value(C + "rptCategory"));
            Assert.Matches("Cat\\(2\\) PublicRpt\\(\\d+\\)_Cat\\(2\\) \"Copied public\"", s.Post("OnSaveButtonClicked").Commands);
        }

        [Fact]
        public void CategoriesAreAddedRenamedAndDeletedAndReportsMoved()
        {
            int report = Seed(_host, "admin", "Move me", 2);
            Session s = _host.NewSession().Launch(Applet, "admin").Post("PopulateNodeChildren", Tree, "PublicRpt")
                .Post("OnAddCategory", Tree, "PublicRpt").OpenPopup().Post("OnSaveCategory", "ebCatName", "Regional");
            // The new category's node id, Cat(n), is read from the command that adds it under
            // PublicRpt.
            string cat = Regex.Match(s.Commands, "PublicRpt (Cat\\(\\d+\\)) \"Regional\"").Groups[1].Value;
            Assert.Equal("Regional", s.Post("OnUpdateCategory", Tree, cat).OpenPopup().Value("ebCatName"));
            Assert.Contains(cat + " \"Regions\"", s.Post("OnSaveCategory", "ebCatName", "Regions").Commands);
            s.Post("OnDeleteCategory", Tree, cat).Post("OnConfirmDeleteCategory", "arg", "Yes");
            Assert.DoesNotContain(cat, s.Commands);
            // After Yes, neither Regional nor its new name Regions is left in the table.
            Assert.Equal(0L, Sql(_host, "SELECT COUNT(*) FROM ADHOCREPORTCATEGORY WHERE CATNAME LIKE 'Region%'"));

            s.Post("PopulateNodeChildren", Tree, "Cat(2)").Post("OnChangeCategory", Tree, "PublicRpt(" + report + ")_Cat(2)").OpenPopup()
                .Post("LoadChildNodes", "trCategoryTree", "Root").Post("OnSelectCategory", "trCategoryTree", "Cat(3)");
            Assert.Contains("Cat(3) PublicRpt(" + report + ")_Cat(3) \"Move me\"", s.Commands);
            // Moving the report to Cat(3) renames its node and stores 3 as the report's category
            // key.
            Assert.Equal(3L, Sql(_host, "SELECT RPTCATKEY FROM ADHOCREPORT WHERE RPTKEY = @p0", report));
        }

        [Fact]
        public void ADuplicateCategoryAndDeletingOneWithChildrenAreRefused()
        {
            Seed(_host, "admin", "Keeps General", 2);
            // Cat(2) holds the seeded report, so its deletion is refused.
            Session s = _host.NewSession().Launch(Applet, "admin").Post("PopulateNodeChildren", Tree, "PublicRpt").Post("OnDeleteCategory", Tree, "Cat(2)");
            Assert.Contains("Remove child nodes before deleting this category.", s.Messages);
            Assert.Contains("Category General already exists.", s.Post("OnAddCategory", Tree, "PublicRpt").OpenPopup().Post("OnSaveCategory", "ebCatName", "General").Messages);
        }

        [Fact]
        public void AReportIsDeletedAfterYes()
        {
            int key = Seed(_host, "admin", "Delete me");
            // A seeded report gives 1 report row plus 2 output column rows, so the sum is 3 before
            // deletion and 0 after.
            string count = "SELECT (SELECT COUNT(*) FROM ADHOCREPORT WHERE RPTKEY = @p0) + (SELECT COUNT(*) FROM ADHOCOUTPUTCOL WHERE RPTKEY = @p0)";
            Session s = Admin().Post("OnDeleteReport", Tree, Mine(key));
            Assert.Contains("CmdShowMessageBox YesNo \"Are you sure you wish to delete the selected item?\" callback=OnConfirmDeleteReport", s.Commands);
            s.Post("OnConfirmDeleteReport", "arg", "No");
            Assert.Equal(3L, Sql(_host, count, key));
            s.Post("OnDeleteReport", Tree, Mine(key)).Post("OnConfirmDeleteReport", "arg", "Yes");
            Assert.Contains("CmdResetNode " + Tree + " PrivateRpt", s.Commands);
            Assert.DoesNotContain("Delete me", s.Commands);
            Assert.Equal(0L, Sql(_host, count, key));
        }

        [Fact]
        public void OpeningWithAReportKeyRunsIt()
        {
            // Launching with a key and true opens the report and runs it, so the Result tab is
            // current.
            Session s = _host.NewSession().Launch(Applet, "admin", Seed(_host, "admin", "Run at once"), true);
            Assert.Equal("Run at once", s.Value(C + "rptName"));
            Assert.Equal("Result", s.Value("tpMain"));
            Assert.Equal(3, s.Rows("gridResult").Count);
        }
    }
}
