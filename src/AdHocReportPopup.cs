/*
 * Lets a user pick an ad hoc report from a modal search popup. AdHocReportPopupApplet opens the
 * AdHocReportPopup page as a modal window and runs a search over ad hoc reports, filtered by scope
 * according to its PublicOnly state. Before the grid is filled, it drops public-scope rows whose
 * category the user may not view. Choosing a row closes the window and hands the selected report
 * key back to the calling applet. PublicOnly is carried between requests through the save,
 * retrieve and clean-up state overrides, and ReportDBOp is a serializable holder for a collection
 * of database operatives with two concatenation strings.
 */
using System;
using System.Collections.Generic;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Localization;
using Welririx.Core.Prefs;
using Welririx.Core.Prefs.CoreApp;
using Welririx.Core.Reporting;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Criteria;
using Welririx.Search;
using System.Data;
using System.Linq;

namespace Welririx.Core.Reporting
{
    [Serializable]
    public class ReportDBOp
    {
        private DBOperativeCollection _opCollection;
        private string _internalConcat;
        private string _externalConcat;

        public DBOperativeCollection OpCollection
        {
            // Creates the collection on first read, so the getter never returns null; if the
            // setter stores null, the next read replaces it with a new empty collection.
            get
            {
                if (_opCollection == null)
                {
                    _opCollection = new DBOperativeCollection();
                }
                return _opCollection;
            }
            set { _opCollection = value; }
        }
        public string InternalConcat
        {
            get { return _internalConcat; }
            set { _internalConcat = value; }
        }
        public string ExternalConcat
        {
            get { return _externalConcat; }
            set { _externalConcat = value; }
        }
    }

    /// <summary>
    /// Page shell for the popup; it only hooks the empty Page_Load into the Load event before the
    /// base initialisation runs.
    /// </summary>
    public class AdHocReportPopup : Welririx.UI.Web.Controls.Page
    {
        private void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }

    public class AdHocReportPopupApplet : SearchApplet
    {
        private const string _adhocReport = "AdhocReport";
        private const int AI_PrivateReports = 35713; // This Permission allows user to see Private Reports too.
        /// <summary>
        /// True limits the search to public reports; set by InitView(bool) and carried across
        /// requests in the PublicOnly state value.
        /// </summary>
        protected bool _publicOnly;

        protected override string PageUrl
        {
            get { return this.PagePath + "/AdHocReportPopup.aspx"; }
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            this.SaveStateValue("PublicOnly", _publicOnly);
        }

        protected override Result RetrieveStateSettings()
        {
            // Restores the flag before the base state, mirroring the order of SaveStateSettings.
            _publicOnly = (bool)GetStateValue("PublicOnly");
            return base.RetrieveStateSettings();
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            this.ClearStateValue("PublicOnly");
        }

        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            base.CompList.Add(this.NewComponent<IAdhocReport>(), _adhocReport);
            return result;
        }

        public override Result InitView()
        {
            Result result = Result.Success;
            string windowTitle = ServerApplication.Strings.LoadLocalString("AdHocReportPopupTitle", this);
            // Opens this applet's page as an 800 by 636 modal window titled with the localized
            // AdHocReportPopupTitle string.
            result += base.OpenModalWindow(PageUrl, 800, 636, windowTitle);
            return result;
        }

        public Result InitView(bool publicOnly)
        {
            // Starts from public-only and clears it only when the current user holds
            // AI_PrivateReports, so a user without that access sees public reports alone.
            _publicOnly = true; // let programatic initview override the default parameter

            if (base.CurrentUser.HasAccess(AI_PrivateReports))
                _publicOnly = false;

            return InitView();
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // The first load runs the scope-filtered search at once, so the grid opens already
            // filled.
            result += PerformSearch();

            return result;
        }

        public override Result PerformSearch()
        {
            // Parent applet's PerformSearch returns ALL records from table. SU might be allowed to see other's Personal reports. Filter those out too.
            //
            Result result = Result.Success;
            // Three cases: public-only, private-report access, and a plain search with no scope
            // filter when neither holds.
            if (_publicOnly)
            {
                DBOperativeCollection dbOps = new DBOperativeCollection();                                    // for non-SU
                // Keeps only reports whose ReportScope equals Public.
                dbOps.Add(new IDOperativeByCommonID("Core.Reporting", "AdhocReport.ReportScope", ComparisonOperator.Equal, ReportScope.Public));
                result = base.PerformSearch(dbOps, false);
            }
            else if (!_publicOnly && base.CurrentUser.HasAccess(AI_PrivateReports)) // search all reps for SU with private report perm.
            {
                DBOperativeCollection SUOps = new DBOperativeCollection();                                  
                DBOperativeCollection myPrivateOps = new DBOperativeCollection();

                SUOps.Clear();
                myPrivateOps.Clear();

                // Builds Public scope OR (Personal scope AND AddedBy like the current user name):
                // the nested group joins its two conditions with And and is attached to the public
                // condition with Or, so other users' personal reports are not returned.
                SUOps.Add(new IDOperativeByCommonID("Core.Reporting", "AdhocReport.ReportScope", ComparisonOperator.Equal, ReportScope.Public));
                myPrivateOps.Add(new IDOperativeByCommonID("Core.Reporting", "AdhocReport.ReportScope", ComparisonOperator.Equal, ReportScope.Personal));
                myPrivateOps.Add(new IDOperativeByCommonID("Core.Reporting", "AdhocReport.AddedBy", ComparisonOperator.Like, this.CurrentUser.UserName));

                SUOps.Add(new IDOpNestCollection(myPrivateOps, Concatinator.And, Concatinator.Or));
                result += base.PerformSearch(SUOps, false);
            }
            else
            {
                // Reached only when _publicOnly is false and the user lacks AI_PrivateReports; the
                // base search then runs without a scope filter.
                result = base.PerformSearch();
            }
            return result;
        }

        /// <summary>
        /// Checks the searched rows before the grid sees them. Only public-scope rows are checked
        /// and personal rows pass untouched. Each category's access result is cached in categories
        /// by name, so a category is loaded and checked once per call however many reports it
        /// holds.
        /// </summary>
        protected override Result LoadGridData(DataTablePager table, GridState gridState)
        {
            Result res = Result.Success;

            List<string> tree;
            bool isRestricted = false;
            string catName = "";
            int catPublicScope;
            int adhocReportsKey = 1;

            List<DataRow> insecureRows = new List<DataRow>();
            Dictionary<string, bool> categories = new Dictionary<string, bool>();
            List<string> list;
            foreach (DataRow row in table.Rows)
            {
                isRestricted = false;
                list = new List<string>();
                tree = new List<string>();
                bool isParent = false;

                // RPTPUBLIC holds the report scope as an int and is compared with
                // ReportScope.Public.
                catPublicScope = Converter.CastToInt(row["RPTPUBLIC"]);
                if (catPublicScope == (int)ReportScope.Public)
                {
                    catName = row["CATNAME"].ToString();

                    if (categories.ContainsKey(catName))
                    {
                        isRestricted = categories[catName];                           
                    }
                    else
                    {
                        IAdhocReportCategory reportCategory = this.NewComponent<IAdhocReportCategory>();
                        reportCategory.CategoryName = catName;
                        res = reportCategory.Load();
                        // The parent key chooses the access path: any key other than 1 makes the
                        // code fetch the parent category names into tree.
                        adhocReportsKey = reportCategory.Parent.ReportCategoryKey;
                        if (adhocReportsKey != 1)
                        {
                            res += reportCategory.GetParentCategory(catName, ref tree, ref isParent);

                            list = new List<string> { "Resource", "Ad Hoc Reporting" };
                            // tree is read from its last entry to its first. Example: tree = [B,
                            // A] for category C gives the path Resource, Ad Hoc Reporting, A, B,
                            // C, View Report.
                            for (int i = (tree.Count - 1); i >= 0; i--)
                            {
                                list.Add(tree[i]);
                            }
                            list.Add(catName);
                            list.Add("View Report");
                            // The row is restricted when the user lacks access to that path, and
                            // the answer is cached for the category.
                            isRestricted = !base.CurrentUser.HasAccess(list);                            
                            categories.Add(catName, isRestricted);
                        }
                        else
                        {
                            // With a parent key of 1 the path is Resource, Ad Hoc Reporting, the
                            // category, View Report.
                            list = new List<string> { "Resource", "Ad Hoc Reporting", catName, "View Report" };
                            isRestricted = !base.CurrentUser.HasAccess(list);
                            categories.Add(catName, isRestricted);
                        }
                    }

                    if (isRestricted)
                        insecureRows.Add(row);    // removed access to this category for this user - so remove all reports from this category                        
                }
            }
            // Rows are removed in a second loop because changing table.Rows while the first
            // foreach enumerates it would throw.
            foreach (DataRow row in insecureRows)
            { 
                table.Rows.Remove(row);    
            }

            // The trimmed table goes on to the base grid loader.
            return base.LoadGridData(table, gridState);
        }

    #region Button Methods

        public Result OnSelectAdHocReport()
        {
            Result result = Result.Success;
            // Finds the grid state by a control name containing sGrid; if none is found nothing
            // happens and the popup stays open.
            GridState sGrid = (GridState)base.GetControlValueContaining("sGrid");
            if (sGrid != null)
            {
                int selectedReport = Converter.CastToInt(sGrid.SelectedKey);
                // Closes the modal and returns the selected key as an int, which the caller's
                // close callback reads as its first parameter.
                result += base.CloseModalView(true, selectedReport);
            }
            return result;
        }

        #endregion
    }
}
