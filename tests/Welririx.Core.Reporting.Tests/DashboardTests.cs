/*
 * Drives the dashboard pages through fresh WebHost sessions: a report saved with ScreenTests.Seed
 * is tied to an item by the user preference ReportKey:<item>, where the item name comes from the
 * item query parameter. The tests then count the rendered grid rows or read the stored preferences
 * back. The preference page test must keep its order, since the report has to be picked before OK
 * stores it, and stored before it can be run.
 */
using System.Text.RegularExpressions;
using Welririx.Core.AccessControl;
using Xunit;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>A report as an item of the dashboard: the item's grid and its preferences, through the host stand-in.</summary>
    [Collection("web")]
    public class DashboardTests
    {
        /// <summary>
        /// Injected by xUnit from the shared "web" collection, so all tests here use one host and
        /// its database, and each test seeds its report under a name of its own.
        /// </summary>
        private readonly WebHost _host;

        public DashboardTests(WebHost host)
        {
            _host = host;
        }

        private static int Rows(Session page)
        {
            // Counts rows by a regex over the raw HTML, so only rows carrying a data-key attribute
            // count, and a page with none gives 0.
            return Regex.Matches(page.Html, "<tr data-key=").Count;
        }

        [Fact]
        public void TheItemsGridShowsTheReportOfItsPreferenceToWhoMayView()
        {
            int key = ScreenTests.Seed(_host, "admin", "Dashboard grid");
            AccessUser.Load("admin").Preferences.Set("ReportKey:GridItem", key);
            Session grid = _host.NewSession().Open("/Reporting/MyWelririx.aspx?item=GridItem&user=admin");
            Assert.Equal(3, Rows(grid));
            Assert.Contains("Salary title", grid.Html);
            Assert.Equal(3, Rows(grid.Post(null, "dashboard", "refresh")));

            int payroll = ScreenTests.Seed(_host, "admin", "Payroll only", 3);
            AccessUser.Load("clerk").Preferences.Set("ReportKey:ClerkItem", payroll);
            // Both users point ClerkItem at the same report, so the 0 and 3 below differ only by
            // who views it.
            AccessUser.Load("admin").Preferences.Set("ReportKey:ClerkItem", payroll);
            Assert.Equal(0, Rows(_host.NewSession().Open("/Reporting/MyWelririx.aspx?item=ClerkItem&user=clerk")));
            Assert.Equal(3, Rows(_host.NewSession().Open("/Reporting/MyWelririx.aspx?item=ClerkItem&user=admin")));
        }

        [Fact]
        public void PreferencesPickStoreAndRunAReport()
        {
            int key = ScreenTests.Seed(_host, "admin", "Dashboard prefs");
            Session prefs = _host.NewSession().Open("/Reporting/MyWelririxPrefs.aspx?item=PrefsItem&user=admin");
            string page = prefs.Url;
            Assert.Contains("UserControlContainer1_uc_eb_DashboardTitle", prefs.Html);
            _host.NewSession().Open("/Reporting/MyWelririxPrefs.aspx?item=OtherItem&user=clerk");

            prefs.Post("OnSelectAdHocReport").OpenPopup().Post("OnSelectAdHocReport", "sGrid.selected", key.ToString());
            Assert.Equal(page, prefs.Url);
            Assert.Contains("value=\"Dashboard prefs\"", prefs.Html);

            prefs.Post(null, "dashboard", "ok");
            Assert.Equal(key, Converter.CastToInt(AccessUser.Load("admin").Preferences.Get("ReportKey:PrefsItem")));
            Assert.Equal("Dashboard prefs", AccessUser.Load("admin").Preferences.Get("AdHocReportName:PrefsItem"));

            Session run = prefs.Post("OnRunAdHocReport").OpenPopup();
            Assert.Contains("AdhocReporting.aspx", run.Url);
            Assert.Contains("Fors", run.Html);
        }
    }
}
