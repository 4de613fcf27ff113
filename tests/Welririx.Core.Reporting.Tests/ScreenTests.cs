/*
 * Drives the Ad Hoc Reporting pages over HTTP through a shared WebHost: tree roots and menus per
 * user, creating reports, picking a business item, and the report and filter search popups. Sql
 * and Seed write fixtures straight into the web root's database through the business objects and
 * clear the user override afterwards, so the next direct call runs without an impersonated user.
 * Criteria and Node script the popups that choose the business item and its properties. Pages are
 * checked through Session's Commands, Rows and Value text, so expected strings follow the command
 * syntax: command, control, parent node, node id and quoted caption.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>Ad Hoc Reporting's screen, the Business Item popup and the two search popups, through the pages.</summary>
    [Collection("web")]
    public class ScreenTests
    {
        internal const string Applet = "Welririx.Core.Reporting.AdhocReportingApplet";
        /// <summary>
        /// Client ids are built by prefix: controls of the report's info container start with C and
        /// the filter and output grids build on it, so F + ".2.gcPropertyValue" names a value field
        /// of the filter grid.
        /// </summary>
        internal const string Tree = "tpReport_uc_reportTree", C = "tpReport_uc_ucInfoContainer_uc_", F = C + "gdReportFilter", O = C + "gdOutputCol";
        private const string Adv = "tpAdvanced_uc_trProdFamily";
        private readonly WebHost _host;

        public ScreenTests(WebHost host)
        {
            _host = host;
        }

        /// <summary>Points the data layer at the web root's database; reads one value when sql is given.</summary>
        internal static object Sql(WebHost host, string sql = null, params object[] args)
        {
            // Each call repoints the data layer, since every WebHost has its own copy of the web
            // root and so its own database file.
            Reports.UseDatabase(Path.Combine(host.WebRoot, "App_Data", "welririx.db"));
            // Clears any impersonated user left by Seed or an earlier case.
            ServerApplication.CurrentUserOverride = null;
            return sql == null ? null : Db.Scalar(sql, args);
        }

        /// <summary>Saves user's report on Employee (LastName, Salary; Salary &gt; 60000), private or in category, and gives its key.</summary>
        internal static int Seed(WebHost host, string user, string name, int category = 1)
        {
            Sql(host);
            // Saves as the given user, so the report's owner decides who may see it later.
            ServerApplication.CurrentUserOverride = AccessUser.Load(user);
            AdhocReport report = Reports.Employees("LastName", "Salary");
            report.ReportName = name;
            // Keys above 1 make the report public in that category; 1 keeps it private.
            report.ReportScope = category > 1 ? ReportScope.Public : ReportScope.Private;
            report.ReportCategory.ReportCategoryKey = category;
            Reports.Filter(report, "Salary", AdhocCondition.GreaterThan, "60000");
            Assert.True(report.SaveReportInternal(new List<IComponent>()).IsSuccess);
            // Resets the user so the impersonation does not carry into other direct calls.
            ServerApplication.CurrentUserOverride = null;
            return report.ReportKey;
        }

        /// <summary>Creates a report from a tree node's menu, picks Employee on the Basic tab, then LastName and Salary as filters and columns.</summary>
        internal static Session Criteria(Session s, string rule = "OnCreatePrivateReport", string node = "PrivateRpt")
        {
            // The order matters: the table popup sets the business item first, and only then can
            // the property popup list Employee's properties.
            s.Post(rule, Tree, node).Post("OnSelectTableName", "source", C + "rptTableName").OpenPopup()
                .Post("OnTableSelect", "tpBasic_uc_gridBasicBO.selected", "Welririx.HR.Employee$Employee")
                .Post("OnSelectMultipleProperties").OpenPopup();
            // Node reads the property popup's HTML, so it runs while that popup is the current
            // page; both properties are checked and sent to filters and output columns at once.
            return s.Post("OnOk", "cbToFilters", "Y", "cbToOutput", "Y", "trProperties.checked", Node(s, "LastName") + "," + Node(s, "Salary"));
        }

        /// <summary>The id of the bind editor's node of an Employee property.</summary>
        internal static string Node(Session editor, string property)
        {
            // Matches a value attribute ending in -_-Employee.<property>; the property is inserted
            // as given, and no match yields an empty string.
            return Regex.Match(editor.Html, "value=\"([^\"]*-_-Employee\\." + property + ")\"").Groups[1].Value;
        }

        [Fact]
        public void TreeRootsFollowTheUsersRights()
        {
            // Admin's tree shows both roots and the Add Category command, while the clerk sees
            // only the private root.
            string admin = _host.NewSession().Launch(Applet, "admin").Html;
            Assert.Contains("My Ad Hoc Reports", admin);
            Assert.Contains("Public Ad Hoc Reports", admin);
            Assert.Contains("value=\"OnAddCategory\"", admin);

            string clerk = _host.NewSession().Launch(Applet, "clerk").Html;
            Assert.Contains("My Ad Hoc Reports", clerk);
            Assert.DoesNotContain("Public Ad Hoc Reports", clerk);
        }

        [Fact]
        public void BrowsingListsReportsAndTheirMenusByRights()
        {
            int mine = Seed(_host, "admin", "Browse mine"), general = Seed(_host, "admin", "Browse general", 2), clerks = Seed(_host, "clerk", "Browse clerks");
            // Expanding PrivateRpt lists admin's own report with its full menu, and the clerk's
            // private report is not among the commands.
            Session admin = _host.NewSession().Launch(Applet, "admin").Post("PopulateNodeChildren", Tree, "PrivateRpt");
            Assert.Contains("PrivateRpt(" + mine + ") \"Create a Private Copy\"=OnCopyPrivateReport \"Create a Public Copy\"=OnCopyPublicReport \"Delete Report\"=OnDeleteReport \"Show Report Query\"", admin.Commands);
            Assert.DoesNotContain("Browse clerks", admin.Commands);
            admin.Post("PopulateNodeChildren", Tree, "PublicRpt");
            // Category 3 appears under the public root with the category commands for admin.
            Assert.Contains("Cat(3) \"Create Public Report\"=OnCreatePublicReport \"Create a Category\"=OnAddCategory \"Rename Category\"=OnUpdateCategory \"Delete Category\"=OnDeleteCategory", admin.Commands);
            admin.Post("PopulateNodeChildren", Tree, "Cat(2)");
            // A public report's node id joins report and category keys, as PublicRpt(key)_Cat(2),
            // and its menu moves from the copy entries to Change Report Category.
            Assert.Contains("PublicRpt(" + general + ")_Cat(2) \"Create a Private Copy\"=OnCopyPrivateReport \"Create a Public Copy\"=OnCopyPublicReport \"Change Report Category\"=OnChangeCategory", admin.Commands);

            Session clerk = _host.NewSession().Launch(Applet, "clerk").Post("PopulateNodeChildren", Tree, "PrivateRpt");
            // The clerk's menu on their own report goes from the private copy straight to delete,
            // with no public copy entry between.
            Assert.Contains("PrivateRpt(" + clerks + ") \"Create a Private Copy\"=OnCopyPrivateReport \"Delete Report\"=OnDeleteReport", clerk.Commands);
            Assert.DoesNotContain("Browse mine", clerk.Commands);
        }

        [Fact]
        public void CreateAPrivateReportAndAPublicOneInACategory()
        {
            Session s = Criteria(_host.NewSession().Launch(Applet, "admin"));
            // The filter values Berg and 52000 are posted with the save, and the tree then
            // receives a node under PrivateRpt carrying the generated key.
            s.Post("OnSaveButtonClicked", C + "rptName", "Created private", F + ".2.gcPropertyValue", "Berg", F + ".3.gcPropertyValue", "52000");
            Assert.Matches("CmdAddTreeNode " + Tree + " PrivateRpt PrivateRpt\\(\\d+\\) \"Created private\"", s.Commands);

            s.Post("PopulateNodeChildren", Tree, "PublicRpt");
            Criteria(s, "OnCreatePublicReport", "Cat(2)");
            // Creating from a category node preselects that category, shown as General for key 2.
            Assert.Equal("General", s.Value(C + "rptCategory"));
            s.Post("OnSaveButtonClicked", C + "rptName", "Created public", F + ".2.gcPropertyValue", "Berg", F + ".3.gcPropertyValue", "52000");
            Assert.Matches("CmdAddTreeNode " + Tree + " Cat\\(2\\) PublicRpt\\(\\d+\\)_Cat\\(2\\) \"Created public\"", s.Commands);
            // The stored row confirms category 2 and the public flag.
            Assert.Equal(2L, Sql(_host, "SELECT RPTCATKEY FROM ADHOCREPORT WHERE RPTNAME = 'Created public' AND RPTPUBLIC = 1"));
        }

        [Fact]
        public void BusinessItemComesFromTheBasicOrTheAdvancedTab()
        {
            Session s = _host.NewSession().Launch(Applet, "admin").Post("OnCreatePrivateReport", Tree, "PrivateRpt")
                .Post("OnSelectTableName", "source", C + "rptTableName").OpenPopup();
            // Each Basic row reads key|family|caption, where the key is the type name, a $ and the
            // display name.
            Assert.Equal(new[] { "Welririx.HR.Employee$Employee|Human Resources|Employees", "Welririx.HR.Department$Department|Human Resources|Departments",
                "Welririx.HR.Payroll.Payslip$Payslip|Payroll|Payslips", "Welririx.Sales.Customer$Customer|Sales|Customers",
                "Welririx.Sales.SalesOrder$Sales Order|Sales|Sales Order" }, s.Rows("gridBasicBO"));

            // The Advanced tab sends product families as tree nodes, vendor ones under
            // ProdFamWelririx and the others under ProdFamAgency.
            s.Post("Rule_TabSwapAdvanced", "source", "tpChooseBO", "arg", "tpAdvanced");
            Assert.Contains("\"Vendor Product Families\" {ProdFamWelririx PF_1 \"Core\"} {ProdFamWelririx PF_5 \"Finance\"} {ProdFamWelririx PF_2 \"HR\"} {ProdFamWelririx PF_4 \"Sales\"}", s.Commands);
            Assert.Contains("ProdFamAgency \"Enhancement Product Families\" {ProdFamAgency PF_6 \"Custom\"}", s.Commands);
            // Expanding a family lists its child families and its tables, as PF_2 gives the
            // Payroll family, then Department and Employee.
            s.Post("PopulateNodeChildren", Adv, "PF_2");
            Assert.Contains("PF_2 PF_3 \"Payroll\"\nCmdAddTreeNode " + Adv + " PF_2 Tbl_3 \"Department (Department)\"\nCmdAddTreeNode " + Adv + " PF_2 Tbl_2 \"Employee (Employee)\"", s.Commands);
            s.Post("PopulateNodeChildren", Adv, "PF_3");
            Assert.Contains("PF_3 Tbl_4 \"Payslip (Payslip)\"", s.Commands);
            // Picking table node Tbl_4 returns to AdhocReporting.aspx with the chosen table's
            // caption in the table name field.
            s.Post("OnTableSelect", "tpChooseBO", "Advanced", Adv, "Tbl_4");
            Assert.Contains("AdhocReporting.aspx", s.Url);
            Assert.Equal("Payslip (Payslip)", s.Value(C + "rptTableName"));

            // Launched directly for the clerk, the popup lists four rows and no Sales Order entry.
            Session clerk = _host.NewSession().Launch("Welririx.Core.Reporting.ReportBoApplet", "clerk");
            Assert.Equal(4, clerk.Rows("gridBasicBO").Count);
            Assert.DoesNotContain("Sales Order", clerk.Html);
        }

        [Fact]
        public void BusinessItemPopupWarnsWhenNothingFits()
        {
            // Selecting with no row chosen gives an error message, and choosing family node PF_2
            // on the Advanced tab gives a message box instead of a table.
            Session s = _host.NewSession().Launch("Welririx.Core.Reporting.ReportBoApplet", "admin").Post("OnTableSelect");
            Assert.Contains("Error: Select a table.", s.Messages);
            s.Post("Rule_TabSwapAdvanced", "source", "tpChooseBO", "arg", "tpAdvanced").Post("OnTableSelect", Adv, "PF_2");
            Assert.Contains("CmdShowMessageBox OK \"The selection is not a table. Select the appropriate table.\"", s.Commands);
        }

        [Fact]
        public void ReportSearchShowsWhatTheUserMayViewAndReturnsTheChoice()
        {
            int mine = Seed(_host, "admin", "Search admins"), clerks = Seed(_host, "clerk", "Search clerks");
            int general = Seed(_host, "admin", "Search general", 2), payroll = Seed(_host, "admin", "Search payroll", 3);
            // The third launch argument is sent as the text true because Session lowercases
            // arguments; each row starts with the report key.
            string admin = string.Join("\n", _host.NewSession().Launch("Welririx.Core.Reporting.AdHocReportPopupApplet", "admin", true).Rows("sGrid"));
            // Admin sees the own private report and the public ones in categories 2 and 3, but not
            // the clerk's private one.
            Assert.Contains(mine + "|Search admins", admin);
            Assert.Contains(general + "|Search general", admin);
            Assert.Contains(payroll + "|Search payroll", admin);
            Assert.DoesNotContain("Search clerks", admin);

            Session clerk = _host.NewSession().Launch("Welririx.Core.Reporting.AdHocReportPopupApplet", "clerk", true);
            string rows = string.Join("\n", clerk.Rows("sGrid"));
            // The clerk sees the own private report and category 2's public report, but neither
            // category 3's nor admin's private report.
            Assert.Contains(clerks + "|Search clerks", rows);
            Assert.Contains(general + "|Search general", rows);
            Assert.DoesNotContain("Search payroll", rows);
            Assert.DoesNotContain("Search admins", rows);
            // Posting a row's key as the selection closes the applet, and the page shows that key
            // as the returned value.
            clerk.Post("OnSelectAdHocReport", "sGrid.selected", general.ToString());
            Assert.Contains("The applet closed. Values: <code>" + general + "</code>", clerk.Html);
        }

        [Fact]
        public void FilterSearchListsTheReportsFiltersAndReturnsTheChoice()
        {
            int key = Seed(_host, "admin", "Filter search");
            // The report key is the launch argument, so the popup lists only that report's
            // filters; Seed gave it exactly one.
            Session s = _host.NewSession().Launch("Welririx.Core.Reporting.AdHocReportFilterPopupApplet", "admin", key);
            string row = Assert.Single(s.Rows("sGrid"));
            // The row holds the report key, the property and the value 60000, with the filter's
            // own key as its first field.
            Assert.Contains("|" + key + "|Employee.Salary|8|60000|", row);
            string filter = row.Split('|')[0];
            // The filter key, not the report key, is what the popup returns.
            s.Post("OnSelectFilter", "sGrid.selected", filter);
            Assert.Contains("The applet closed. Values: <code>" + filter + "</code>", s.Html);
        }
    }
}
