using System;
using System.IO;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>Reports on the seed's Employee table, made through the module's business objects.</summary>
    public static class Reports
    {
        /// <summary>Points the data layer at a database file (built from the module's schema and the seed when new) as admin.</summary>
        public static void UseDatabase(string file)
        {
            // The schema runs before the seed, because the seed fills the schema's tables.
            Db.Scripts = new[] { Path.Combine(WebHost.Root, "src", "schema.sql"), Path.Combine(WebHost.Root, "stubs", "Welririx.Platform", "seed.sql") };
            Db.ConnectionString = file;
            // New<T> below makes components for this user, so it must be set before any report is
            // built.
            ServerApplication.CurrentUserOverride = AccessUser.Load("admin");
        }

        public static T New<T>()
        {
            // T is found by its simple name inside Welririx.Core.Reporting, so only types of that
            // namespace work here.
            return (T)ServerApplication.NewComponent("Welririx.Core.Reporting." + typeof(T).Name, ServerApplication.CurrentUser);
        }

        public static AdhocReport Employees(params string[] columns)
        {
            AdhocReport report = New<AdhocReport>();
            report.TableMoniker = "Welririx.HR.Employee";
            foreach (string column in columns)
            {
                AdhocOutputCol col = New<AdhocOutputCol>();
                col.PropertyName = "Employee." + column;
                col.DisplayName = column + " title";
                // DisplayOrder starts at 1 because the count is read before Add. For example, the
                // third column gets 3.
                col.DisplayOrder = report.ReportColumns.Count + 1;
                report.ReportColumns.Add(col);
            }
            return report;
        }

        public static AdhocReportFilter Filter(AdhocReport report, string property, AdhocCondition condition, string value, Concatinator next = Concatinator.None)
        {
            AdhocReportFilter filter = New<AdhocReportFilter>();
            filter.PropertyName = "Employee." + property;
            filter.Condition = condition;
            filter.PropertyValue = value;
            filter.Concatinator = next;
            // FilterOrder counts from 1 in the same way as DisplayOrder.
            filter.FilterOrder = report.ReportFilters.Count + 1;
            report.ReportFilters.Add(filter);
            return filter;
        }
    }

    /// <summary>A fresh database from the module's schema and the stand-in's seed, with admin as the current user.</summary>
    public abstract class DbTest : IDisposable
    {
        /// <summary>
        /// A new GUID per test gives each test its own database file, so tests share no data.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "adhoc-" + Guid.NewGuid().ToString("N") + ".db");

        protected DbTest()
        {
            Reports.UseDatabase(_file);
        }

        public void Dispose()
        {
            // Clear the override first, so the next test does not start as admin.
            ServerApplication.CurrentUserOverride = null;
            // File.Delete does not throw when the file was never created.
            File.Delete(_file);
        }
    }
}
