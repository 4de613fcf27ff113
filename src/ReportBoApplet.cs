/*
 * Lets a user pick the table a report is built on, inside a modal window that offers two tabs. The
 * Basic tab shows a grid of tables taken from the "Reporting" configuration, filtered by the
 * user's licenses and access rights, and the list is cached in session state. The Advanced tab
 * shows a product family tree whose two roots are sent when the tab loads; each family node's
 * subfamilies and tables are added only when that node is expanded. The tree's client ID is
 * captured in InitialLoad(id) and carried across requests through the state settings, so node
 * expansion and the Apply action can address the tree. OnTableSelect turns the selection into a
 * table key, reloads the table and closes the window, returning "Owner.FamilyName.CommonID".
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Data.SqlClient;
using Welririx.UI.Web.ValidationFramework;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.Reporting;




namespace Welririx.Core.Reporting
{
    /// <summary>
    /// This Applet establishes the reporting object for ReportPane and retrieve tables for ReportCriteria.
    /// Tables are organized by product families. This mechanism is the same as table selection used in query builder.
    /// The Assocations/Prerequisite for this Applet / UI is as follows
    /// -	Be used to create ad hoc reports.
    /// -	Be used only on document repository session.
    /// -	Developers can chose to use this interface directly to select a report object for creating standard reports that are drived from the object to be reported on.
    /// -	Alternatively, developers can follow the same retrieve tables implementation and layout standard for database tables to select another report object for their customer reports.
    /// </summary>
    public class ReportBoApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region user used variables
        /// <summary>
        /// State key for CurrentPage, which records the path of the tab control that was loaded
        /// last.
        /// </summary>
        private const string _CurrPageStateId = "CurrentPage";

        // tree
        private const string _trTableID = "trProdFamily";
        /// <summary>
        /// State key under which the tree's client ID is saved in SaveStateSettings and restored in
        /// RetrieveStateSettings.
        /// </summary>
        private const string _trTableStateId = "trTableClientId";
        /// <summary>
        /// Each node ID is a prefix plus a primary key, such as "Tbl_17" or "PF_42".
        /// ExtractPrimaryKey cuts everything up to the first '_', so each prefix must end in its
        /// only underscore.
        /// </summary>
        private const string TableNodePrefix = "Tbl_";
        private const string ProductFamilyNodePrefix = "PF_";
        /// <summary>
        /// The root text also picks the filter in PopulateProductFamiliesRootNode: only the Agency
        /// text selects enhancement families, and any other text selects vendor families.
        /// </summary>
        private const string ProductFamiliesRootNodeText_Welririx = "Vendor Product Families";
        private const string ProductFamiliesRootNodeText_Agency = "Enhancement Product Families";
        private const string ProductFamiliesRootNodeID_Welririx = "ProdFamWelririx";
        private const string ProductFamiliesRootNodeID_Agency = "ProdFamAgency";
        /// <summary>
        /// Class names passed to ServerApplication.NewComponent to create family components.
        /// </summary>
        private const string ProductFamilyClass = "Welririx.MetaData.ProductFamily";
        private const string ProductFamilyCollectionClass = "Welririx.MetaData.ProductFamilyCollection";

        //Grid 
        private const string _gridBasicId = "gridBasicBO";
        //Data Set
        private const string _BasicBoDataSet = @"AdhocReportBasicBoDataTable";
        //column IDs
        private const string _gTableMonikerColID = "TableMoniker";
        private const string _gFamilyNameColID = "FamilyScreenName";
        private const string _gTableScreenNameColID = "TableScreenName";

        /// <summary>
        /// The control value of this tab pane is compared with "Basic" or "Advanced" to decide how
        /// the selection is read.
        /// </summary>
        private const string _tpChooseBoID = "tpChooseBO";
        private const string _uccAdvancedTabId = "ucReportBoAdvanced";
        private const string _uccAdvancedTabStateId = "uccClientId";
        /// <summary>
        /// These paths are appended to PagePath and passed to FillTab.
        /// </summary>
        private const string _pgBasic = @"/ReportBoBasic.ascx";
        private const string _pgAdvanced = @"/ReportBoAdvanced.ascx";

        /// <summary>
        /// Joins the moniker and the table name in the hidden column. OnTableSelect reads part 0 of
        /// the split as the moniker and part 1 as the table name.
        /// </summary>
        private const char _seprator = '$';

        private const string WindowTitle = "Select Report Object";
        private const int WindowWidth = 450;
        private const int WindowHeight = 550;
        #endregion

        // tree
        private string _trTableClientId;

        /// current page
        private string CurrentPage
        {
            // Kept in applet state rather than in a field, so the value survives between requests.
            get { return (string)GetStateValue(_CurrPageStateId); }
            set { SaveStateValue(_CurrPageStateId, value); }
        }

        protected override string PageUrl
        {
            get { return PagePath + @"/ReportBO.aspx"; }
        }

        #region override applet methods

        /// <summary>
        /// Handeling the task when applet starts
        /// </summary>
        /// <returns></returns>
        public override Welririx.Core.Result InitView()
        {
            Result result = Result.Success;
            // Result.Success is combined with the modal window result, so any failure in opening
            // the window reaches the caller.
            result += base.OpenModalWindow(this.PageUrl, WindowWidth, WindowHeight, WindowTitle);
            return result;
        }

        /// <summary>
        /// Handling initial loading
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();
            return result;
        }

        protected override Result InitialLoad(string id)
        {
            Result result = Result.Success;

            // The base load must run first, so the tree control can be found afterwards.
            result = base.InitialLoad(id);

            // retrieve the tree
            Tree tree = (Tree)FindControl(_trTableID);
            // If the tree is not found, _trTableClientId keeps its current value, so the later
            // tree commands need it to have been restored from state.
            if (tree != null)
            {
                _trTableClientId = tree.ClientID;
            }

            return result;

        }

        #endregion

        #region Rules

        /// <summary>
        /// Precondition: keys holds at least one element, and keys[0] is the ID that FillTab loads
        /// the basic control into. If keys[0] is empty, no control is loaded, but the grid is still
        /// bound because result stays Success.
        /// </summary>
        public Result Rule_TabSwapBasic(params object[] keys)
        {
            Result result = Result.Success;

            // load the user control if a selection has been made
            if (keys[0] is string && ((string)keys[0]).Length > 0)
            {
                result = FillTab(VContext.SourceID, (string)keys[0], PagePath + _pgBasic);
                CurrentPage = _pgBasic;
            }

            if (result.IsSuccess)
            {
                BindBasicTabDataGrid();
            }


            return result;
        }

        /// <summary>
        /// Builds the table list once per session, then copies its columns and rows into the grid
        /// state, if the grid state exists.
        /// </summary>
        private void BindBasicTabDataGrid()
        {
            // Reads the "Reporting" configuration section; its Families and Tables drive the rows.
            ReportingConfig cfg = ServerApplication.ConfigContext.GetConfig("Reporting") as ReportingConfig;

            DataTable dt = null;
            Result result = Result.Success;

            Moniker mk = new Moniker();


            // The list is rebuilt only when the session entry is missing or is not exactly a
            // DataTable, so license or access changes show up only after that entry is cleared.
            if (this.Page.Session[_BasicBoDataSet] == null || (!this.Page.Session[_BasicBoDataSet].GetType().FullName.Equals("System.Data.DataTable")))
            {
                dt = CreateGridDataSource();

                string bindingDataSource = "";
                // Maps a family name to its license value, and holds only families that have a
                // non-empty license value.
                Hashtable prodFamLic = GetProdFamilyLicenses();

                int rowAccessId;

                foreach (FamilyConfigElement familyConfig in cfg.Config.Families)
                {

                    // A family is skipped only when it appears in the license map and the user
                    // lacks that license; families missing from the map are always listed.
                    if (prodFamLic.Contains(familyConfig.FamilyName) && !CurrentUser.HasLicense((string)prodFamLic[familyConfig.FamilyName]))
                        continue;

                    foreach (TableConfigElement tableConfig in familyConfig.Tables)
                    {
                        // mk is reused through ref for each table; only the success of the lookup
                        // is used below.
                        result = ServerApplication.GetMoniker(tableConfig.Moniker, ref mk);

                        // A blank AccessId makes the row visible to everyone. Otherwise it must
                        // parse as an integer that the user has access to, so a non-numeric
                        // AccessId hides the row.
                        if (result.IsSuccess && (string.IsNullOrEmpty(tableConfig.AccessId) || (Int32.TryParse(tableConfig.AccessId, out rowAccessId) && CurrentUser.HasAccess(rowAccessId))))
                        {
                            // Both parts are needed, because the row key combines them.
                            if (!string.IsNullOrEmpty(tableConfig.Moniker) && !string.IsNullOrEmpty(tableConfig.TableName))
                            {
                                // For example, moniker "Fin" and table "Ledger" give the key
                                // "Fin$Ledger".
                                bindingDataSource = tableConfig.Moniker + _seprator + tableConfig.TableName;
                                // The values follow the column order set in CreateGridDataSource,
                                // and blank screen names fall back to the raw family or table
                                // name.
                                dt.Rows.Add(new object[] { bindingDataSource, string.IsNullOrEmpty(familyConfig.FamilyScreenName) ? familyConfig.FamilyName : familyConfig.FamilyScreenName, string.IsNullOrEmpty(tableConfig.ScreenName) ? tableConfig.TableName : tableConfig.ScreenName });

                            }
                        }
                    }


                }



                this.Page.Session[_BasicBoDataSet] = dt;
            }


            // Read back from the session, so that a freshly built list and a cached list follow
            // the same path.
            dt = this.Page.Session[_BasicBoDataSet] as DataTable;
            Grid grid = null;

            if ((grid = this.FindControl(_gridBasicId) as Grid) != null)
            {
                if (grid.State != null)
                {
                    #region columns {Product Table name, Business Area screen name ,Business Item screen name }

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        DataColumn dc = dt.Columns[i];
                        GridColumn gridColumn = new GridColumn();
                        gridColumn.DisplayName = dc.Caption;
                        gridColumn.ID = dc.ColumnName;
                        gridColumn.Bind = dc.ColumnName;
                        // The width is divided by one less than the column count because the
                        // moniker column is hidden at zero width; with 3 columns and a grid 400
                        // wide, each visible column gets 200.
                        gridColumn.Width = new Unit(grid.Width.Value / (dt.Columns.Count - 1));

                        // The moniker column is bound but never shown, so its value is still there
                        // in the selected row for OnTableSelect.
                        if (dc.ColumnName.Equals(_gTableMonikerColID))
                        {
                            gridColumn.HideAlways = true;
                            gridColumn.Width = new Unit(0);
                        }

                        grid.State.Columns.Add(gridColumn);
                    }
                    result = grid.State.AddData(dt, false);

                    #endregion
                }
            }
        }

        /// <summary>
        /// Column order here must match the object array at the Rows.Add call in
        /// BindBasicTabDataGrid.
        /// </summary>
        private DataTable CreateGridDataSource()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(_gTableMonikerColID, typeof(string));
            dt.Columns[_gTableMonikerColID].Caption = "Table Name";

            dt.Columns.Add(_gFamilyNameColID, typeof(string));
            dt.Columns[_gFamilyNameColID].Caption = "Business Area";

            dt.Columns.Add(_gTableScreenNameColID, typeof(string));
            dt.Columns[_gTableScreenNameColID].Caption = "Business Item";


            return dt;
        }

        private Hashtable GetProdFamilyLicenses()
        {
            Result result = Result.Success;

            // Loads only families whose SystemLicenseValue is not empty, then keys the map by
            // family name.
            Welririx.MetaData.IProductFamilyCollection prodFams = (Welririx.MetaData.IProductFamilyCollection)ServerApplication.NewComponent(ProductFamilyCollectionClass, CurrentUser);

            DBOperativeCollection operatives = new DBOperativeCollection();
            operatives.Add(new IDOperativeByCommonID("MetaData", "ProductFamily.SystemLicenseValue", ComparisonOperator.IsNot, ""));

            ((IComponent)prodFams).Load(operatives);
            Hashtable table = new Hashtable();

            foreach (Welririx.MetaData.IProductFamily family in prodFams)
            {
                // Hashtable.Add throws if two loaded families share a name.
                table.Add(family.Name, family.SystemLicenseValue);
            }
            return table;
        }

        /// <summary>
        /// Rule called when adhoc report advance tab is selected
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Result Rule_TabSwapAdvanced(params object[] keys)
        {
            Result result = Result.Success;

            // load the user control if a selection has been made
            if (keys[0] is string && ((string)keys[0]).Length > 0)
            {
                result = FillTab(VContext.SourceID, (string)keys[0], PagePath + _pgAdvanced);

                if (result.IsSuccess)
                {
                    CurrentPage = _pgAdvanced;

                    // Each call sends a whole root node with its first-level family nodes to the
                    // client tree.
                    result += this.PopulateProductFamiliesRootNode(ProductFamiliesRootNodeText_Welririx);
                    result += this.PopulateProductFamiliesRootNode(ProductFamiliesRootNodeText_Agency);
                }
            }

            return result;
        }
        #endregion

        #region populate tree nodes

        /// <summary>
        /// Populate the children of the selected product family node
        /// </summary>
	    /// <returns></returns>
        public Result PopulateNodeChildren()
        {
            // Called when a tree node is expanded. Only family nodes ("PF_" prefix) load children;
            // root nodes and table nodes are left alone.
            Result result = Result.Success;

            // retrieve the tree
            TreeSelectionState ts = GetControlValue(_trTableClientId) as TreeSelectionState;
            // ActionNodeId is the node the client acted on, read from the tree whose client ID was
            // restored from state.
            String treeNodeId = ts.ActionNodeId;

            if (treeNodeId.StartsWith(ProductFamilyNodePrefix))
            {
                result = this.PopulateProductFamilyNode(treeNodeId);
            }

            return result;
        }

        /// <summary>
        /// Populate one of product family root i.e. Enhancement Product Families or Vendor Product Families
        /// </summary>
        /// <param name="ProductFamiliesRootNodeText">Text representation of specific product family. Used to pick
        /// specific product family to populate in the tree</param>
        /// <returns>Result</returns>
        protected Result PopulateProductFamiliesRootNode(string ProductFamiliesRootNodeText)
        {
            Result result = Result.Success;

            // retrieve all product families. Default to Welririx product family
            IProductFamilyCollection productFamilies = (IProductFamilyCollection)ServerApplication.NewComponent(ProductFamilyCollectionClass, (IComponent)null, this.CurrentUser);
            DBOperativeCollection operatives = new DBOperativeCollection();
            if (ProductFamiliesRootNodeText == ProductFamiliesRootNodeText_Agency)
            {
                // 'Y' selects enhancement families for the Agency root; every other root text
                // falls to 'N'.
                operatives.Add(new IDOperativeByCommonID("MetaData", "ProductFamily.IsEnhancementFamily", ComparisonOperator.Equals, 'Y'));
            }
            else
            {
                operatives.Add(new IDOperativeByCommonID("MetaData", "ProductFamily.IsEnhancementFamily", ComparisonOperator.Equals, 'N'));
            }
            DBOperativeCollection orderBy = new DBOperativeCollection();
            orderBy.Add(new IDOperativeByCommonID("MetaData", "ProductFamily.Name", OrderByDirection.Ascending));

            // Sorted by name, so a family comes before its dotted subfamilies, for example "A"
            // before "A.B".
            result += ((IComponent)productFamilies).Load(null, operatives, orderBy);
            TreeNodeWeb tn_prodFam = ConstructProductFamiliesRootNode(ProductFamiliesRootNodeText);
            tn_prodFam.IsInitiallyExpanded = true;

            // add nodes for product families
            foreach (Welririx.MetaData.IProductFamily productFamily in productFamilies)
            {
                bool nodeExists = false;
                string productFamilyName = productFamily.Name;
                // Only the first dotted segment is shown at the root, so "A", "A.B" and "A.C" all
                // collapse into one node "A".
                if (productFamilyName.IndexOf(".") != -1)
                {
                    productFamilyName = productFamilyName.Substring(0, productFamilyName.IndexOf("."));
                }
                // Linear search of the children's display text; the first family that reaches a
                // segment wins, and its key becomes the node ID.
                for (int index = 0; index != tn_prodFam.Children.Count && !nodeExists; ++index)
                {
                    if (productFamilyName == tn_prodFam.Children[index].DisplayText)
                        nodeExists = true;
                }
                if (!nodeExists)
                {
                    string nodeID = ProductFamilyNodePrefix + productFamily.PrimaryKey;
                    TreeNodeWeb tn_pf = ConstructProductFamilyNode(nodeID, productFamilyName);
                    tn_prodFam.Children.Add(tn_pf);
                }
            }

            // The built subtree is sent to the client under the tree's "Root" node in a single
            // command.
            result += Page.AddCommand(new CmdAddTreeNode(_trTableClientId, "Root", tn_prodFam));
            return result;
        }

        /// <summary>
        /// Populate one of product family root node with nested in product family level node and table node
        /// </summary>
        /// <param name="productFamilyNode"></param>
        /// <returns></returns>
        protected Result PopulateProductFamilyNode(string productFamilyNode)
        {

            // Expands one family node: its children are the next dotted segment of family names
            // under it, followed by its tables.
            Result result = Result.Success;

            // clean existing product family nodes
            result += Page.AddCommand(new CmdResetNode(_trTableClientId, productFamilyNode));

            // retrieve the primary element
            int productFamilyPrimaryKey = this.ExtractPrimaryKey(productFamilyNode);
            IProductFamily productFamily = (IProductFamily)ServerApplication.NewComponent(ProductFamilyClass, (IComponent)null, this.CurrentUser);
            // If the component cannot be created, only the reset is sent and the node stays empty.
            if (productFamily != null)
            {
                productFamily.PrimaryKey = productFamilyPrimaryKey;
                result += productFamily.LoadByKey();

                IProductFamilyCollection productFamilies = (IProductFamilyCollection)ServerApplication.NewComponent(ProductFamilyCollectionClass, (IComponent)null, this.CurrentUser);
                result += productFamilies.SetOrderBy(new object[] { "Name", OrderByDirection.Ascending });
                result += productFamilies.Load();

                string productFamilyName = productFamily.Name;

                // add product family
                ArrayList productFamilyNames = new ArrayList();
                foreach (Welririx.MetaData.IProductFamily productFamilyInCollection in productFamilies)
                {
                    // Matches names that start with the parent name plus a dot; for parent "A",
                    // both "A.B" and "A.B.C" show as a single child "B".
                    if (productFamilyInCollection.Name.StartsWith(productFamilyName + "."))
                    {
                        bool nodeExists = false;
                        string productFamilyNameInCollection = productFamilyInCollection.Name.Substring(productFamilyName.Length + 1);
                        if (productFamilyNameInCollection.IndexOf(".") != -1)
                        {
                            productFamilyNameInCollection = productFamilyNameInCollection.Substring(0, productFamilyNameInCollection.IndexOf("."));
                        }
                        // Duplicates are tracked in a local list because the child nodes go to the
                        // client as commands and are not kept in a server-side node.
                        for (int index = 0; index != productFamilyNames.Count && !nodeExists; ++index)
                        {
                            if (productFamilyNameInCollection == (string)productFamilyNames[index])
                                nodeExists = true;
                        }
                        if (!nodeExists)
                        {
                            productFamilyNames.Add(productFamilyNameInCollection);
                            string nodeID = ProductFamilyNodePrefix + productFamilyInCollection.PrimaryKey;
                            // Each child gets the key of the first family that reached its
                            // segment, so expanding it later loads that family.
                            result += Page.AddCommand(new CmdAddTreeNode(_trTableClientId, productFamilyNode, ConstructProductFamilyNode(nodeID, productFamilyNameInCollection)));
                        }
                    }
                }

                // add table
                result += productFamily.Tables.SetOrderBy(new object[] { "Name", OrderByDirection.Ascending });
                foreach (Welririx.MetaData.ITable table in productFamily.Tables)
                {
                    if (table.PrimaryKey != 1) // exclude "dummy" table
                        result += Page.AddCommand(new CmdAddTreeNode(_trTableClientId, productFamilyNode, ConstructTableNode(TableNodePrefix + table.PrimaryKey, table.Name + " (" + table.CommonID + ")")));
                }
            }

            return result;
        }

        /// <summary>
        /// Construct product family root node, given the text of that node. 
        /// </summary>
        /// <param name="ProductFamiliesRootNodeText">Text of the product family root node</param>
        /// <returns>TreeNodeWeb for that text</returns>
        private TreeNodeWeb ConstructProductFamiliesRootNode(string ProductFamiliesRootNodeText)
        {
            string TreeNodeId = "";
            // Any text other than the vendor text gets the Agency root ID.
            if (ProductFamiliesRootNodeText == ProductFamiliesRootNodeText_Welririx)
            {
                TreeNodeId = ProductFamiliesRootNodeID_Welririx;
            }
            else
            {
                TreeNodeId = ProductFamiliesRootNodeID_Agency;
            }
            TreeNodeWeb tn_prodFam = new TreeNodeWeb(TreeNodeId, ProductFamiliesRootNodeText);
            tn_prodFam.IconUrl = "none";
            tn_prodFam.IsSortedByText = true;
            return tn_prodFam;
        }

        /// <summary>
        /// Construct product family node, given product family name.
        /// </summary>
        /// <param name="productFamilyID">Product family Id</param>
        /// <param name="productFamilyName">Name of Product Family</param>
        /// <returns>TreeNodeWeb for that text</returns>
        private TreeNodeWeb ConstructProductFamilyNode(string productFamilyID, string productFamilyName)
        {
            TreeNodeWeb tn_pf = new TreeNodeWeb(productFamilyID, productFamilyName);
            tn_pf.IconUrl = "none";
            return tn_pf;
        }

        /// <summary>
        /// Construct table node, given table name.
        /// </summary>
        /// <param name="tableID">Table Id</param>
        /// <param name="tableName">Name of Table</param>
        /// <returns>TreeNodeWeb for that node</returns>
        private TreeNodeWeb ConstructTableNode(string tableID, string tableName)
        {
            TreeNodeWeb tn_tbl = new TreeNodeWeb(tableID, tableName);
            tn_tbl.IconUrl = "none";
            // Marks tables as leaves, so they cannot be expanded and PopulateNodeChildren never
            // runs for them.
            tn_tbl.MightHaveChildren = false;
            return tn_tbl;
        }

        /// <summary>
        /// Extracts primary key out of specified node id
        /// </summary>
        /// <param name="nodeID">Node id</param>
        /// <returns>Primary Key</returns>
        private int ExtractPrimaryKey(string nodeID)
        {
            // Stays 0 when parsing fails; callers treat a key of 0 as no selection.
            int primaryKey = 0;
            // Removes everything up to and including the first '_', so "Tbl_17" becomes "17",
            // giving 17. With no underscore, IndexOf gives -1, so nothing is removed and the whole
            // ID is parsed.
            Int32.TryParse(nodeID.Remove(0, nodeID.IndexOf('_') + 1), out primaryKey);
            return primaryKey;
        }

        #endregion

        #region Apply Button Action

        /// <summary>
        /// Select Report Object on Click of Apply button
        /// </summary>
        /// <returns>Result : computation result</returns>
        public Result OnTableSelect(params object[] args)
        {
            // Resolves the selection to a table key from whichever tab is active, then closes the
            // window with the table's full identifier.
            Result result = Result.Success;

            object returnValue = null;
            int tableKey = 0;

            if (ControlValues[_tpChooseBoID] != null && ControlValues[_tpChooseBoID].ToString() == "Basic")
            {

                #region From Basic Tab 

                // Looks up the grid state by a control ID that contains the grid ID; only the
                // first selected row is used.
                GridState grd = GetControlValContaining(_gridBasicId) as GridState;

                if (grd != null && grd.SelectedRows.Count > 0)
                {
                    string[] tableDetails = grd.SelectedRows[0].Cells[_gTableMonikerColID].Value.ToString().Split(_seprator);

                    Welririx.MetaData.ITable tbl = (Welririx.MetaData.ITable)ServerApplication.NewComponent("Welririx.MetaData.Table", CurrentUser);
                    // The family name comes from the moniker half and the table name from the
                    // second half; LoadByName then yields the key.
                    tbl.ProductFamily.Name = Moniker.GetFamilyName(tableDetails[0]);
                    tbl.Name = tableDetails[1];
                    result = tbl.LoadByName();
                    tableKey = tbl.Key;
                }
                else
                {
                    // With no row selected, tableKey stays 0 and the result is an error, so the
                    // window stays open.
                    result = new Result("Adhoc Reporting", -1, ResultSeverity.Error, "Select a table.");
                }

                #endregion
            }
            else if (ControlValues[_tpChooseBoID] != null && ControlValues[_tpChooseBoID].ToString() == "Advanced")
            {

                // get the tree values
                TreeSelectionState ts = GetControlValue(_trTableClientId) as TreeSelectionState;

                string treeNodeId = ts.ActionNodeId;

                // check if selection was made
                if (!ts.ActionNodeId.StartsWith(TableNodePrefix))
                {
                    result = this.OpenMessageBox(@"The selection is not a table. Select the appropriate table.");
                    return result;
                }

                tableKey = this.ExtractPrimaryKey(treeNodeId);
            }

            // If neither tab value matched, or the key parsed as 0, this is skipped; on success
            // the window then closes with a null return value.
            if (tableKey > 0)
            {
                //load table to check for comon id and family naem
                Welririx.MetaData.ITable tbl = (Welririx.MetaData.ITable)ServerApplication.NewComponent("Welririx.MetaData.Table", CurrentUser);
                tbl.Key = tableKey;
                // The table is reloaded by key for both tabs, because the return value needs the
                // family owner and the common ID.
                result += tbl.LoadByKey();

                if (result.IsSuccess)
                {
                    // set return value
                    returnValue = tbl.ProductFamily.Owner + "." + tbl.ProductFamily.Name + "." + tbl.CommonID;
                }
            }

            if (result.IsSuccess)
            {
                // close the modal window
                result += CloseModalView(true, returnValue);
            }
            return result;
        }

        #endregion

        #region state util

        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();

            // Restores the tree client ID captured in InitialLoad(id), so that later requests can
            // send tree commands.
            _trTableClientId = (string)GetStateValue(_trTableStateId);

            return result;
        }

        protected override void SaveStateSettings(bool final)
        {
            // Saved before the base call so that the value is stored along with the rest of the
            // applet state.
            SaveStateValue(_trTableStateId, _trTableClientId);

            base.SaveStateSettings(final);
        }

        protected override void CleanUpStateSettings()
        {
            // Both applet-specific keys are cleared; the session-cached grid list is not touched
            // here.
            ClearStateValue(_CurrPageStateId);
            ClearStateValue(_trTableStateId);

            base.CleanUpStateSettings();
        }
        #endregion
    }
}
