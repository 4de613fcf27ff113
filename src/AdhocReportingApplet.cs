/*
 * Drives an ad hoc reporting screen: a tree of private reports, public reports and nested public
 * categories, a criteria pane with a filter grid and an output-column grid, a result grid, and
 * printing. The report being edited lives in CompList under _currentComp and the category being
 * edited under _categoryComp. Client ids, the deleted-component list, loaded tree nodes and
 * similar fields survive between requests only through SaveStateSettings and
 * RetrieveStateSettings. Tree node ids such as "PublicRpt(12)_Cat(7)" are built by ConstructNodeId
 * and read back by ExtractKey. Running a report fills the result grid through ConstructResultPane
 * and copies the table into the HTTP session. OnPrintReport later reads that copy and either opens
 * a print page or writes XML, transforms it with XSLT into an HTML file in a temporary folder, and
 * CleanUpStateSettings or DeleteOldHTMLOutputFiles removes those files.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Prefs;
using Welririx.Core.Reporting;
using Welririx.UI.Web;
using Welririx.UI.Web.Commands;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Web;
using Welririx.Core.ConfigurationNew.Derived.Reports;


namespace Welririx.Core.Reporting
{
	/// <summary>
	/// Summary description for AdhocReportingApplet.
	/// </summary>
	public class AdhocReportingApplet : VisualApplet 
	{
		
		/// <summary>
		/// Server-side ids of the tab pane, tabs, tree, grids and edit boxes in the .aspx/.ascx
		/// views; FindControl and the GetControlValueContaining/SetControlValueContaining helpers
		/// are given these strings, so renaming one means renaming the control in the markup too.
		/// </summary>
		private const string _tabPaneId = "tpMain";
		private const string _rptTabId = "tpReport";
		private const string _resultTabId = "tpResult";
		private const string _rptContainerId = "ucInfoContainer";
		private const string _rptTreeId = "reportTree";
		private const string _gRptFilterId = "gdReportFilter";
		private const string _gOutputColId = "gdOutputCol";
		private const string _gResultId = "gridResult";
		private const string _ebReportName = "ebReportName";
		private const string _ebReportBy = "ebReportBy";
		private const string _ebReportDate = "ebReportDate";
		private const string _ebCategoryId = "rptCategory";
		private const string _trRptCategoryId = "trCategoryTree";

		#region adhoc rule names
		
		/// <summary>
		/// Grid column and control ids. UpdateBindAndType tests a control id with Contains against
		/// _gcColumnName and _gcOpColPropName, and finds the sibling display-name cell by replacing
		/// _gcOpColPropName with _gcDisplayName in the same id.
		/// </summary>
		private const string _gcColumnName = "gcColumnName";
		private const string _gcCondition = "gcCondition";
		private const string _gcColumnType = "gcColumnType";
		private const string _btnPrintID = "btnPrintResult";
		private const string _btnSaveID = "btnSaveReport";
		private const string _btnRunReportID = "btnRunReport";
		private const string _ebTableNameID = "rptTableName";
		private const string _lblMultiSelectID = "lblSelectMultiple";
		private const string _ebRptNameID = "rptName";
		private const string _gcOpColPropName = "gcOpColPropName";
		private const string _gcDisplayName = "gcDisplayName";
		
		#endregion
		
		#region node ids

		/// <summary>
		/// Tree node ids and labels. Node type is recognised by prefix with StartsWith, so
		/// "PrivateRpt", "PublicRpt" and "Cat" must stay distinct at the start of every id, and
		/// "Root" is the one id that ExpandOneNode treats as the top of the tree.
		/// </summary>
		private const string _rootNodeId = "Root";
		private const string _privateRptText = "My Ad Hoc Reports";
		private const string _publicRptText = "Public Ad Hoc Reports";
		private const string _privateRptNodeId = "PrivateRpt";
		private const string _publicRptNodeId = "PublicRpt";
		private const string _categoryNodeId = "Cat";
		/// <summary>
		/// Context menu captions added by ConstructReportRootNode, AddReportNode and
		/// AddReportCategoryNodes; each is paired with the name of the rule method it invokes.
		/// </summary>
		private const string _createPrivateRptText = "Create Private Report";
		private const string _createPublicRptText = "Create Public Report";
		private const string _createCategoryText = "Create a Category";
		private const string _copyPublicRptText = "Create a Public Copy";
		private const string _copyPrivateRptText = "Create a Private Copy";
		private const string _changeCategoryText = "Change Report Category";

		#endregion

		#region Session State Variables

		/// <summary>
		/// Keys under which SaveStateSettings stores each field, RetrieveStateSettings reads it
		/// back and CleanUpStateSettings clears it; a key added to one of the three methods needs
		/// matching entries in the other two.
		/// </summary>
		private const string _rptContainerClientStateId = "_RptContainerClientId";
		private const string _rptTreeClientStateId = "_RptTreeClientId";
		private const string _gResultClientStateId = "_gResultClientId";
		private const string _gFilterClientStateId = "_gFilterClientStateId";
		private const string _ebCategoryClientStateId = "_ebCategoryClientId";
		private const string _currentPageStateId = "CurrentPageName";
		private const string _categoryModeStateId = "CategoryMode";
		private const string _sessionKeyStateId = "SesDataSetKey";
		private const string _listDelCompStateId = "DeletedCompList";
		private const string _propTypeStateId = "PropTypeDict";
		private const string _sesPrintKeyStateId = "SesRptDocKey";
		private const string _categoryAccStateId = "CategoryAccess";
		private const string _curSelNodeStateId = "SelectedTreeNode";
		/// <summary>
		/// CompList keys for the report and category components. _currentComp is also the name of
		/// the root CloningRule in GetClonedObject.
		/// </summary>
		private const string _currentComp = "AdhocReport";
		private const string _categoryComp = "ReportCategory";
		private const string _runReportStateId = "RunReport";
		private const string _reportKeyStateId = "ReportKey";
		private const string _isInitializedStateId = "IsInitialized";
		/// <summary>
		/// Monikers passed to ServerApplication.NewComponent to create report and category
		/// components and their collections.
		/// </summary>
		private const string _categoryCompMoniker = "Welririx.Core.Reporting.AdhocReportCategory";
		private const string _categoryCompCollMoniker = "Welririx.Core.Reporting.AdhocReportCategoryCollection";
		private const string _adhocRptCompMoniker = "Welririx.Core.Reporting.AdhocReport";
		private const string _adhocRptCompCollMoniker = "Welririx.Core.Reporting.AdhocReportCollection";

		#endregion

		#region Access Rights

		/// <summary>
		/// Numeric access ids checked directly with CurrentUser.HasAccess: AI_PrivateReports shows
		/// the private root node and gates "Create a Private Copy" on public reports,
		/// AI_PublicReports shows the public root node and is required by HasAddPublicReportAcc,
		/// and AI_AddCategories gates "Create a Category" on the public root.
		/// </summary>
		private const int AI_AddCategories = 35701;
		private const int AI_PublicReports = 35702;
		private const int AI_PrivateReports = 35713;

		#endregion

		#region Access Names

		/// <summary>
		/// Access names resolved per category by GetAccessRight; AN_DeleteReport and
		/// AN_DeleteCateogory are also used as the visible menu captions.
		/// </summary>
		private const string AN_AddCateogory = "Add Category";
		private const string AN_UpdateCateogory = "Update Category";
		private const string AN_DeleteCateogory = "Delete Category";
		private const string AN_ViewCateogory = "View Category";
		private const string AN_AddReport = "Add Report";
		private const string AN_UpdateReport = "Update Report";
		private const string AN_DeleteReport = "Delete Report";
		private const string AN_ViewReport = "View Report";

		#endregion

		/// <summary>
		/// Browser-side ids of controls, captured while the controls exist and kept in state so
		/// later requests can address commands such as CmdTreeSelectNode or CmdSetControlAttribute
		/// to them without the controls being loaded.
		/// </summary>
		private string 	_rptContainerClientId;
		private string	_gResultClientId;
		private string	_gFilterClientId;
		private string 	_rptTreeClientId;
		private string	_ebCategoryClientId;
		/// <summary>
		/// Session key for the last run result table, made in InitialLoad with MakeIDString;
		/// OnRunReport writes under it and OnPrintReport reads it.
		/// </summary>
		private string 	_sessionKey;
		/// <summary>
		/// Second session key, made in InitialLoad, passed to PrintReport.aspx with _sessionKey and
		/// removed from the session in CleanUpStateSettings.
		/// </summary>
		private string  _sesRptDocKey;
		/// <summary>
		/// Set once in InitialLoad from HasAddPublicReportAcc; AddReportNode offers "Create a
		/// Public Copy" and "Change Report Category" only when it is true.
		/// </summary>
		private bool 	_hasCategoryAcc;
		/// <summary>
		/// Node id last loaded by LoadSelectedNode; OnConfirmUnSavedData re-selects it when the
		/// user cancels leaving a changed report.
		/// </summary>
		private string 	_curSelTreeNode;
		/// <summary>
		/// Name of the view currently shown; ValidateBeforeSave skips every check while it is
		/// "BlankInfo.ascx".
		/// </summary>
		private string 	_currentPage;
		/// <summary>
		/// Tells ChangeCategory whether the category was picked from the edit box (only the
		/// in-memory report changes) or from the tree menu (the report is updated at once), and
		/// tells OnSaveCategory whether to close as an add or an update.
		/// </summary>
		private AppPageMode _categorytMode;
		/// <summary>
		/// Maps a property bind to the column type captured when the property was picked;
		/// ValidateGridUpdate writes it back into filter rows before validating them. Reset to
		/// empty whenever a report is loaded.
		/// </summary>
		private Dictionary<string,string> _propType;
		/// <summary>
		/// Filter and output-column components removed during the current edit; handed to
		/// report.SaveReportInternal so they are deleted on save, then replaced with an empty list.
		/// While it is null, removals are not recorded.
		/// </summary>
		private List<IComponent> _listDeletedComp;
		/// <summary>
		/// Separator inside the node ids of the property picker tree: GetPartOfID splits on it and
		/// GetNodeBind takes the text after its last occurrence.
		/// </summary>
		private string _typeDecorator = "-_-";
		/// <summary>
		/// Set by InitView(int, bool); InitialLoad(id) opens and runs that report once. A key of 1
		/// means no report, so every check uses _reportKey &gt; 1.
		/// </summary>
		private bool _runReport = false;
		private int _reportKey = 1;
		/// <summary>
		/// Set by InitializeReport before it loads, so the automatic open-and-run happens at most
		/// once per applet instance.
		/// </summary>
		private bool _isInitialized = false;
		/// <summary>
		/// Node ids whose children the tree may reload; ExpandOneNode ignores any other non-root
		/// id. Filled by AddLoadedCategory and kept in state.
		/// </summary>
		private List<string> LoadedCategories;

        #region Dashboard properties
        
        /// <summary>
        /// True while refreshing the dashboard grid; OnMyWelririxRunReport then returns right after
        /// RunReport without building grid columns.
        /// </summary>
        private bool _isUpdate = false;

        #endregion

        #region ReportPrint functionality - to handle browser print

        /// <summary>
        /// Selects which temporary file GetHTMLReportExportFilePath names: the XML data export or a
        /// numbered HTML output.
        /// </summary>
        private enum PrintReportOutputFileType
        {
            XML,
            HTML
        }



        /// <summary>
        /// Per-instance identifier kept in state and put into every temporary print file name so
        /// the files of one applet instance differ from another's; reads as "" when never set.
        /// InitView assigns a new value.
        /// </summary>
        private string sessionReportGUID
        {
            get
            {
                if (GetStateValue(_reportGUID) == null)
                {
                    return "";
                }
                return GetStateValue<string>(_reportGUID);
            }
            set
            {
                SaveStateValue(_reportGUID, value);
            }
        }

        /// <summary>
        /// Builds the path of a temporary print file inside AdHocReportsXslTemporaryPath: the XML
        /// name carries the GUID, the HTML name carries the GUID and htmlReportNumber, so printing
        /// three times gives outputs numbered 1, 2 and 3. When the setting is blank or the folder
        /// does not exist it throws a ResultException if required is true and otherwise returns "".
        /// </summary>
        private string GetHTMLReportExportFilePath(PrintReportOutputFileType outputFileType, int htmlReportNumber, bool required = true)
        {
            string exportPath = "";
            string filePath = "";
            string fileName = "";
            if ((ServerApplication.ReportsConfig.Config != null) && !String.IsNullOrWhiteSpace(ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath))
            {
                filePath = ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath;
                if (Directory.Exists(filePath))
                {
                    switch (outputFileType)
                    {
                        case PrintReportOutputFileType.XML:
                            fileName = Path.Combine(filePath, string.Format("DorverenAdhocReportData_{0}.xml", this.sessionReportGUID));
                            break;
                        case PrintReportOutputFileType.HTML:
                            fileName = Path.Combine(filePath, string.Format("DorverenAdhocReportOutput_{0}_{1}.html", this.sessionReportGUID, htmlReportNumber));
                            break;
                    }

                    exportPath = Path.Combine(filePath, fileName);
                }
                else
                {
                    // CleanUpStateSettings passes required = false so a missing folder during
                    // cleanup yields "" instead of an exception.
                    if (required)
                    {
                        throw new ResultException(new Result(34065, ResultSeverity.Warning, LoadLocalString("InvalidReportsConfigPrintXSLTTemporaryFilePath").ToString()));
                    }
                }
            }
            else
            {
                if (required)
                {
                    throw new ResultException(new Result(34065, ResultSeverity.Warning, LoadLocalString("NoReportsConfigPrintXSLTTemporaryFilePathDefined").ToString()));                
                }
            }
            return exportPath;
        }

        /// <summary>
        /// Writes the printable XML for the table stored by OnRunReport, transforms it to HTML and
        /// returns that HTML path through reportHTMLFileName, which stays "" on any failure. A null
        /// table returns success with an empty path, and the XML file is deleted afterwards in
        /// every case that created it.
        /// </summary>
        private Result ExportDatasetForReportPrint(IAdhocReport adhocReport, DataTable dtResult, out string reportHTMLFileName)
        {
            Result outcome = Result.Success;
            reportHTMLFileName = "";

            if (dtResult != null)
            {

                //adjust columns of DataTable
                DataTable dtClone = dtResult.Copy();

                int colCounter = 0;
                // Visible columns are renamed ADHOCRPTCOL1, ADHOCRPTCOL2 and so on in table order;
                // columns carrying the "Visible" extended property, which ConstructResultPane adds
                // to hidden key columns, keep their names and are left out. For columns
                // [Key(hidden), Name, City], Name becomes ADHOCRPTCOL1, City ADHOCRPTCOL2 and
                // colCounter ends at 2.
                foreach (DataColumn col in dtClone.Columns)
                {
                    //columns without the "Visible" extended property are not hidden key columns
                    if (!col.ExtendedProperties.ContainsKey("Visible"))
                    {
                        colCounter = colCounter + 1;
                        col.ColumnName = "ADHOCRPTCOL" + colCounter.ToString();
                    }
                }

                string reportDataFile = ServerApplication.ReportsConfig.Config.ReportFileExportPath;

                string reportDataFilePath = GetHTMLReportExportFilePath(PrintReportOutputFileType.XML, 0);
                // The counter is raised before naming the HTML file so every print gets a new
                // file; CleanUpStateSettings deletes outputs 1 through this counter.
                sessionReportPrintCounter = sessionReportPrintCounter + 1;
                string reportHTMLFilePath = GetHTMLReportExportFilePath(PrintReportOutputFileType.HTML, sessionReportPrintCounter);

                if (!reportDataFilePath.IsNullOrWhitespace() && !reportHTMLFilePath.IsNullOrWhitespace())
                {
                    // The XML is written as UTF-16 with XmlTextWriter; the stream is created or
                    // overwritten for each print.
                    FileStream fileStreamReportData = new FileStream(reportDataFilePath, FileMode.Create);
                    XmlTextWriter writer = new XmlTextWriter(fileStreamReportData, System.Text.Encoding.Unicode);
                    
                    try
                    {
                        // start write

                        writer.WriteStartDocument();
                        writer.WriteStartElement("AdhocReportResults");
                        writer.WriteElementString("ReportName", adhocReport.ReportName);
                        writer.WriteElementString("ReportBy", CurrentUser.UserName);
                        writer.WriteElementString("ColumnTitleRowNumber", "S.No.");
                        // Header element ColumnTitleN takes the DisplayName of the report column
                        // whose DisplayOrder equals N, so titles line up with the renamed data
                        // columns only when DisplayOrder runs 1, 2, 3 in the same order as the
                        // visible result columns. No title is written for an N with no matching
                        // column.
                        for (int colCtr = 1; colCtr <= colCounter; colCtr++)
                        {
                            //Column Title added in DataSet
                            if (colCtr <= adhocReport.ReportColumns.Count)
                            {
                                foreach (IAdhocOutputCol col in adhocReport.ReportColumns)
                                {
                                    if (col.DisplayOrder == colCtr)
                                    {
                                        writer.WriteElementString("ColumnTitle" + colCtr, col.DisplayName);
                                        break;
                                    }
                                }
                            }
                        }


                        string colName = "";

                        //Internal counter, used for the "S. No" column
                        long colSerialCounter = 0;
                        // One ReportItem per row, starting with a 1-based running number for the
                        // serial column and followed by the ADHOCRPTCOL values as text.
                        foreach (DataRow dr in dtClone.Rows)
                        {
                            writer.WriteStartElement("ReportItem");

                            colSerialCounter += 1;
                            writer.WriteElementString("ADHOCRPTROWNUM", colSerialCounter.ToString());

                            //Code columns start by 1
                            for (int colCtr = 1; colCtr <= colCounter; colCtr++)
                            {
                                colName = "ADHOCRPTCOL" + colCtr;
                                if (dtClone.Columns.Contains(colName))
                                {
                                    writer.WriteStartElement(colName);
                                    writer.WriteString(dr[colName].ToString());
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any write error is turned into a failed outcome, which stops the HTML
                        // transform below; the finally block still closes the root element, the
                        // document and both streams.
                        outcome = new Result("Ad Hoc Reporting", -1,
                                             ResultSeverity.Error, ex);
                    }
                    finally
                    {
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        writer.Close();

                        fileStreamReportData.Close();
                    }

                    if (outcome.IsSuccess)
                    {
                        // Only a complete XML file is transformed; its outcome is added to the
                        // current one.
                        outcome = outcome + GenerateHTMLPrintReport(reportDataFilePath, reportHTMLFilePath);
                    }

                    if (outcome.IsSuccess)
                    {
                        //Pass the HTML output file path to the calling module through the output variable reportHTMLFileName
                        reportHTMLFileName = reportHTMLFilePath;
                    }

                    // The data file is removed whether or not the transform succeeded; only the
                    // HTML output stays on disk.
                    if(System.IO.File.Exists(reportDataFilePath))
                    {
                        System.IO.File.Delete(reportDataFilePath);
                    }
                }
            }

            return outcome;
        }

        /// <summary>
        /// Loads the exported XML with DTD processing prohibited, loads the stylesheet from
        /// AdHocReportsXslPath mapped from the application root to a disk path, and writes the
        /// transform result to reportOutputFile, creating or overwriting it. Any exception becomes
        /// a failed Result instead of propagating.
        /// </summary>
        private Result GenerateHTMLPrintReport(string reportDataFile, string reportOutputFile)
        {
            Result outcome = Result.Success;

            try
            {
                XmlDocument doc = new XmlDocument();

                using (XmlTextReader reader = new XmlTextReader(reportDataFile))
                {
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    doc.Load(reader);

                    //Transform the file.
                    XslCompiledTransform myXslTrans = new XslCompiledTransform();

                    string myXslFile = HttpContext.Current.Server.MapPath(Welririx.Core.Web.HttpUtility.UrlCombine(HttpContext.Current.Request.ApplicationPath, ServerApplication.ReportsConfig.Config.AdHocReportsXslPath));
                    myXslTrans.Load(myXslFile);
                    using (FileStream fileStreamReportOutput = new FileStream(reportOutputFile, FileMode.Create))
                    {
                        myXslTrans.Transform(doc, null, fileStreamReportOutput);
                    }

                    doc = null;
                }
            }
            catch (Exception ex)
            {
                outcome = new Result("Ad Hoc Reporting", -1, ResultSeverity.Error, ex);
            }

            return outcome;
        }

        /// <summary>
        /// Checks the configuration needed by the chosen print route and adds a warning naming the
        /// problem. For CrystalReport the report file must be set and exist; for XSLTView the
        /// stylesheet must be set and exist and the temporary folder must be set and exist, checked
        /// in that order so only the first gap is reported. Any other report type, or no
        /// configuration, gets its own warning.
        /// </summary>
        private Result ValidatePrintConfigurationSettings()
        {
            Result outcome = Result.Success;
            if (ServerApplication.ReportsConfig.Config != null)
            {
                if (ServerApplication.ReportsConfig.Config.AdHocReportsReportType == AdHocReportsReportTypes.CrystalReport)
                {
                    if (ServerApplication.ReportsConfig.Config.AdHocReportsCrystalReportPath.IsNullOrWhitespace())
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("NoReportsConfigPrintCrystalFilePathDefined").ToString());
                    }
                    else if (!File.Exists(HttpContext.Current.Server.MapPath(Welririx.Core.Web.HttpUtility.UrlCombine(HttpContext.Current.Request.ApplicationPath, ServerApplication.ReportsConfig.Config.AdHocReportsCrystalReportPath))))
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("InvalidReportsConfigPrintCrystalFilePath").ToString());
                    }
                }
                else if (ServerApplication.ReportsConfig.Config.AdHocReportsReportType == AdHocReportsReportTypes.XSLTView)
                {
                    if (ServerApplication.ReportsConfig.Config.AdHocReportsXslPath.IsNullOrWhitespace())
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("NoReportsConfigPrintXSLTFilePathDefined").ToString());
                    }
                    else if (!File.Exists(HttpContext.Current.Server.MapPath(Welririx.Core.Web.HttpUtility.UrlCombine(HttpContext.Current.Request.ApplicationPath, ServerApplication.ReportsConfig.Config.AdHocReportsXslPath))))
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("InvalidReportsConfigPrintXSLTFilePath").ToString());
                    }
                    else if (ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath.IsNullOrWhitespace())
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("NoReportsConfigPrintXSLTTemporaryFilePathDefined").ToString());
                    }
                    else if (!Directory.Exists(ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath))
                    {
                        outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("InvalidReportsConfigPrintXSLTTemporaryFilePath").ToString());
                    }
                }
                else
                {
                    outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("NoReportsConfigPrintReportTypeDefined").ToString());
                }
            }
            else
            {
                outcome = outcome + new Result(0, ResultSeverity.Warning, LoadLocalString("NoReportsConfig").ToString());
            }
            return outcome;
        }

        #endregion
        /// <summary>
        /// URL used to save for the HistoryPath.
        /// </summary>
        protected override string PageUrl
        {
            // Page path recorded for history navigation.
            get { return PagePath + "/AdhocReporting.aspx"; }
        }

		/// <summary>
		/// Used to be clicked by Nav button to open this applet with predefined report key
		/// </summary>
		/// <param name="reportKey"></param>
		/// <param name="runReport"></param>
		/// <returns></returns>
		public Result InitView(int reportKey, bool runReport)
		{
			// Entry point for opening the applet on one report: keeps reportKey and runReport so
			// InitialLoad(id) can load and run it after the tab pane loads, registers fresh report
			// and category components, creates the print GUID and opens the page in a 1000 by 636
			// modal window.
			Result outcome = Result.Success;
			_reportKey = reportKey;
			_runReport = runReport;
			//for root node load up report object
			IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			DisablePaging(report);
			
			CompList.Add(_currentComp,report);
			IAdhocReportCategory cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, this.CurrentUser);
			CompList.Add(_categoryComp, cat);
			
			
			_currentPage = "AdhocReporting.aspx";

            sessionReportGUID = System.Guid.NewGuid().ToString("N");
            return this.OpenModalWindow(this.PagePath + "/AdhocReporting.aspx", 1000, 636, "Ad Hoc Report");
		}

		public override Result InitView()
		{
			// Standard entry point: registers fresh report and category components with paging
			// off, removes print files older than two days, creates a new print GUID and shows the
			// page.
			Result outcome = Result.Success;
			//for root node load up report object
			IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, this.CurrentUser);
			DisablePaging(report);
			
			CompList.Add(_currentComp,report);
			IAdhocReportCategory cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, this.CurrentUser);
			CompList.Add(_categoryComp, cat);
		    DeleteOldHTMLOutputFiles();

		    sessionReportGUID = System.Guid.NewGuid().ToString("N");
			_currentPage = "AdhocReporting.aspx";
            return this.SetViewPage(this.PagePath + "/AdhocReporting.aspx");
		}

        public Result InitView(bool args)
        {
            // Registers the report and category components only; no page is shown and no print
            // GUID or file cleanup takes place.
            Result outcome = Result.Success;
            //for root node load up report object
            IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, this.CurrentUser);
            DisablePaging(report);

            CompList.Add(_currentComp, report);
            IAdhocReportCategory cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, this.CurrentUser);
            CompList.Add(_categoryComp, cat);
           
            return outcome;
        }

        private void DisablePaging(IAdhocReport report)
        {
            // The same two settings, no auto paging and a record cap of 0, are applied to every
            // report, category and collection component created in this class.
            report.CollectionAutoPage = false;
            report.CollectionMaxRecords = 0;
        }

        /// <summary>
        /// Housekeeping for the XSLT print route: in the configured temporary folder, deletes data
        /// and output files whose creation time is more than two days before
        /// ServerApplication.GetDateNow(). A file created 49 hours earlier is deleted, one created
        /// 47 hours earlier stays. Nothing happens for other report types or when the folder is
        /// missing.
        /// </summary>
        private void DeleteOldHTMLOutputFiles()
        {
            int deleteFilesOlderThanDays = 2;
            if (ServerApplication.ReportsConfig.Config != null && (ServerApplication.ReportsConfig.Config.AdHocReportsReportType == AdHocReportsReportTypes.XSLTView))
            {

                string reportOutputFileStagingFilePath = ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath;
                if (!reportOutputFileStagingFilePath.IsNullOrWhitespace() && Directory.Exists(reportOutputFileStagingFilePath))
                {
                    string[] files = Directory.GetFiles(reportOutputFileStagingFilePath, "DorverenAdhocReportData*.xml");
                    foreach (string file in files)
                    {
                        DateTime fileCreateDateTime = File.GetCreationTime(file);
                        if (fileCreateDateTime.CompareTo(ServerApplication.GetDateNow().AddDays(-1 * deleteFilesOlderThanDays)) < 0)
                        {
                            File.Delete(file);
                        }
                    }

                    files = Directory.GetFiles(reportOutputFileStagingFilePath, "DorverenAdhocReportOutput*.html");
                    foreach (string file in files)
                    {
                        DateTime fileCreateDateTime = File.GetCreationTime(file);
                        if (fileCreateDateTime.CompareTo(ServerApplication.GetDateNow().AddDays(-1 * deleteFilesOlderThanDays)) < 0)
                        {
                            File.Delete(file);
                        }
                    }
                                       
                }
            }
        }

        protected override Result InitialLoad()
        {
        	// After the base load succeeds, computes the public-report right once and creates the
        	// two session keys that tie result data and print documents to this instance.
        	Result outcome = Result.Success;

			outcome = base.InitialLoad();

			if(outcome.IsSuccess)
			{
				// get initial state of the applet upon loading
				bool hasCategoryAccess = this.HasAddPublicReportAcc();
				this._hasCategoryAcc = hasCategoryAccess; 
				this._sessionKey = MakeIDString("RESULTDS");
				this._sesRptDocKey = MakeIDString("PRINTRPTDOC");
			}

			return outcome;
        }

        protected override Result InitialLoad(string id)
        {
        	// Captures client ids of the result grid and category edit box when the view loads.
        	// When InitView(int, true) was used with a real report key, the tab pane's load
        	// triggers InitializeReport followed by OnRunReport; _isInitialized keeps this from
        	// repeating on later loads.
        	Result outcome = Result.Success;

			outcome = base.InitialLoad(id);

			if(outcome.IsSuccess)
			{
				// save clients ids
				Grid giResult = (Grid)this.FindControl(_gResultId);
				if(giResult != null)
					_gResultClientId = giResult.ClientID;

				EditBox categoryEditBox = (EditBox)this.FindControl(_ebCategoryId);

				if(categoryEditBox != null)
					_ebCategoryClientId = categoryEditBox.ClientID;
			}

			if( _runReport && _reportKey > 1 && id == _tabPaneId && !_isInitialized)
			{
				outcome = outcome + InitializeReport();	
				if( outcome.IsSuccess )
				{
					outcome = outcome + OnRunReport();
				}
			}

			return outcome;
        }

        #region Dashboard Methods
        /// <summary>
        /// Used to initialize the To-Do List.        
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="user"></param>
        /// <param name="configName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        //MethodName - InitializeToDoListGrid
        public Result InitializeToDoListGrid(Grid grid, IAccessUser user, string configName, StringDictionary parameters)
        {
            // Fills a dashboard grid with the report whose key is stored in the user preference
            // "ReportKey:" plus configName; a key of 1 or less, including a missing preference,
            // leaves the grid empty. Private reports need no further check, public ones need the
            // "View Report" right on the category access path. The loaded report is left in
            // CompList so UpdateToDoListGrid can rerun it.
            Result outcome = Result.Success;
            int reportCatKey = 1;
            
            List<string> partsOfName = new List<string>();
            List<string> partsOfAccessName = new List<string>();
            bool foldersAreProtected = false;

            outcome += InitialLoad();

            string keyString = "ReportKey:" + configName;
            int reportkey = Converter.CastToInt(CurrentUser.Preferences.Get(keyString));
            _reportKey = reportkey;
            _isUpdate = false;
            DataSetPager result = null;

            if (_reportKey > 1)
            {
                IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
                IAdhocReportCategory cat = this.NewComponent<IAdhocReportCategory>();
                //Disable paging
                report.CollectionAutoPage = false;
                report.CollectionMaxRecords = 0;

                report.ReportKey = _reportKey;
                outcome += report.LoadByKey();
                SetOrderByForCollection(report);

                bool accessRight = true;

                // For a public report, the access path is "Resource", "Ad Hoc Reporting", the
                // ancestor category names in reverse of the order GetParentCategory returned them,
                // the category itself and "View Report". With parts ["B", "A"] and category "C"
                // the path is Resource, Ad Hoc Reporting, A, B, C, View Report. A category whose
                // parent is key 1 sits at top level and uses the short path.
                if (report.ReportScope == ReportScope.Public)
                {
                    cat.PrimaryKey = report.ReportCategory.ReportCategoryKey;
                    outcome += cat.Load();

                    reportCatKey = cat.Parent.ReportCategoryKey;

                    if (reportCatKey != 1)
                    {
                        outcome += cat.GetParentCategory(cat.CategoryName, ref partsOfName, ref foldersAreProtected);

                        partsOfAccessName = new List<string>() { "Resource", "Ad Hoc Reporting" };

                        for (int i = partsOfName.Count - 1; i >= 0; i--)
                        {
                            partsOfAccessName.Add(partsOfName[i]);
                        }
                        partsOfAccessName.Add(cat.CategoryName);
                        partsOfAccessName.Add("View Report");

                        accessRight = CurrentUser.HasAccess(partsOfAccessName);
                    }
                    else
                    {
                        partsOfAccessName = new List<string>() { "Resource", "Ad Hoc Reporting", cat.CategoryName, "View Report" };
                        accessRight = CurrentUser.HasAccess(partsOfAccessName);
                    }
                }

                if (outcome.IsSuccess)
                {
                    if (accessRight)
                    {
                        // The loaded report replaces the applet's current report because
                        // OnMyWelririxRunReport always runs whatever is stored under _currentComp.
                        CompList[_currentComp] = report;

                        outcome += OnMyWelririxRunReport(grid, _isUpdate, out result);
                    }
                }
            }

            return outcome;
        }

        //MethodName - UpdateToDoListGrid
        public Result UpdateToDoListGrid(string sGridId, GridState oGridState, IAccessUser oUser, StringDictionary oParameters)
        {
            // Dashboard refresh: reruns the report stored by InitializeToDoListGrid and appends
            // result.Tables[0] to the caller's grid state. With _isUpdate true,
            // OnMyWelririxRunReport returns right after running, so the temporary Grid only
            // satisfies its signature. The public access path here contains only the report's own
            // category name.
            Result outcome = Result.Success;
            DataSetPager result = null;
            _isUpdate = true;


            Grid todolistGrid = new Grid();

            IAdhocReport report = CompList.GetById<IAdhocReport>(_currentComp);

            if (report.ReportKey > 1)
            {
                bool accessRight = true;

                if (report.ReportScope == ReportScope.Public)
                {
                    List<string> partsOfAccessName = new List<string>() { "Resource", "Ad Hoc Reporting", report.ReportCategory.CategoryName, "View Report" };
                    accessRight = CurrentUser.HasAccess(partsOfAccessName);
                }

                if (outcome.IsSuccess)
                {
                    if (accessRight)
                    {
                        outcome = OnMyWelririxRunReport(todolistGrid, _isUpdate, out result);
                        if (outcome.IsSuccess && result != null)
                            outcome = oGridState.AddData(result.Tables[0], false);
                    }
                }
            }
            return outcome;
        }

        //Method - PopulateToDoListActionCommands
        public Result PopulateToDoListActionCommands(MenuCommandCollection commands)
        {
            // The dashboard gets no extra action commands from this applet.
            Result outcome = Result.Success;
            return outcome;
        }
        #endregion

        #region Event Methods

        //MethodName - OnValidate

        public Result OnValidate()
        {
            // No validation of its own; always succeeds.
            Result outcome = Result.Success;
            return outcome;
        }

		// Load report panel
		public Result Rule_TabSwapReport(params object[] keys)
		{
			// Loads ReportPane.ascx into the tab only when keys[0] is a non-empty string, then
			// adds the private and public root nodes through ExpandOneNode(_rootNodeId) and
			// records the container and tree client ids for later requests.
			Result outcome = Result.Success;

			if(keys[0] is string && ( (string)keys[0]).Length > 0 )
			{
                outcome = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/ReportPane.ascx");
				_currentPage = "ReportPane.ascx";
			}
            
            if(outcome.IsSuccess)
            {
                outcome = ExpandOneNode(_rootNodeId);
			
                
                //save control clientIds before loading updated tab
                SaveClientIds();
            }

			return outcome;
		}

		//	  Load Result panel
		public Result Rule_TabSwapResult(params object[] keys)
		{
			Result outcome = Result.Success;
		    // keys[0] is the tab to fill; keys[1], when present, names the source control, as
		    // ConstructResultPane does by passing the tab pane id, otherwise the event's source is
		    // used.
		    string sourceId =  keys.Length>1?(string) keys[1]:VContext.SourceID;
            outcome = FillTab(sourceId, (string)keys[0], PagePath + "/ReportResult.ascx");
			_currentPage = "ReportResult.ascx";
			return outcome;
		}

        public Result OnSelectTableName()
        {
            // Opens the business-item picker; OnTableNamePopupClose receives the chosen moniker
            // when it closes.
            return CallChildApplet("Welririx.Core.Reporting.ReportBoApplet", new EventDelegate(OnTableNamePopupClose));
        }

        public Result OnTableNamePopupClose( params object[] args )
        {
            // When a business item is chosen, stores its moniker on the report and shows its short
            // name. Every existing filter and output column is moved to the deleted list and
            // cleared, because they name properties of the previous item, and the result pane is
            // emptied. Closing the picker with no arguments changes nothing.
            Result outcome = Result.Success;
            
            //if tablename changes,update report objs' tablemoniker
            if( args.Length > 0 )
            {
            	IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
            	report.TableMoniker  = (string)args[0];
            	
                UpdateBind( VContext.SourceID, report.ShortMoniker );

            	
            	//remove existing criteria which might not be valid for new report type
            	GridState gsFilter = (GridState)GetControlValueContaining(_gRptFilterId);
            	
                if (gsFilter != null)
            	{
                    //  Add the components to be deleted db
                    //  IE add the Filter comps to the list
                    //  All Output comps are added next
                    if (_listDeletedComp != null)
                    {
                        for (int ctr = 0; ctr < report.ReportFilters.Count; ctr++)
                        {
                            _listDeletedComp.Add(report.ReportFilters[ctr]);
                        }
                    }

            		report.ReportFilters.Clear();
            		outcome = gsFilter.Refresh(true);
            	}
            	
            	gsFilter = (GridState)GetControlValueContaining(_gOutputColId);
            	if (gsFilter != null)
            	{   

                    //  Now add the OPCol Comps to the delete list 
                    if (_listDeletedComp != null)
                    {
                        for (int ctr = 0; ctr < report.ReportColumns.Count; ctr++)
                        {
                            _listDeletedComp.Add(report.ReportColumns[ctr]);
                        }
                    }

            		report.ReportColumns.Clear();
            		outcome = outcome + gsFilter.Refresh( true );
            	}
            	
            	//clear resultpane data
                outcome = outcome + this.ClearData();
            }
            
            return outcome;
        }
		//	  Clear all the data in Result panel
		public Result ClearData()
		{
			// Blanks the report name, author and date boxes and removes both the rows and the
			// columns of the result grid, so the next run rebuilds the columns from scratch.
			// Controls that are not loaded are skipped.
			Result outcome = Result.Success;
			//clear control data in reportpane
			if( GetControlValueContaining(_ebReportName) != null )
				this.SetControlValueContaining(_ebReportName, "");
			if( GetControlValueContaining(_ebReportBy) != null )
				this.SetControlValueContaining(_ebReportBy, "");
			if( GetControlValueContaining(_ebReportDate) != null )
				this.SetControlValueContaining(_ebReportDate, "");

			//check for result columns
			GridState gsResult = (GridState)GetControlValueContaining(_gResultId);
			if(gsResult != null)
			{
				outcome = outcome + gsResult.ClearData();
				outcome = outcome + gsResult.ClearColumns();
				outcome = outcome + gsResult.Refresh(true);
			}
			return outcome;
		}

        public Result OnSelectColumn()
        {
            // Opens the property picker for the report's business item with no close callback;
            // without a business item it returns a warning instead.
            Result outcome = Result.Success;
            IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
            if (String.IsNullOrWhiteSpace(report.TableMoniker))
            {
                outcome = new Result("Adhoc Reporting", -1,
                                     ResultSeverity.Warning, "Select the Business Item before choosing the property.");
            }
            else
            {
                outcome = CallChildApplet("Welririx.Content.Editor.BindEditorApplet", null, "Select Properties", report.TableMoniker, "", this.VContext.InstanceId, this.VContext.Moniker.MonikerName, "P", "", true, "", "", "", false, false, false, true);
            }

            return outcome;
        }

        /// <summary>
        /// Shows the BO selection window. Window is built in a set of nested cmd objects.
        /// </summary>
        /// <returns>Result.Success if operation is successful, fail otherwise.</returns>
        public Result OnSelectMultipleProperties()
        {
            // Same picker as OnSelectColumn but with multiple selection, calling
            // OnAddMultipleProperties with the user's choices when it closes.
            Result outcome = Result.Success;
            IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
            if (String.IsNullOrWhiteSpace(report.TableMoniker))
            {
                outcome = new Result("Adhoc Reporting", -1,
                                     ResultSeverity.Warning, LoadLocalString("SelectBusinessObject").ToString());
            }
            else
            {
                outcome = CallChildApplet("Welririx.Content.Editor.BindEditorApplet", new EventDelegate(OnAddMultipleProperties), LoadLocalString("SelectProperties"), report.TableMoniker, "", this.VContext.InstanceId, this.VContext.Moniker.MonikerName, "P", "", true, "", "", "", false, false, true, false, true);
            }

            return outcome;
        }

        /// <summary>
        /// Processes the selections that the user chose in the add dialog
        /// </summary>
        /// <param name="args">
        /// args[0] -- add the selections to the filter grid (true/false)
        /// args[1] -- add the selections to the output column grid (true/false)
        /// args[2] -- tree selection instance
        /// </param>
        /// <returns>Result.Success if operation is successful, fail otherwise.</returns>
        public Result OnAddMultipleProperties(params object[] args)
        {
            // Adds one filter and/or one output column per checked property node. Each arg may
            // arrive as null or as the string "null", both treated as false or no selection. Any
            // exception becomes a failed Result.
            Result outcome = Result.Success;
            if (_propType == null)
            {
                _propType = new Dictionary<string, string>();
            }
            try
            {
                if (args.Length > 0)
                {
                    bool isFilterGrid = args[0] != null && !args[0].Equals("null") ? (bool)args[0] : false;
                    bool isOuputGrid = args[1] != null && !args[1].Equals("null") ? (bool)args[1] : false;
                    TreeSelectionState ts = args[2] != null && !args[2].Equals("null") ? (args[2] as TreeSelectionState) : null;
                    GridState gs;

                    #region Filter Selection

                    if (isFilterGrid)
                    {
                        gs = GetControlValueContaining(_gRptFilterId) as GridState;

                        if (gs != null)
                        {
                            IAdhocReportFilterCollection collection = gs.DataSource as IAdhocReportFilterCollection;
                            IAdhocReportFilter criteria = null;
                            // count is existing rows plus checked nodes, fixed before the loop, so
                            // every new filter except the last gets And. With 2 existing rows and
                            // 3 checked nodes, count is 5: the new rows are added at Count 2, 3
                            // and 4 and get And, And and None, and the previously last row is
                            // switched from None to And.
                            int count = collection.Count + ts.CheckedNodeIds.Count;

                            foreach (String nodeId in ts.CheckedNodeIds)
                            {
                                criteria = (Welririx.Core.Reporting.IAdhocReportFilter)ServerApplication.NewComponent("Welririx.Core.Reporting.AdhocReportFilter", this.CurrentUser);
                                //Add this for multiple selection
                                criteria.CollectionAutoPage = false;
                                criteria.CollectionMaxRecords = 0;

                                // The bind is the text after the last separator in the node id;
                                // the column type is the seventh separator-delimited part of the
                                // same id.
                                criteria.PropertyName = GetNodeBind(nodeId);

                                criteria.Condition = AdhocCondition.EqualTo;
                                criteria.Concatinator = (collection.Count < count - 1) ? Concatinator.And : Concatinator.None;
                                criteria.ColumnType = GetPartOfID(nodeId, 6);
                                // Order continues after the existing rows and the key is order +
                                // 1, which keeps new keys at 2 or more, the range CreateDummyPK
                                // leaves unchanged. A filter added as row 3 gets key 4.
                                criteria.FilterOrder = collection.Count + 1;
                                criteria.ReportFilterKey = criteria.FilterOrder + 1;

                                if (collection.Count > 0)
                                {
                                    if (collection[collection.Count - 1].Concatinator == Concatinator.None)
                                    {
                                        collection[collection.Count - 1].Concatinator = Concatinator.And;
                                    }
                                }

                                outcome = collection.Add(criteria);
                                //To add multiple selections to the collection
                                collection.AutoPage = false;

                                // The first column type seen for a bind is kept in _propType for
                                // ValidateGridUpdate.
                                if (outcome.IsSuccess && _propType != null && !_propType.ContainsKey(criteria.PropertyName))
                                {
                                    _propType.Add(criteria.PropertyName, criteria.ColumnType);
                                }

                                if (outcome.HasFailed)
                                {
                                    break;
                                }
                            }
                            // The grid is redrawn and the report marked dirty only if every add
                            // succeeded, so CheckUnsavedData will prompt before the user leaves
                            // it.
                            if (outcome.IsSuccess)
                            {
                                outcome = gs.Refresh(true);
                                CompList[_currentComp].SetDirty();
                            }
                        }
                    }

                    #endregion

                    #region Output Column Selection

                    // A missing filter grid is skipped quietly, but a missing output-column grid
                    // is reported as an error.
                    if (outcome.IsSuccess && isOuputGrid)
                    {
                        gs = GetControlValueContaining(_gOutputColId) as GridState;

                        if (gs != null)
                        {
                            IAdhocOutputColCollection collection = gs.DataSource as IAdhocOutputColCollection;
                            IAdhocOutputCol column = null;

                            foreach (String nodeId in ts.CheckedNodeIds)
                            {
                                column = (Welririx.Core.Reporting.IAdhocOutputCol)ServerApplication.NewComponent("Welririx.Core.Reporting.AdhocOutputCol", this.CurrentUser);
                                //Add this for multiple selection
                                column.CollectionAutoPage = false;
                                column.CollectionMaxRecords = 0;

                                column.PropertyName = GetNodeBind(nodeId);
                                // Display name defaults to the text after the first dot:
                                // "Person.LastName" becomes "LastName"; a bind with no dot is used
                                // whole because IndexOf returns -1 and Substring starts at 0.
                                column.DisplayName = column.PropertyName.Substring(column.PropertyName.IndexOf(".") + 1);
                                column.DisplayOrder = collection.Count + 1;
                                column.ReportOutputColKey = column.DisplayOrder + 1;

                                outcome = collection.Add(column);
                                //To add multiple selections to the collection
                                collection.AutoPage = false;

                                if (outcome.HasFailed)
                                {
                                    break;
                                }
                            }
                            if (outcome.IsSuccess)
                            {
                                outcome = gs.Refresh(true);
                                CompList[_currentComp].SetDirty();
                            }
                        }
                        else
                        {
                            outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, "Could not get gridstate");
                        }
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                outcome = new Result(-1, ResultSeverity.Error, ex);
            }

            return outcome;
        }

		public Result OnSelectPropertyValue()
		{
            // Opens the system search popup for the AdhocValue component with "AdhocValue.Code" as
            // its search field.
            return SystemPopupSearch("Welririx.Core.Reporting.AdhocValue", "AdhocValue.Code");
		}

		#region Result pane Related Methods

		public Result UpdateBindAndType(string ctrlId, string propId, string bind, string moniker, string type, string pkOfParent, string pkOfSelected, string columnType)
		{
			// Writes a picked property into the grid cell ctrlId. A blank columnType means the
			// property cannot be queried and returns a warning without changing the cell.
			// ".SearchItem" is removed from the bind first. For a filter column cell the type is
			// recorded in _propType; for an output column cell the matching display-name cell
			// receives the text after the first dot.
			Result outcome = Result.Success;

			if(string.IsNullOrEmpty(columnType.Trim()))
			{
                outcome = new Result("Adhoc Reporting", -1,
                ResultSeverity.Warning, "The selected property cannot be queried.");
                return outcome;
			}

            //get bind name for property
            //setcontrolvalue using context
		    bind = bind.Replace(".SearchItem", "");
            
			outcome = UpdateBind(ctrlId, bind);

			if(outcome.IsSuccess)
			{
				if(ctrlId.Contains(_gcColumnName))
				{
					if(_propType == null)
						_propType = new Dictionary<string, string>();

					if(!_propType.ContainsKey(bind))
						_propType.Add(bind, columnType);
				}
			
				if(ctrlId.Contains(_gcOpColPropName))
				{
					//update matching display name field
					outcome = UpdateBind(ctrlId.Replace(_gcOpColPropName, _gcDisplayName), bind.Substring(bind.IndexOf(".") + 1));
				}
			}
			return outcome;
		}
		
		/// <summary>
		/// Linear search by ReportFilterKey; returns null when no row has the key.
		/// </summary>
		private IAdhocReportFilter GetFilterByKey(int key, IAdhocReportFilterCollection collection)
		{
			IAdhocReportFilter filter = null;
			for (int i = 0; i < collection.Count; i++)
			{
				IAdhocReportFilter temp = collection[i];
				if (temp.ReportFilterKey == key)
				{
					filter = temp;
					break;
				}
			}
			return filter;
		}

		/// <summary>
		/// Expects the filter row key as its only argument; rebuilds that row's condition dropdown
		/// for its column type and selects its current condition. The browser id of the dropdown is
		/// the filter grid client id, "!", and the condition column id. Always succeeds.
		/// </summary>
		public Result FilterRowChanging( params Object[] o )
		{
			if (o != null && o.Length == 1 )
			{	
				IAdhocReportFilter filter = null;
				
				GridState gs = (GridState)GetControlValueContaining(_gRptFilterId);
				if (gs != null)
				{
					filter = GetFilterByKey((int)o[0], (IAdhocReportFilterCollection)gs.DataSource);
					
					//depending on property type set conditions
					if( filter != null )	
						FilterConditionType( filter.ColumnType, _gFilterClientId + "!" + _gcCondition, filter.Condition );
				}
			}
			return Result.Success;
		}

		#endregion

		#region Category Accordion Related Methods

		/// <summary>
		/// Reloads the children of the node the user expanded in the report tree.
		/// </summary>
		public Result PopulateNodeChildren()
		{
			Result outcome = Result.Success;
			TreeSelectionState ts = (TreeSelectionState)GetControlValContaining(_rptTreeId);
			string id = ts.ActionNodeId;
            return ExpandOneNode(id);
		}

		/// <summary>
		/// Reloads the children of the node acted on in the category picker tree; fails when that
		/// tree's state cannot be read.
		/// </summary>
		public Result LoadChildNodes()
		{
			Result outcome = Result.Success;
			
			TreeSelectionState tss = (TreeSelectionState)GetControlValContaining(_trRptCategoryId);
			
			if(tss != null)
			{
			    string id = tss.ActionNodeId;
				outcome = this.PopulateCategoryTree(id);
			}
			else
			{
				outcome = new Result( "Adhoc Reporting", -1, ResultSeverity.Error, "Could not get TreeSelectionState");
			}
			return outcome;
		}

		/// <summary>
		/// Before switching reports, asks Yes/No/Cancel if the current report has unsaved changes;
		/// otherwise loads the selected node at once.
		/// </summary>
		public Result OnNodeSelected()
		{
			Result outcome = Result.Success;
			String confirmationMessage = "Save changes to the report? " ;
			
			if(CheckUnsavedData())
			{
				outcome = this.OpenMessageBox(confirmationMessage, CmdShowMessageBox.MessageBoxType.YesNoCancel, new EventDelegate(OnConfirmUnSavedData), CmdShowMessageBox.MessageBoxButton.Yes);
			}
			else
			{
				outcome = LoadSelectedNode();
			}
			return outcome;
		}

		/// <summary>
		/// Yes saves and then loads the new node, staying on the current report if saving fails; No
		/// discards the changes and loads; Cancel re-selects the previously loaded node in the
		/// browser, since the tree has already moved to the new one.
		/// </summary>
		public Result OnConfirmUnSavedData(params object[] obj)
		{
			Result outcome = Result.Success;

			if(obj.Length > 0)
			{
				if(Converter.CastToString(obj[0]).Equals("Yes"))
				{
					// save current report
					outcome = SaveReportInternal();
					if(outcome.IsSuccess)
					{
						//reload node
						outcome = LoadSelectedNode();
					}
				}
				else if(Converter.CastToString(obj[0]).Equals("No"))
				{
					outcome = LoadSelectedNode();
				}
				else if(Converter.CastToString(obj[0]).Equals("Cancel"))
				{
					outcome = Page.AddCommand(new CmdTreeSelectNode(_rptTreeClientId, _curSelTreeNode));
				}
			}
			return outcome;
		}
		
		public Result OnSaveButtonClicked()
		{
			Result outcome = Result.Success;
			
			outcome = SaveReportInternal();

			return outcome;
		}
		
		/// <summary>
		/// Validates, saves the report with the list of removed rows, then reloads the columns and
		/// filters so they carry the keys assigned by the save rather than the dummy keys from
		/// CreateDummyPK. The deleted list is emptied, both grids redrawn and the tree node for the
		/// report's category or scope refreshed. Exceptions become a failed Result.
		/// </summary>
		private Result SaveReportInternal()
		{
			Result outcome = Result.Success;
			//validate fields
			try
			{
				IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
				outcome = ValidateBeforeSave();
				if(outcome.IsSuccess)
				{
                    outcome = report.SaveReportInternal(_listDeletedComp);

					if(outcome.IsSuccess)
					{
						//reload the output collection and filter collection so that they have the real pk's in them
						DisablePaging(report);
						outcome = outcome + report.ReportColumns.Load();
						outcome = outcome + report.ReportFilters.Load();
						_listDeletedComp = new List<IComponent>();
						//must reload grid
						GridState gsDetail = (GridState)GetControlValueContaining(_gRptFilterId);

						if(gsDetail != null)
						{
							outcome = outcome + gsDetail.Refresh(true);
						}
						
						gsDetail = (GridState)GetControlValueContaining(_gOutputColId);

						if(gsDetail != null)
						{
							outcome = outcome + gsDetail.Refresh(true);
						}

						//refresh the tree node
						outcome = outcome + RefreshTreeNode(report.ReportScope, report.ReportCategory.ReportCategoryKey);
					}

				}
			}
			catch(Exception e)
			{
				outcome = new Result( -1, ResultSeverity.Error, e );
			}
          
			return outcome;
		}

		/// <summary>
		/// Runs the current report and shows it on the result tab. The dirty flag is read before
		/// running and restored afterwards, so running an unchanged report does not make
		/// CheckUnsavedData prompt later.
		/// </summary>
		public Result OnRunReport()
		{
			Result outcome = Result.Success;
			IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
			DataSetPager result = null;
			Object assoc = null;
			bool keyColumnAdded = false;
			bool unsavedChanges = report.IsDirty();			
			try
			{
				outcome = report.ValidateReportRun();
			
				if( outcome.IsSuccess )
				{
                    outcome = report.RunReport(ref result);
	
                    if (outcome.IsSuccess && result != null)
                    {
                        // after the call to RunReport, result.Tables[0] will have _IsLoaded set to false, need to re-apply paging to be set to true  
                        result.Tables[0].AfterPage += OnAfterPage;

                        // When associated data exists and an id column is selected without the key
                        // column, the result carries an extra first column for the key;
                        // keyColumnAdded tells ConstructResultPane to shift display names and hide
                        // that column.
                        assoc = report.AssociatedData();
						if( assoc != null && report.ReportColumns.IdColumnSelected() && !report.ReportColumns.KeyColumnSelected())
							keyColumnAdded = true;

                        outcome = ConstructResultPane(result, keyColumnAdded, assoc);
						//go to result tab
						this.Page.AddCommand( new CmdSetCurrentTab( _tabPaneId, _resultTabId) );
						//save data into session for print
                        if (result != null)
						    HttpContext.Current.Session[_sessionKey] = result.Tables[0].Copy();
						// Print stays disabled until a run succeeds; SetPageViewForEdit disables
						// it again whenever a report is loaded.
						this.Page.AddCommand(new CmdSetInternalButtonDisabled(_btnPrintID, false));
                    }

				}

                // keep the report clean if it was not changed before running
                if (!unsavedChanges && report.IsDirty())
                {
                    report.SetClean();
                }
					
			}
			catch( Exception e )
			{
				outcome = new Result( -1, ResultSeverity.Error, e );
			}
			return outcome;
		}

        /// <summary>
        /// Dashboard counterpart of OnRunReport plus ConstructResultPane: runs the current report
        /// and builds columns straight on the supplied grid. ds is assigned as soon as RunReport
        /// returns because the _isUpdate branch leaves early and an out parameter must be set on
        /// every return path.
        /// </summary>
        public Result OnMyWelririxRunReport(Grid grid, bool _isUpdate, out DataSetPager ds)
        {
            Result outcome = Result.Success;
            IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
            DataSetPager result = null;
            Object assoc = null;
            bool keyColumnAdded = false;
            try
            {
                outcome = report.ValidateReportRun();

                if (outcome.IsSuccess)
                {
                    outcome = report.RunReport(ref result);
                    ds = result;
                    if (_isUpdate)
                    { 
                        return outcome;
                    }

                    if (outcome.IsSuccess && result != null)
                    {

                        assoc = report.AssociatedData();
                        if (assoc != null && report.ReportColumns.IdColumnSelected() && !report.ReportColumns.KeyColumnSelected())
                            keyColumnAdded = true;

                        if (outcome.IsSuccess)
                        {
                            string idProperty = "";
                            IComponent idObj = ServerApplication.NewComponent(report.TableMoniker, this.CurrentUser);

                          
                            idObj.CollectionMaxRecords = 0;
                            idObj.CollectionAutoPage = false;
                            if (assoc != null)
                            {
                                if (idObj.KeyColumns.Count > 0 || idObj.IDColumns.Count > 0)
                                {
                                    idProperty = idObj.IDColumns.Count > 0 ? idObj.IDColumns[0].Column : idObj.KeyColumns[0].Column;
                                }
                            }
                            Dictionary<string, Type> objectMap = new Dictionary<string, Type>();

                            if (result != null)
                            {
                                if (outcome.IsSuccess)
                                {
                                    // Result column i takes its display name from report column i,
                                    // or i - 1 when a key column was added in front. For result
                                    // [Key, Name, City] and report columns [Name, City], i = 0
                                    // maps to 0 (the hidden key), i = 1 to 0 and i = 2 to 1.
                                    int outputColCount = report.ReportColumns.Count;
                                    int j = 0;
                                    for (int i = 0; i < result.Tables[0].Columns.Count; i++)
                                    {
                                        DataColumn resultCol = result.Tables[0].Columns[i];
                                        GridColumn gridCol = new GridColumn();
                                        j = keyColumnAdded ? (i > 0 ? i - 1 : i) : i;
                                        gridCol.DisplayName = report.ReportColumns[j].DisplayName;
                                        resultCol.ExtendedProperties.Add("DisplayName", gridCol.DisplayName);
                                        gridCol.ID = resultCol.ColumnName;
                                        gridCol.Bind = resultCol.Caption;
                                        // Width is an even share of the grid with a floor of 125:
                                        // a 1000-wide grid with 4 columns gives 250 each, with 10
                                        // columns 100, which is raised to 125.
                                        double ctrlWidth = (grid.Width.Value / report.ReportColumns.Count);
                                        gridCol.Width = new Unit((ctrlWidth > 125) ? ctrlWidth : 125);

                                        // The column holding the id property becomes a zoom column
                                        // targeting the associated data, keyed on the business
                                        // item's first key column; SetZoomColDataType marks it
                                        // numeric when the property value is an int.
                                        if (!string.IsNullOrEmpty(idProperty) && resultCol.ColumnName.Equals(idProperty) && assoc != null)
                                        {
                                            gridCol.ZoomColumn = idObj.KeyColumns[0].Column;
                                            gridCol.Zoom = assoc.ToString();
                                            outcome = outcome + SetZoomColDataType(ref gridCol);
                                        }

                                        //To prevent PK's (according to def. of KeyColumns) of business objects from displaying in the report
                                        if (keyColumnAdded && resultCol.ColumnName.Equals(idObj.KeyColumns[0].Column))
                                        {
                                            gridCol.HideAlways = true;
                                            gridCol.Width = 0;
                                            resultCol.ExtendedProperties.Add("Visible", false);
                                        }

                                        // Columns titled "Comments", compared case-insensitively,
                                        // use the HTML editor and get width 1100 when they are the
                                        // first column added.
                                        if (String.Compare(gridCol.DisplayName, "Comments", true) == 0)
                                        {
                                            gridCol.UseHTMLEditor = true;
                                        }
                                        //Added the following for HTML Editor Comments
                                        if (grid.Columns.Count == 0 && String.Compare(gridCol.DisplayName, "Comments", true) == 0)
                                        {
                                            gridCol.Width = 1100;
                                        }

                                        grid.Columns.Add(gridCol);
                                    }
                                }
                                ConvertEnumColumn(result.Tables[0]);
                                outcome = grid.AddData(result.Tables[0]);
                            }
                        }
                    }
                }
               
            }
            catch (Exception e)
            {
                outcome = new Result(-1, ResultSeverity.Error, e);
            }
            ds = result;
            return outcome;
        }

        /// <summary>
        /// Runs ConvertEnumColumn that translates the raw values to their display names
        /// when a page click occurs in the report result grid
        /// </summary>
        /// <param name="sender">The DataTablePager containing the result data</param>
        /// <param name="e"></param>
        public void OnAfterPage(object sender, PagerEventArgs e)
        {
            ConvertEnumColumn(sender as DataTablePager);
        }

		/// <summary>
		/// Prints the last run result. If the session still holds the pager stored by OnRunReport,
		/// it fetches the first page with GridMaxExportRecords rows, converts enum values, and
		/// stores the plain DataTable back, which is the form the XSLT route reads. The
		/// configuration is then checked and the configured route used; any exception is shown in a
		/// message box.
		/// </summary>
		public Result OnPrintReport()
		{
            Result outcome = Result.Success;
            try
            {
                if (!string.IsNullOrEmpty(_sessionKey) && HttpContext.Current.Session[_sessionKey] != null)
                {
                    DataTablePager dt = HttpContext.Current.Session[_sessionKey] as DataTablePager;
                    if (dt != null)
                    {
                        dt.GetPage(1, ServerApplication.SysConfig.GridMaxExportRecords);
                        ConvertEnumColumn(dt);
                        HttpContext.Current.Session[_sessionKey] = dt.DataTable;
                    }

                    IAdhocReport report = (IAdhocReport)this.CompList.GetByID(_currentComp);

                    outcome = outcome + this.ValidatePrintConfigurationSettings();

                    if (outcome.IsSuccess)
                    {
                        if (ServerApplication.ReportsConfig.Config.AdHocReportsReportType == AdHocReportsReportTypes.CrystalReport)
                        {
                            //Uses BO Crystal Report with Session Data
                            string reportPath = this.PagePath + "/PrintReport.aspx?sessionKey=" + _sessionKey + "&sesRptDocKey=" + _sesRptDocKey;

                            outcome = this.Page.AddCommand(new CmdOpenModalWindow(reportPath,
                                                                                  VContext.Moniker.MonikerName,
                                                                                  VContext.InstanceId, 700, 636,
                                                                                  "Print Report"));
                        }
                        else if (ServerApplication.ReportsConfig.Config.AdHocReportsReportType == AdHocReportsReportTypes.XSLTView)
                        {
                            //Uses BO XML (XSLT) with Session Data Export (for current report data being viewed)
                            DataTable sessionAdhocDataTable = null;
                            String HTMLReportPath = "";
                            if (HttpContext.Current.Session[_sessionKey] != null)
                            {
                                sessionAdhocDataTable = HttpContext.Current.Session[_sessionKey] as DataTable;
                            }
                            // XSLT route: the HTML file is written on the server and its path,
                            // URL-encoded, is handed to PrintHTMLAdhocReport.aspx in an 800 by 600
                            // child browser. Nothing opens when the session holds no table.
                            if (sessionAdhocDataTable != null)
                            {
                                outcome = outcome +
                                          ExportDatasetForReportPrint(report, sessionAdhocDataTable,
                                                                      out HTMLReportPath);


                                if (outcome.IsSuccess && !HTMLReportPath.IsNullOrWhitespace())
                                {
                                    String AdhocReportPrintURLPath = this.PagePath +
                                                                     "/PrintHTMLAdhocReport.aspx?HTMLFilePath=" +
                                                                     HttpContext.Current.Server.UrlEncode(HTMLReportPath);

                                    outcome = outcome +
                                              this.Page.AddCommand(new CmdOpenChildBrowser(AdhocReportPrintURLPath, 800,
                                                                                           600, true));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                outcome = this.OpenMessageBox(ex.Message);
            }

            return outcome;
		}

        /// <summary>
        /// Shows the query text of the report node acted on. When that is the report already
        /// loaded, its query is used as is; otherwise the report is loaded by key into a separate
        /// component so the one being edited is left alone.
        /// </summary>
        public Result OnShowReportQuery()
        {
            Result outcome = Result.Success;
            TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
            if( ts == null )
            {
                return new Result( "Adhoc Reporting", -1, ResultSeverity.Error, "Could not get TreeSelectionState");
            }
            int nodeKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
            string query = "";
            // get the adhoc object and query for it
            if( ((IAdhocReport)CompList[_currentComp]).ReportKey == nodeKey )
            {
                query = ((IAdhocReport)CompList[_currentComp]).ReportQuery;
            }
            else
            {
                //so it doesn't have to load all properties
                IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
            	report.CollectionAutoPage = false;
            	report.CollectionMaxRecords = 0;
            	report.ReportKey = nodeKey;
                outcome = report.LoadByKey();
				DisablePaging(report);

                query = report.ReportQuery;
            }
            if(outcome.IsSuccess)
            {
                OpenMessageBox( query, CmdShowMessageBox.MessageBoxType.OK, 550, 500, true, "Report Query", "" );
            }
            return outcome;
        }

		/// <summary>
		/// Starts a new private report in the criteria pane, hides the category box that only
		/// public reports use, and selects the private root node.
		/// </summary>
		public Result OnCreatePrivateReport()
		{
			Result outcome = Result.Success;

			IAdhocReport report =(IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			
        	report.CollectionMaxRecords = 0;
        	report.CollectionAutoPage = false;
			report.ReportScope = ReportScope.Private;
			CompList[_currentComp] = report;

			outcome = outcome + LoadCriteriaPane();
			outcome = outcome + Page.AddCommand(new CmdSetControlAttribute(_ebCategoryClientId, "Visible", false));
			outcome = outcome + Page.AddCommand(new CmdTreeSelectNode(_rptTreeClientId, _privateRptNodeId));

			return outcome;
		}

		/// <summary>
		/// Starts a new public report. When invoked on a category node, the report takes that
		/// category and loads it; when the category key stays at 1, the top level, the public root
		/// node is selected instead.
		/// </summary>
		public Result OnCreatePublicReport()
		{
			Result outcome = Result.Success;

			IAdhocReport report =(IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			DisablePaging(report);
			
			TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);

			if( ts.ActionNodeId.StartsWith(_categoryNodeId) )
			{
				report.ReportCategory.ReportCategoryKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
				outcome = outcome + report.ReportCategory.LoadByKey();
			}
			
			if(outcome.IsSuccess)
			{
				report.ReportScope = ReportScope.Public;
				CompList[_currentComp] = report;

				outcome = outcome + LoadCriteriaPane();
				outcome = outcome + Page.AddCommand(new CmdSetControlAttribute(_ebCategoryClientId, "Visible", true));

				//check if top level category is selected, if so then select public report node
				if(report.ReportCategory.ReportCategoryKey == 1)
				{
					outcome = outcome + Page.AddCommand(new CmdTreeSelectNode(_rptTreeClientId, _publicRptNodeId));
				}
			}
			return outcome;
		}

		/// <summary>
		/// Copies the report acted on into a new private report: the loaded report is replaced by
		/// the node's report when the keys differ, cloned with its columns and filters, stripped of
		/// its category and shown for editing under a blank name.
		/// </summary>
		public Result OnCopyPrivateReport()
		{
			Result outcome = Result.Success;
			IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
			IComponent cloneNewComp = ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			cloneNewComp.CollectionAutoPage = false;
			cloneNewComp.CollectionMaxRecords = 0;
            if (report != null)
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				int nodeKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
				report.ReportColumns.AutoPage = false;
                report.ReportColumns.MaxRecords = 0;

				if(report.ReportKey != nodeKey)
				{
					report.ReportKey = nodeKey;
					outcome = report.LoadByKey();
					SetOrderByForCollection(report);
					this.DisablePaging(report);
				}

				//get clone of object
				outcome = outcome + GetClonedObject(report, out cloneNewComp);

				if(outcome.IsSuccess)
				{
					//clear category id
					((IAdhocReport)cloneNewComp).ReportCategory = null;
					((IAdhocReport)cloneNewComp).ReportScope = ReportScope.Private;
					DisablePaging((IAdhocReport)cloneNewComp);
                    CompList[_currentComp] = cloneNewComp;

					outcome = outcome + LoadCriteriaPane();
					Page.AddCommand(new CmdSetControlAttribute(_ebCategoryClientId, "Visible", false));
				}
			}
			return outcome;
		}
		
		/// <summary>
		/// Same as OnCopyPrivateReport but the copy is public and keeps the source report's
		/// category.
		/// </summary>
		public Result OnCopyPublicReport()
		{
			Result outcome = Result.Success;
			IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
			IComponent cloneNewComp = ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			cloneNewComp.CollectionMaxRecords = 0;
			cloneNewComp.CollectionAutoPage = false;

			if(report != null)
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				int nodeKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
				if(report.ReportKey != nodeKey)
				{
					report.ReportKey = nodeKey;
					outcome = report.LoadByKey();
					SetOrderByForCollection(report);
					this.DisablePaging(report);
				}

				//get clone of object
				outcome = outcome + GetClonedObject(report, out cloneNewComp);
				
				if(outcome.IsSuccess)
				{
					//set scope
					((IAdhocReport)cloneNewComp).ReportScope = ReportScope.Public;
					this.DisablePaging((IAdhocReport)cloneNewComp);
                    CompList[_currentComp] = cloneNewComp;

					outcome = outcome + LoadCriteriaPane();
					outcome = outcome + Page.AddCommand(new CmdSetControlAttribute(_ebCategoryClientId, "Visible", true));
				}
			}
			return outcome;
		}
	
        /// <summary>
        /// Opens the category picker from the criteria edit box; ChangeCategory will only set the
        /// key on the report in memory, saved with the rest of the report.
        /// </summary>
        public Result OnCategoryPopup()
        {
			_currentPage = "CategoryLookup.aspx";
			_categorytMode = AppPageMode.EbChange;
			//open page for tree pick
            return this.OpenModalWindow(this.PagePath + "/CategoryLookup.aspx", 350, 536, "Category Popup");
        }

		/// <summary>
		/// Opens the category picker from the tree menu; ChangeCategory will move the report and
		/// update it at once.
		/// </summary>
		public Result OnChangeCategory()
		{
			_currentPage = "CategoryLookup.aspx";
			_categorytMode = AppPageMode.MenuChange;
			//open page for tree pick
			return this.OpenModalWindow(this.PagePath + "/CategoryLookup.aspx", 350, 536, "Category Popup");
		}

		/// <summary>
		/// Closes the picker with "ChangeCategory" and the chosen key, using 1 when the root is
		/// chosen. An empty selection gives a warning and keeps the picker open; an unreadable tree
		/// state does nothing.
		/// </summary>
		public Result OnSelectCategory()
		{
			Result outcome = Result.Success;
			TreeSelectionState ts = (TreeSelectionState)GetControlValueContaining(_trRptCategoryId);
			if(ts != null)
			{
				if( !ts.ActionNodeId.Trim().Equals("") )
				{
					int key = 1;
					if(ts.ActionNodeId != _rootNodeId)
					{
						key = ExtractKey(ts.ActionNodeId, KeyType.Primary);
					}
					outcome = this.CloseModalView("ChangeCategory", key);
				}
				else
				{
					outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Warning, "Select a Category from the tree.");
				}
			}
			return outcome;
		}

		/// <summary>
		/// args[0] is the chosen category key. In menu mode the report acted on is loaded if
		/// needed, updated, and the pane blanked. Both old and new category nodes are refreshed
		/// when both are subcategories; if either is the top level (key 1) the public root node is
		/// refreshed instead, so a move from 4 to 7 refreshes Cat(4) and Cat(7) while a move from 1
		/// to 7 refreshes PublicRpt.
		/// </summary>
		public Result ChangeCategory(params object[] args)
		{
			Result outcome = Result.Success;
			IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
			if(args != null && args.Length > 0)
			{
				int catNode = Converter.CastToInt(args[0]);
				if(_categorytMode == AppPageMode.EbChange)
				{
					//change the text
					report.ReportCategory.ReportCategoryKey = catNode;
				}
				else if(_categorytMode == AppPageMode.MenuChange)
				{
					TreeSelectionState ts = (GetControlValueContaining(_rptTreeClientId) as TreeSelectionState);
					if( ts != null )
					{
						int reportKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
						if(report.ReportKey != reportKey)
						{
							report.ReportKey = reportKey;
							outcome = report.LoadByKey();
						}
						if(outcome.IsSuccess)
						{
							int oldCategory = report.ReportCategory.ReportCategoryKey;
							report.ReportCategory.ReportCategoryKey = catNode;
							outcome = outcome + report.Update();

							if(outcome.IsSuccess)
							{
								//refresh the criteria
								outcome = outcome + LoadBlankPane();
								if(oldCategory > 1 && catNode > 1)
								{
									//update both nodes

									outcome = outcome + RefreshTreeNode( null, oldCategory);
									outcome = outcome + RefreshTreeNode( null, catNode);
								}
								else
								{
									//report was moved in/out of public folder
									outcome = outcome + RefreshTreeNode( null, 1);
								}
							}
						}
					}
				}
			}
			return outcome;
		}

		/// <summary>
		/// Prepares an empty category component, creating and registering one if needed, and opens
		/// the category form in add mode.
		/// </summary>
		public Result OnAddCategory()
		{
			Result outcome = Result.Success;

			try
			{
				IAdhocReportCategory cat = (IAdhocReportCategory)CompList.GetByID(_categoryComp);
				if(cat != null)
				{
					cat.Clear();
				}
				else
				{
					cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, this.CurrentUser);
					if(cat != null)
					{
						cat.CollectionAutoPage = false;
						cat.CollectionMaxRecords = 0;
						CompList.Add(cat, _categoryComp);
					}
				}
				_currentPage = "ReportCategory.aspx";
				_categorytMode = AppPageMode.Add;
				outcome = this.OpenModalWindow(this.PagePath + "/ReportCategory.aspx", 400, 236, "Public Report Category" );
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		/// <summary>
		/// A separate category component looks up the entered name; finding one returns an "already
		/// exists" warning and keeps the form open. The check runs before the mode branch, so it
		/// also applies in update mode. Otherwise the form closes as "UpdateCategory" or
		/// "SaveCategory".
		/// </summary>
		public Result OnSaveCategory()
		{
			Result outcome = Result.Success;

			try
			{
                IAdhocReportCategory cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, this.CurrentUser);	
				string newText = (string)GetControlValue("ebCatName");
				if(cat != null)
				{
                	cat.CollectionMaxRecords = 0;
					cat.CollectionAutoPage = false;
					cat.CategoryName = newText.Trim();
                    outcome = cat.Load();

					if(outcome.IsSuccess && outcome != Result.NoDataFound)
					{
						return new Result( "Adhoc Reporting", -1, ResultSeverity.Warning, "Category " + newText + " already exists.");
					}
				}
					
				if(_categorytMode == AppPageMode.Update)
				{
					return this.CloseModalView("UpdateCategory");
				}
				
				outcome = outcome + this.CloseModalView("SaveCategory");
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		/// <summary>
		/// Adds the category from the form under the node acted on: key 1 when that node is the
		/// public root, otherwise the key in its id. The parent node is then refreshed so the new
		/// child appears.
		/// </summary>
		public Result SaveCategory()
		{
			Result outcome = Result.Success;
			try
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				if(ts != null)
				{
					int catKey = 1;

					string nodeId = ts.ActionNodeId;

					if(nodeId != _publicRptNodeId)
					{
						catKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
					}

					IAdhocReportCategory cat = (IAdhocReportCategory)CompList.GetByID(_categoryComp);
					//assign the parent id
					if(cat != null)
					{
						cat.Parent.ReportCategoryKey = catKey;
						outcome = cat.Add();

						if(outcome.IsSuccess)
						{
							outcome = this.RefreshTreeNode(null, catKey);
						}
					}

					_currentPage = "ReportCategory.aspx";
				}
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}
		
		//MethodName - OnUpdateCategory
        public Result OnUpdateCategory()
        {
            // Loads the category acted on into the shared category component and opens the form in
            // update mode; the form stays closed when the key is not found.
            Result outcome = Result.Success;
            try
            {
                TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
                if( ts == null )
                    return outcome;
                IAdhocReportCategory cat = (IAdhocReportCategory)CompList.GetByID(_categoryComp);
				if(cat != null)
				{
					outcome = cat.Clear();
				}
				else
				{
					cat = (IAdhocReportCategory)ServerApplication.NewComponent(_categoryCompMoniker, CurrentUser);
					cat.CollectionAutoPage = false;
					cat.CollectionMaxRecords = 0;
					CompList.Add(cat, _categoryComp);
				}

				int catKey = ExtractKey( ts.ActionNodeId, KeyType.Primary);
				//load cat
				if(cat != null)
				{
					cat.ReportCategoryKey  = catKey;
                    outcome = outcome + cat.LoadByKey();
                
					if(outcome.IsSuccess && outcome != Result.NoDataFound)
                    {
                    	_currentPage = "ReportCategory.aspx";
						_categorytMode = AppPageMode.Update;
                        outcome = this.OpenModalWindow(this.PagePath + "/ReportCategory.aspx", 400, 236, "Public Report Category");
                    }
				}
            }
            catch(Exception e)
            {
            	outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
            }
            return outcome;
        }

        
		public Result UpdateCategory()
		{
            // Saves the edited category and refreshes its parent node; an exception rolls back the
            // category's transaction.
            Result outcome = Result.Success;
            IAdhocReportCategory cat = (IAdhocReportCategory)CompList.GetByID(_categoryComp);
            if(cat != null)
            {
	            try
	            {
	                outcome = cat.Update();
	                if(outcome.IsSuccess)
					{
						outcome = this.RefreshTreeNode(null, cat.Parent.ReportCategoryKey);
					}
	            }
	            catch(Exception e)
	            {
	            	cat.RollBackTransaction();
	            	outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
	            }
            }
            _currentPage = "ReportCategory.aspx";
            return outcome;
		}

		/// <summary>
		/// The key of the node acted on is kept in state under "Key" because the confirmation
		/// answer arrives later in OnConfirmDeleteReport, and DeleteReport reads it from there.
		/// </summary>
		public Result OnDeleteReport()
		{
			Result outcome = Result.Success;
			
			try
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				if(ts == null)
				{
					return outcome;
				}
				int primaryKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
				SaveStateValue("Key", primaryKey);

				string errorMessage = "Are you sure you wish to delete the selected item?";

				outcome = OpenMessageBox( errorMessage, CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(OnConfirmDeleteReport), CmdShowMessageBox.MessageBoxButton.Yes );
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		public Result OnConfirmDeleteReport( params Object[] obj )
		{
			Result outcome = Result.Success;

			// Only an explicit "Yes" deletes; any other answer leaves the report.
			if(obj.Length > 0 && Converter.CastToString(obj[0]).Equals("Yes"))
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				if(ts == null )
				{
					return outcome;
				}

				outcome = DeleteReport();
			}
			return outcome;
		}
		

		/// <summary>
		/// Refuses to delete a category that still has subcategories or reports the user can view;
		/// otherwise keeps its key in state and asks for confirmation, handled by
		/// OnConfirmDeleteCategory.
		/// </summary>
		public Result OnDeleteCategory()
		{
			Result outcome = Result.Success;
			try
			{
				TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
				if(ts == null )
				{
					return outcome;
				}
				int primaryKey = ExtractKey(ts.ActionNodeId, KeyType.Primary);
				SaveStateValue("Key", primaryKey);			

				//if node has children
				if(CategoryHasChildNodes(primaryKey, true))
				{
					return new Result("Adhoc Reporting", -1, ResultSeverity.Warning, "Remove child nodes before deleting this category.");
				}
					
				string errorMessage = Business.NullDefault.StringDefault;

				errorMessage = "Are you sure you want to delete the selected item?";

				outcome = OpenMessageBox( errorMessage, CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(OnConfirmDeleteCategory), CmdShowMessageBox.MessageBoxButton.Yes );
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		public Result OnConfirmDeleteCategory( params Object[] obj )
		{
			Result outcome = Result.Success;
			
			if(obj.Length > 0 && Converter.CastToString(obj[0]).Equals("Yes"))
			{
				outcome = DeleteReportCategory();
			}
			return outcome;
		}
		#endregion
		#endregion

		#region Control methods

		/// <summary>
		/// Reloads a node's children. For "Root" it adds the private and public root nodes the user
		/// may see and marks them loaded. Any other id is handled only if it was recorded in
		/// LoadedCategories: the node is emptied in the browser and refilled with private reports
		/// of category 1, with top-level categories then reports of category 1, or with a
		/// category's subcategories then its reports. Category ids with key 1 or less are left
		/// empty.
		/// </summary>
		private Result ExpandOneNode(string nodeId)
		{
			Result outcome = Result.Success;
            if (nodeId != _rootNodeId)
            {
                if (LoadedCategories.Contains(nodeId))
                {
                    outcome = Page.AddCommand(new CmdResetNode(_rptTreeClientId, nodeId));

                    if (nodeId.StartsWith(_privateRptNodeId))
                    {
                        outcome = outcome + AddReportNode(1, nodeId);
                    }

                    if (nodeId.StartsWith(_publicRptNodeId))
                    {
                        outcome = outcome + AddReportCategoryNodes(1, nodeId, true, "");
                        if (outcome.IsSuccess)
                        {
                            outcome = outcome + AddReportNode(1, nodeId);
                        }
                    }

                    if (nodeId.StartsWith(_categoryNodeId))
                    {
                        int key = ExtractKey(nodeId, KeyType.Primary);

                        if (key > 1)
                        {
                            outcome = outcome + AddReportCategoryNodes(key, nodeId, true, "");
                            if (outcome.IsSuccess)
                            {	//add report node;
                                outcome = outcome + AddReportNode(key, nodeId);
                            }
                        }
                    }
                }
            }
            else
            {
                Tree tree = (Tree)this.FindControl(_rptTreeId);

                if(tree != null)
                { 
                    //if the user has the access right to view Report
                    if(this.CurrentUser.HasAccess(AI_PrivateReports))
                    {
                        AddLoadedCategory(_privateRptNodeId);
                        tree.RootNode.Children.Add(ConstructReportRootNode(_privateRptNodeId, _privateRptText));
                    }

                    //if the user has the access right to view Category
                    if(this.CurrentUser.HasAccess(AI_PublicReports))
                    {
                        AddLoadedCategory(_publicRptNodeId);
                        tree.RootNode.Children.Add(ConstructReportRootNode(_publicRptNodeId, _publicRptText));
                    }
                }

                tree.IsSorted = true;
            }
			return outcome;
		}

        /// <summary>
        /// Records a node id whose children may be reloaded later; the list is created on first use
        /// and ignores duplicates.
        /// </summary>
        private void AddLoadedCategory(string CategoryName)
        {
            if (LoadedCategories == null)
            {
                LoadedCategories = new List<string>();
            }
            if (!LoadedCategories.Contains(CategoryName))
            {
                LoadedCategories.Add(CategoryName);
            }
        }

        /// <summary>
        /// Populate tree with category children.
        /// </summary>
        /// <param name="nodeId">node id</param>
        private Result PopulateCategoryTree(string nodeId)
        {
            // Fills the category picker tree without context menus; the root maps to key 1, any
            // other node to the key in its id.
            Result outcome = Result.Success;

            int keyToCompare = 1;

            if (nodeId != _rootNodeId)
            {
                keyToCompare = ExtractKey(nodeId, KeyType.Primary);
            }

            outcome = AddReportCategoryNodes(keyToCompare, nodeId, false, _trRptCategoryId);

            return outcome;
        }
		
		//add child node for report; parameters are category and node id
		private Result AddReportNode(int categoryKey, string nodeID)
		{
			// Loads the reports of one scope and category and adds a tree node with a context menu
			// for each report the user may view. Scope is private only under a PrivateRpt node.
			// Node ids come from ConstructNodeId: report 12 under "Cat(7)" with category 7 becomes
			// "PublicRpt(12)_Cat(7)", report 5 under "PrivateRpt" becomes "PrivateRpt(5)".
			Result outcome = Result.Success;

			try
			{
				IAdhocReportCollection reportCollection = (IAdhocReportCollection)ServerApplication.NewComponent(_adhocRptCompCollMoniker, CurrentUser);
				if (reportCollection == null)
				{
					return new Result( "Adhoc Reporting", -1, ResultSeverity.Error, "Failed to create AdhocReportCollection component.");
				}
				reportCollection.CollectionAutoPage = false;
				reportCollection.CollectionMaxRecords = 0;

				ReportScope reportScope = ReportScope.Public;
				if (nodeID.StartsWith(_privateRptNodeId))
				{
					reportScope = ReportScope.Private;
				}
				
                outcome = reportCollection.LoadMyReports(reportScope, categoryKey);

                // check access before adding the comps
				if (outcome.IsSuccess && outcome != Result.NoDataFound)
				{
					foreach (IAdhocReport report in reportCollection)
					{
						//	  check access right
						if (outcome.IsSuccess && this.CurrentUser.HasAccess(GetAccessRight(report.ReportCategory, AN_ViewReport)))
						{
						
						  string reportNodeId = ConstructNodeId(nodeID, report.ReportKey, categoryKey);
						
						  //add context menu items for that node
						  MenuCommandCollection commands = new MenuCommandCollection();
						  // "Create a Private Copy" needs AI_PrivateReports on public reports and
						  // no particular right on private ones; the other entries take their
						  // access ids from the report's category.
						  int accessRight = report.ReportScope == ReportScope.Public ? AI_PrivateReports : Business.NullDefault.IntDefault;
						  AddPopupMenuCommand(commands, _copyPrivateRptText, "OnCopyPrivateReport", accessRight);
						  if(_hasCategoryAcc)
						  {
						  	AddPopupMenuCommand(commands, _copyPublicRptText, "OnCopyPublicReport", GetAccessRight(report.ReportCategory, AN_AddReport));
						  }
						  if(report.ReportScope == ReportScope.Public && _hasCategoryAcc)
						  {
						  	AddPopupMenuCommand(commands, _changeCategoryText, "OnChangeCategory", GetAccessRight(report.ReportCategory, AN_UpdateCateogory));
						  }
						  AddPopupMenuCommand(commands, AN_DeleteReport, "OnDeleteReport", GetAccessRight(report.ReportCategory, AN_DeleteReport));
						  AddPopupMenuCommand(commands, "Show Report Query", "OnShowReportQuery", Business.NullDefault.IntDefault );
						  //add command to add context menu
						  CmdAddTreeContextMenuCommands cmdAddContextMenuCommand = new CmdAddTreeContextMenuCommands(_rptTreeClientId, reportNodeId, true, commands);
						  
						  TreeNodeWeb node = new TreeNodeWeb(reportNodeId, report.ReportName);
						  // Reports are leaves: no expand marker and no icon.
						  node.MightHaveChildren = false;
						  node.IconUrl = "none";
						  Page.AddCommand(new CmdAddTreeNode(_rptTreeClientId, nodeID, node, true));
                          Page.AddCommand(cmdAddContextMenuCommand);
						  
						}
					}

				}
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		// add child categories for node
		private Result AddReportCategoryNodes(int key, string nodeID, bool addCommands, string treeClientId)
		{
			// Loads the categories whose parent is key and adds a node "Cat(n)" for each one the
			// user may view, marking it loaded so it can be expanded later. With addCommands the
			// node also gets its create, rename and delete menu. A node with no visible children
			// gets CmdNoMoreTreeNodes, and reports count as children only when addCommands is
			// true. An empty treeClientId means the main report tree.
			Result outcome = Result.Success;

			try
			{
				IAdhocReportCategoryCollection reportCategories = (IAdhocReportCategoryCollection)ServerApplication.NewComponent(_categoryCompCollMoniker, CurrentUser);
				if (reportCategories == null)
				{					
					outcome = this.OpenMessageBox( "Failed to create AdhocReportCategoryCollection component." );
					return outcome;
				}

                reportCategories.CollectionAutoPage = false;
                reportCategories.CollectionMaxRecords = 0;
				reportCategories.Parent = key;

				outcome = reportCategories.Load();
				if(string.IsNullOrEmpty(treeClientId))
				{
					treeClientId = _rptTreeClientId;
				}

				if(outcome.IsSuccess && outcome != Result.NoDataFound)
				{
					foreach (IAdhocReportCategory cat in reportCategories)
					{
					    if (outcome.IsSuccess)
					    {
						    //only add childe category if the user has the access right
						    if( this.CurrentUser.HasAccess(GetAccessRight(cat, AN_ViewCateogory)))
						    {
							    string childId = "";
							    childId = ConstructNodeId(_categoryNodeId, cat.ReportCategoryKey, 1);

							    TreeNodeWeb node = new TreeNodeWeb(childId, cat.CategoryName);
							    node.IsSortedByText = true;
							    node.IconUrl = "none";
								
							    Page.AddCommand( new CmdAddTreeNode(treeClientId, nodeID, node, true) );
						
							    AddLoadedCategory(childId);

							    if (addCommands)
							    {
								    //add context menu items
								    MenuCommandCollection commands = new MenuCommandCollection();
								    AddPopupMenuCommand(commands, _createPublicRptText, "OnCreatePublicReport", GetAccessRight(cat, AN_AddReport));
								    AddPopupMenuCommand(commands, _createCategoryText, "OnAddCategory", GetAccessRight(cat, AN_AddCateogory));
								    AddPopupMenuCommand(commands, "Rename Category", "OnUpdateCategory", GetAccessRight(cat, AN_UpdateCateogory));
								    AddPopupMenuCommand(commands, AN_DeleteCateogory, "OnDeleteCategory", GetAccessRight(cat, AN_DeleteCateogory));
  
								    CmdAddTreeContextMenuCommands command = new CmdAddTreeContextMenuCommands(treeClientId, childId, true, commands);

								    Page.AddCommand( command );
							    }
	
                                if( !CategoryHasChildNodes(cat.ReportCategoryKey, addCommands) )
                                {
                                	Page.AddCommand( new CmdNoMoreTreeNodes(treeClientId, childId ) );
                                }
						    }
					    }
					    else
					    {
						     return outcome;
					    }
					}
				}
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

        #endregion

        #region Business Logic methods

        /// <summary>
        /// True when the category has at least one subcategory, or with checkChildReports at least
        /// one report, that the user may view; items without the view right do not count. Throws
        /// when a collection cannot be created, and both callers run it inside a try block that
        /// turns that into a failed Result.
        /// </summary>
        private bool CategoryHasChildNodes(int nodeKey, bool checkChildReports)
        {
            // return whether it has child nodes 
            bool hasChildNodes = false;
            IAdhocReportCategoryCollection reportCategories = (IAdhocReportCategoryCollection)ServerApplication.NewComponent(_categoryCompCollMoniker, CurrentUser);
            if (reportCategories == null)
            {
                throw new Exception("Failed to create AdhocReportCategoryCollection component.");
            }
			reportCategories.CollectionMaxRecords = 0;
			reportCategories.CollectionAutoPage = false;
            reportCategories.Parent = nodeKey;

            Result outcome = reportCategories.Load();

            if (outcome.IsSuccess && outcome != Result.NoDataFound)
            {
                foreach (IAdhocReportCategory cat in reportCategories)
                {
                    //only add child category if the user has the access right
                    if (this.CurrentUser.HasAccess(GetAccessRight(cat, AN_ViewCateogory)))
                    {
                        hasChildNodes = true;
                        break;
                    }
                }
            }

            if(!hasChildNodes)
            {
            	if(checkChildReports)
            	{
                    IAdhocReportCollection reportTypes = (IAdhocReportCollection)ServerApplication.NewComponent(_adhocRptCompCollMoniker, CurrentUser);
                    if (reportTypes == null)
                    {
                        throw new Exception("Failed to create ReportTypeCollection component.");
                    }
					reportTypes.CollectionMaxRecords = 0;
					reportTypes.CollectionAutoPage = false;
                    reportTypes.ReportCategory = nodeKey;
	
					outcome = reportTypes.Load();
                    if (outcome.IsSuccess && outcome != Result.NoDataFound)
                    {
                        foreach (IAdhocReport report in reportTypes)
                        {
							if(this.CurrentUser.HasAccess(GetAccessRight(report.ReportCategory, AN_ViewReport)))
							{
								hasChildNodes = true;
								break;
							}
                        }
                    }
				}
            }
			
            return hasChildNodes;
        }
		
		/// <summary>
		/// True when the user has AI_PublicReports and the add-report right in at least one
		/// category; with no categories loaded the answer is false.
		/// </summary>
		private bool HasAddPublicReportAcc()
		{
			Result outcome = Result.Success;
			bool accessRight = false;
			IAdhocReportCategoryCollection catCol = (IAdhocReportCategoryCollection)ServerApplication.NewComponent(_categoryCompCollMoniker, this.CurrentUser);
			catCol.CollectionAutoPage = false;
            catCol.CollectionMaxRecords = 0;
            outcome = catCol.Load();
            if (outcome.IsSuccess && outcome != Result.NoDataFound)
            {
				foreach (IAdhocReportCategory cat in catCol)
				{
					if(outcome.IsSuccess)
					{
                        if (this.CurrentUser.HasAccess(AI_PublicReports) && this.CurrentUser.HasAccess(GetAccessRight(cat, AN_AddReport)))
						{
							accessRight = true;
							break;
						}
						
					}
				}
            }
			return accessRight;
		}

		/// <summary>
		/// Clones the report together with its ReportColumns and ReportFilters children into a new
		/// component, then sets each child key to its order plus one, the same rule used for newly
		/// added rows. The name is blanked so the copy must be named, and ValidateBeforeSave then
		/// checks uniqueness for unsaved reports.
		/// </summary>
		private Result GetClonedObject( IAdhocReport sourceComp, out IComponent copyComp  )
		{
			Result outcome = Result.Success;
			//first get clone of object
			copyComp = ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			copyComp.CollectionAutoPage = false;
			copyComp.CollectionMaxRecords = 0;
				
			//construct cloning rule to clone parent and its children
			CloningRule reportRules = new CloningRule(_currentComp);
			reportRules.AddChildCloningRule(new CloningRule("ReportColumns"));
			reportRules.AddChildCloningRule(new CloningRule("ReportFilters"));
			outcome = sourceComp.Clone(reportRules, ref copyComp, false);
				
			//need to reorder child columns collections and reset pk
			foreach( IAdhocOutputCol col in ((IAdhocReport)copyComp).ReportColumns )
			{
				col.ReportOutputColKey = col.DisplayOrder+1;
			}
			foreach( IAdhocReportFilter filter in ((IAdhocReport)copyComp).ReportFilters )
			{
				filter.ReportFilterKey = filter.FilterOrder+1;
			}
			
			if(outcome.IsSuccess)
			{
				((IAdhocReport)copyComp).ReportName = "";
			}
			return outcome;
		}
		
		//method given node create key to compare
		private string ConstructNodeId( string nodeId, int nodeKey, int catKey )
		{
			// Builds "<type>(<nodeKey>)" and appends "_Cat(<catKey>)" when catKey > 1. A "Cat"
			// node with catKey > 1 yields a PublicRpt report id, while a "Cat" node with catKey 1
			// yields a category id: ("Cat", 7, 1) gives "Cat(7)" and ("Cat(7)", 12, 7) gives
			// "PublicRpt(12)_Cat(7)". An id with none of the three prefixes yields "(key)" with no
			// type.
			System.Text.StringBuilder idBuilder = new System.Text.StringBuilder();
			string nodeType = "";
			if(nodeId.StartsWith(_privateRptNodeId))
			{
				nodeType = _privateRptNodeId;
			}
			else if( nodeId.StartsWith(_publicRptNodeId) || (nodeId.StartsWith(_categoryNodeId) && catKey > 1) )
			{
				nodeType = _publicRptNodeId;
			}
			else if( nodeId.StartsWith(_categoryNodeId) )
			{
				nodeType = _categoryNodeId;
			}
			idBuilder.Append(nodeType);
			idBuilder.Append("(");
			idBuilder.Append(nodeKey);
			idBuilder.Append(")");
			if(catKey > 1)
			{
				idBuilder.Append("_");
				idBuilder.Append(_categoryNodeId);
				idBuilder.Append("(");
				idBuilder.Append(catKey);
				idBuilder.Append(")");
			}

			return idBuilder.ToString();
		}

		private TreeNodeWeb ConstructReportRootNode(string sRootNodeID, string sRootNodeText)
		{
			// Root nodes carry their creation menu: the private root offers a new private report
			// with no access requirement, the public root offers a new category behind
			// AI_AddCategories.
			TreeNodeWeb node = new TreeNodeWeb(sRootNodeID, sRootNodeText);
			node.IconUrl = "none";
			//add context menu items for that node
			if( sRootNodeID.CompareTo(_privateRptNodeId) == 0 )
			{
				AddPopupMenuCommand(node.ContextMenu, _createPrivateRptText, "OnCreatePrivateReport", Business.NullDefault.IntDefault );
			}

			if( sRootNodeID.CompareTo(_publicRptNodeId) == 0 )
			{
                AddPopupMenuCommand(node.ContextMenu, _createCategoryText, "OnAddCategory", AI_AddCategories);
			}
			
			node.IsSortedByText = true;
			return node;
		}
		
		//method to delete the report
		private Result DeleteReport()
		{
			// Deletes the report whose key OnDeleteReport kept in state: loads it into the current
			// report component, deletes it, refreshes the node for its scope or category, blanks
			// the pane and clears the component.
			Result outcome = Result.Success;
			try
			{
				IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
				if( report != null && !GetStateValue("Key").Equals(null) )
				{
					report.ReportKey = Converter.CastToInt(GetStateValue("Key"));
					outcome = report.LoadByKey();

					if(outcome.IsSuccess)
					{
						outcome = outcome + report.Delete();
					}

					if(outcome.IsSuccess)
					{
						outcome = outcome + RefreshTreeNode( report.ReportScope, report.ReportCategory.ReportCategoryKey );
						outcome = outcome + LoadBlankPane();
						report.Clear();
					}
				}
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		//method to delete category
		private Result DeleteReportCategory()
		{
			// The parent key is read before Delete and Clear empty the component, so the parent
			// node can be refreshed afterwards. A key that no longer loads gives an error.
			Result outcome = Result.Success;
			try
			{
				IAdhocReportCategory cat = (IAdhocReportCategory)CompList.GetByID(_categoryComp);
				if(cat != null && !GetStateValue("Key").Equals(null) )
				{
					cat.ReportCategoryKey = Converter.CastToInt(GetStateValue("Key"));
					outcome = cat.LoadByKey();
					if( outcome.IsSuccess && outcome != Result.NoDataFound )
					{
						int parent = cat.Parent.ReportCategoryKey;
						outcome = cat.Delete();
						if(outcome.IsSuccess)
						{
							//refresh parent node
							outcome = RefreshTreeNode(null, parent);
							cat.Clear();
						}
					}
					else
					{
						outcome = outcome + new Result("Adhoc Reporting", -1, ResultSeverity.Error, "Couldn't find the selected report category in the system.");
					}
				}
			}
			catch(Exception e)
			{
				outcome = new Result("Adhoc Reporting", -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		//method to refresh tree node, passing scope or category
		private Result RefreshTreeNode( ReportScope? rptScope, int? catKey )
		{
			// Picks the node to refresh, first match wins: catKey > 1 gives "Cat(catKey)", then a
			// private scope gives PrivateRpt, a public scope PublicRpt, no scope with catKey 1
			// PublicRpt, and neither value Root. Any other mix leaves an empty id, which
			// ExpandOneNode acts on only if that id was recorded as loaded.
			string nodeId = "";
			if(catKey.HasValue && catKey.Value > 1)
			{
				nodeId = ConstructNodeId(_categoryNodeId, catKey.Value, 1);
			}
			else if(rptScope.HasValue && rptScope.Value == ReportScope.Private )
			{
				nodeId = _privateRptNodeId;
			}
			else if(rptScope.HasValue && rptScope.Value == ReportScope.Public )
			{
				nodeId = _publicRptNodeId;
			}
			else if(!rptScope.HasValue && catKey.HasValue && catKey.Value == 1)
			{
				// top level category, refresh the public reports node
				nodeId = _publicRptNodeId;
			}
			else if(!rptScope.HasValue && !catKey.HasValue)
			{
				// nothing given, refresh the root node
				nodeId = _rootNodeId;
			}

			return ExpandOneNode(nodeId);
		}
		#endregion

		#region Context menu methods

		private void AddPopupMenuCommand(MenuCommandCollection commands, String sDisplayText, String sRule, int nViewAccessId)
		{
			// ViewAccessId on the command is the access id the menu entry needs; GetAccessRight
			// supplies it per category.
			MenuCommand cmd = new MenuCommand(sDisplayText, sRule);
			cmd.ViewAccessId = nViewAccessId;
			commands.Add(cmd);
		}
		#endregion
		
		/// <summary>
		/// Collects output columns not yet loaded from storage; RestoreUnsavedColumns adds such a
		/// list back to a collection.
		/// </summary>
		private IList<IAdhocOutputCol> ExtractUnsavedColumns( IAdhocOutputColCollection collection )
		{
			List<IAdhocOutputCol> unsaved = new List<IAdhocOutputCol>();
			foreach( IAdhocOutputCol col in collection )
			{
				if( !col.IsLoaded )
				{
					unsaved.Add(col);
				}
			}
			return unsaved;
		}
		
		private void RestoreUnsavedColumns( IList<IAdhocOutputCol> list, IAdhocOutputColCollection collection )
		{
			foreach( IAdhocOutputCol col in list )
			{
				collection.Add(col);
			}
		}
		
		private Result SetZoomColDataType( ref GridColumn col )
		{
			// Takes the property name after the first dot of the bind, "Person.PersonKey" giving
			// "PersonKey", reads it from a new business component and makes the grid column
			// numeric when the value is an int. A bind without a dot, or starting with one, is
			// left as it is; errors become a failed Result with the message.
			Result outcome = Result.Success;
			try
			{
				IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
				if(report != null && report.TableMoniker.Length > 0)
				{
					object newComp = NewComponent(report.TableMoniker);
					if(newComp != null)
					{
						//get property
						int index = col.Bind.IndexOf(".");
						if(index > 0)
						{
							string colName = col.Bind.Substring(index+1);
							object newCompProperty = ((IComponent)newComp).GetProperty(colName);
							if(newCompProperty is int)
							{
								col.DataType = DataType.Number;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				outcome = new Result(-1, e.Message);
			}
			return outcome;
		}
		
		private Result ConstructResultPane( DataSetPager dsResult, bool isKeyColumnAdded, Object assoc)
		{
			Result outcome = Result.Success;
			//go automatically to result tab
			outcome = this.Rule_TabSwapResult(_resultTabId, _tabPaneId);
			
			IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
			EditBox eb = (EditBox)this.FindControl(_ebReportDate);
			if(eb != null)
			{
				eb.Text = DateTime.Now.ToShortDateString();
			}
			eb = (EditBox)this.FindControl(_ebReportBy);
			if(eb != null)
			{
				eb.Text = CurrentUser.UserName;
			}
			eb = (EditBox)this.FindControl(_ebReportName);
			if(eb != null)
			{
				eb.Text = !string.IsNullOrWhiteSpace(report.ReportName) ? report.ReportName : "";
			}

            if (outcome.IsSuccess)
			{
			    Grid grid = (Grid)this.FindControl(_gResultId);
			    GridState state = grid.State;
				
			    string idProperty = "";
                IComponent idObj =  ServerApplication.NewComponent(report.TableMoniker, this.CurrentUser);
                
                idObj.CollectionMaxRecords = 0;
                idObj.CollectionAutoPage = false;
			    if(assoc != null)
			    {
					
                    if (idObj.KeyColumns.Count > 0 || idObj.IDColumns.Count > 0)
                    {
					    idProperty = idObj.IDColumns.Count >0 ? idObj.IDColumns[0].Column : idObj.KeyColumns[0].Column;
					}
				}
				Dictionary<string, Type> objectMap = new Dictionary<string, Type>();
				
			    // Name and author ride on the table's extended properties. Columns are built with
			    // the same index shift, width, zoom, hidden key and "Comments" rules as
			    // OnMyWelririxRunReport, but added to the grid state. Enum values are converted
			    // before the data is attached.
			    if (dsResult != null && state != null)
			    {
			    	dsResult.Tables[0].ExtendedProperties.Add("ReportName", report.ReportName);
				    dsResult.Tables[0].ExtendedProperties.Add("ReportBy", CurrentUser.UserName);
			      	if (outcome.IsSuccess)
				    {
						//loop through enumeration of columns and build list of columns
						int outputColCount = report.ReportColumns.Count;

						int j = 0;
						for( int i = 0; i < dsResult.Tables[0].Columns.Count; i++)
						{
                            DataColumn resultCol = dsResult.Tables[0].Columns[i];
                            GridColumn gridCol = new GridColumn();
							j = isKeyColumnAdded ? (i > 0 ? i-1 : i ) : i; 
							gridCol.DisplayName = report.ReportColumns[j].DisplayName;
							resultCol.ExtendedProperties.Add("DisplayName", gridCol.DisplayName);
							gridCol.ID = resultCol.ColumnName;
							gridCol.Bind = resultCol.Caption;
							
							//decide widths so that columns use whole grid
							double ctrlWidth = (grid.Width.Value / report.ReportColumns.Count);
							gridCol.Width = new Unit(( ctrlWidth > 125 ) ? ctrlWidth : 125);
							
							// get the assoc and set zoom column properly
							if( !string.IsNullOrEmpty(idProperty) && resultCol.ColumnName.Equals(idProperty) && assoc != null)
							{
								gridCol.ZoomColumn = idObj.KeyColumns[0].Column;
								gridCol.Zoom = assoc.ToString();
							    outcome = outcome + SetZoomColDataType(ref gridCol);
							}
							
							//To prevent PK's (according to def. of KeyColumns) of business objects from displaying in the report
							if( isKeyColumnAdded && resultCol.ColumnName.Equals(idObj.KeyColumns[0].Column) )
							{
								gridCol.HideAlways = true;
								gridCol.Width = 0;
							    resultCol.ExtendedProperties.Add("Visible", false);
							}
							if( String.Compare(gridCol.DisplayName, "Comments", true) == 0 )
							{
								gridCol.UseHTMLEditor = true;
							}
							//Added the following for HTML Editor Comments
							if(grid.Columns.Count == 0 && String.Compare(gridCol.DisplayName, "Comments", true) == 0)
							{
                                gridCol.Width = 1100;
							}
							state.Columns.Add(gridCol);
						}

				    }

					ConvertEnumColumn(dsResult.Tables[0]);
				    outcome = outcome + state.AddData( dsResult.Tables[0], false, false);
			    }
			}
			return outcome;
		}

		/// <summary>
		/// Replaces raw enum values with their display text. Each column caption is read as a
		/// property bind on a new component of the report's business item, and columns whose
		/// property value is an enum are collected; captions that are not properties are skipped by
		/// the empty catch. A non-string enum column gets a string twin named with an "_EC" suffix
		/// that takes over its caption and display name.
		/// </summary>
		private void ConvertEnumColumn( DataTablePager dataTable )
		{
			//check for enum properties
			IAdhocReport report = this.CompList[_currentComp] as IAdhocReport;
			IComponent temp = ServerApplication.NewComponent(report.TableMoniker, CurrentUser);
			temp.CollectionAutoPage = false;
			temp.CollectionMaxRecords = 0;
			Dictionary<string, Type> objectMap = new Dictionary<string, Type>();
			int columns = dataTable.Columns.Count;

			try
			{			
		    	for( int i = 0; i < columns; i++ )
		    	{
		    		DataColumn col =  dataTable.Columns[i];
		    		Type objectType = null;
		    		try
		    		{
						string bindName = col.Caption;
						//parse address caption
						if( temp is Welririx.Property.IAddress &&  bindName.ToLower().StartsWith("address"))
						{
							string tableName = temp.GetType().Name;
							bindName = tableName + bindName.Substring(7);
						}
		    			objectType = temp.GetProperty(bindName).GetType();
		    		}
		    		catch
		    		{
		    		}
		    		if( objectType != null && objectType.IsEnum )
		    		{
		    			objectMap.Add(col.ColumnName, objectType);
						if(!col.DataType.Equals(typeof(string)))
						{
                            //get a new string column for display
                            DataColumn temp_col = dataTable.Columns.Add(col.ColumnName + "_EC", typeof(string));
                            temp_col.Caption = col.Caption;
                            temp_col.ExtendedProperties.Add("DisplayName", col.ExtendedProperties["DisplayName"]);
                            col.Caption = "";
                            col.ExtendedProperties.Clear();
                        }
					}
				}

				if(objectMap.Count > 0)
				{
					object objColumnValue = null;
					string tempCol = "";
					//goto datatable
					foreach(DataRow row in dataTable.DataTable.Rows)
					{
						//loop through enums
						foreach(string name in objectMap.Keys)
						{
						    tempCol = "";
							objColumnValue = row[name];

							// Three value forms: a column already flagged IsIntConverted holds an
							// int-convertible value and is written back in place; a string uses
							// the character code of its first character, so "A" gives 65, also in
							// place; Int32, Decimal and Int16 values go to the "_EC" twin. The
							// display text is written only when an EnumerationUtil exists and the
							// target column is present.
							if(objColumnValue != null && objColumnValue != System.DBNull.Value)
							{
								int val = 0;
								if (dataTable.DataTable.Columns[name].ExtendedProperties.Contains("IsIntConverted"))
								{
									val = ServerApplication.GetInt(objColumnValue);
									tempCol = name;
                                }
								else if (objColumnValue.GetType().FullName.Equals("System.String"))
								{
								    val = Convert.ToInt32(objColumnValue.ToString()[0]);
									tempCol = name;
								}
								else if (objColumnValue.GetType().FullName.Equals("System.Int32") ||  objColumnValue.GetType().FullName.Equals("System.Decimal") ||  objColumnValue.GetType().FullName.Equals("System.Int16"))
								{
									val = ServerApplication.GetInt(objColumnValue);
									tempCol = name + "_EC"; 
								}
								EnumerationUtil enumeration = ServerApplication.EnumerationsConfig.GetEnumerationUtil(objectMap[name]);
								if(enumeration != null && dataTable.Columns.Contains(tempCol))
								{
									row[tempCol] = enumeration.GetDisplayText((Enum)Enum.Parse(objectMap[name], Enum.GetName(objectMap[name],val)));
								}
							}
						}
					}
				}

			    // reorder
			    foreach ( string name in objectMap.Keys )
			    {
			        if (dataTable.Columns.Contains(name + "_EC"))
			        {
                        //Store the column order of the oldcolumn 
                        int colOrder = dataTable.Columns[name].Ordinal;
                        //Remove the old old column
                        dataTable.Columns.Remove(name);
                        //Rename the string column to the old column
                        dataTable.Columns[name + "_EC"].ColumnName = name;
                        //Set the string column to the order of the old column
                        dataTable.Columns[name].SetOrdinal(colOrder);

                        dataTable.Columns[name].ExtendedProperties.Add("IsIntConverted", true);

                    }
				}

                // The pager is marked clean after the rewrites.
                dataTable.SetClean();
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Reads the numbers inside parentheses in a node id: Primary takes the first group and
		/// FkCategory the second, so "PublicRpt(12)_Cat(7)" gives 12 and 7. Text that does not
		/// parse gives 0 and a missing second group leaves FkCategory at 1; Primary needs at least
		/// one parenthesised group in the id.
		/// </summary>
		private int ExtractKey( string nodeId, KeyType nodeType )
		{
			int key = 1;
			string pattern = @"\(\s*(?<val>[^\)]+)\s*\)";
			//	See if this leaf is right
			MatchCollection mc = Regex.Matches(nodeId, pattern);
			switch(nodeType)
			{
				case KeyType.Primary:
				    Int32.TryParse(mc[0].Groups["val"].Value, out key);
				    break;
				case KeyType.FkCategory:
					if( mc.Count > 1 )
					{
						Int32.TryParse(mc[1].Groups["val"].Value, out key);
					}
				    break;
			}
			return key;
		}
	
		/// <summary>
		/// With the blank pane shown nothing is checked. Otherwise every failing rule adds its own
		/// result: page control validation, the report's run validation, a name, a business item, a
		/// category for public reports, and a unique name for reports not yet saved (key 1 or
		/// less).
		/// </summary>
		private Result ValidateBeforeSave()
		{
			bool result = false;
			Result outcome = Result.Success;

			if(_currentPage != "BlankInfo.ascx")
			{
                result = this.ValidatePageControls();
                if (!result)
                {
                    outcome = outcome + new Result(-1, ResultSeverity.Error, "Failed Validating Page Control");
                }
                // get report
				IAdhocReport report = (IAdhocReport)CompList.GetByID(_currentComp);
				
				outcome = outcome + report.ValidateReportRun();
				
				if(string.IsNullOrWhiteSpace(report.ReportName))
				{
                    outcome = outcome + new Result(-1, ResultSeverity.Warning,"Report Name is required");
					
				}
				
				if(string.IsNullOrWhiteSpace(report.TableMoniker))
				{
                    outcome = outcome + new Result(-1, ResultSeverity.Warning, "Report Based On is required");
				}
				
				if(report.ReportScope == ReportScope.Public && string.IsNullOrWhiteSpace( report.ReportCategory.CategoryName) )
				{
                    outcome = outcome + new Result(-1, ResultSeverity.Warning, "Category is required");
				}
				
				// if report key is 1 then check unique name
				if(report.ReportKey <= 1)
				{
					outcome = outcome + this.CheckUniqueReportName(report.ReportName, report.ReportCategory.ReportCategoryKey);
				}
			}
			

			return outcome;
		}

		/// <summary>
		/// Looks up a report with the same trimmed name in the same category; a hit returns an
		/// "already exists" warning, otherwise the lookup's own outcome is returned.
		/// </summary>
		private Result CheckUniqueReportName( string reportName, int catKey )
		{
       		Result outcome = Result.Success;
			
			IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
			if( report != null )
			{
				report.CollectionMaxRecords = 0;
				report.CollectionAutoPage = false;
		   		report.ReportName = reportName.Trim();
		   		report.ReportCategory.ReportCategoryKey = catKey;
		   		outcome = report.Load();
		            
		        if(outcome.IsSuccess && outcome != Result.NoDataFound)
		        {
                    return new Result(-1, ResultSeverity.Warning, "Report " + reportName + " already exists.");
		        }
			}
			return outcome;
		}
		
		#region Item Selection Methods

		private string GetPartOfID(string id, int index)
		{
			// Splits the id on the separator and returns the part at index; a null or empty id
			// gives an empty string.
			string result = string.Empty;
			if(id != null && id.Length > 0)
			{
				string[] decoratorAr = {_typeDecorator};
				string[] parts = id.Split(decoratorAr, StringSplitOptions.None);
				result = parts[index];
			}
			return result;
		}

		private string GetNodeBind( string bind )
		{
			// Keeps the text after the last separator and drops ".SearchItem", so
			// "a-_-b-_-Person.Name.SearchItem" gives "Person.Name"; an id without the separator is
			// returned unchanged.
			if(!string.IsNullOrEmpty(bind))
			{
				int index = bind.LastIndexOf(_typeDecorator);
				if(index > -1)
				{
					bind = bind.Substring(index+_typeDecorator.Length);
                    bind = bind.Replace(".SearchItem", ""); // ensure the values entered in the free text work correctly
					
				}
			}
			return bind;
		}
		#endregion
		

	
		private bool CheckUnsavedData()
		{
			// True when the report under _currentComp reports unsaved changes; false when there is
			// none.
			bool isDirty = false;
			if( this.CompList[_currentComp] != null)
				isDirty = ((IStateManager)CompList[_currentComp]).IsDirty();
			return isDirty;
		}

		// Access Id
		private int GetAccessRight( IAdhocReportCategory cat, string accessName )
		{
  			// Returns the access id for accessName on the category's access path. A category whose
  			// name and parent name are both blank belongs to the root and returns the default id,
  			// which the comment below treats as no check.
  			Result result = Result.Success;
     		// if the node is root node (the category in the report object is empty), do not check access
   			// root node always has empty category linked to the report
			if(string.IsNullOrWhiteSpace(cat.Parent.CategoryName) && string.IsNullOrWhiteSpace(cat.CategoryName))
			{
				return Business.NullDefault.IntDefault;
			}
			string path = cat.GetAccessPath(accessName);
			return this.CurrentUser.GetAccessId(path, ref result);
		}

		private void FilterConditionType(string columnType, string controlId, AdhocCondition? defautVal)
		{
			// Refills the condition dropdown of a filter row for its column type: text types get
			// the conditions AdhocTypes allows with true, numeric and timestamp types those it
			// allows with false. The type is compared trimmed and upper-cased. Other types leave
			// the list as it is, and the given condition is then selected in every case; a null
			// condition selects "".
			CmdAddDropDownSelection cmdDDS = null;
			if(string.IsNullOrEmpty(controlId) || string.IsNullOrEmpty(columnType))
			{
				return; 
			}
			CmdClearDropDownBox cmdClearDDB = new CmdClearDropDownBox(controlId);
			EnumerationUtil enumUtil = ServerApplication.EnumerationsConfig.GetEnumerationUtil(typeof(AdhocCondition));
			
			string ct = columnType.Trim().ToUpper();
			switch(ct)
			{
				case ("VARCHAR"):
				case ("LONGVARCHAR"):
				case ("LONGVARCHARSRCH"):
					//strings
					//clear current dropdown
					Page.AddCommand(cmdClearDDB);
					foreach(AdhocCondition cond in enumUtil)
					{
						if( AdhocTypes.Allows(true, cond) )
						{
							cmdDDS = new CmdAddDropDownSelection(controlId, enumUtil.GetDisplayText(cond), cond.ToString());
							Page.AddCommand(cmdDDS);
						}
					}
					break;
				case ("SHORT"):
				case ("CURRENCY"):
				case ("DECIMAL"):
				case ("FLOAT8"):
				case ("INTEGER"):
				case ("TIMESTAMP"):
					//clear current dropdown
					Page.AddCommand(cmdClearDDB);
					foreach(AdhocCondition cond in enumUtil)
					{
						if( AdhocTypes.Allows(false, cond) )
						{
							cmdDDS = new CmdAddDropDownSelection(controlId, enumUtil.GetDisplayText(cond), cond.ToString());
							Page.AddCommand(cmdDDS);
						}
					}	
					break;
			}
			Page.AddCommand(new CmdSetDropDownBoxSelectedValue(controlId, defautVal.ToString()));
		}

		private Result LoadBlankPane()
		{
			// Shows the placeholder pane and disables save and run; while it is shown
			// ValidateBeforeSave checks nothing.
			_currentPage = "BlankInfo.ascx";
			Page.AddCommand( new CmdSetInternalButtonDisabled( _btnSaveID, true ));
			Page.AddCommand( new CmdSetInternalButtonDisabled( _btnRunReportID, true ));
			return SwapView(_rptContainerClientId, PagePath + "/BlankInfo.ascx");
		}

		private Result LoadCriteriaPane()
		{
			// Shows the criteria pane and, only if that succeeds, applies access rights and button
			// states for the current report.
			Result outcome = Result.Success;
			_currentPage = "ReportCriteria.ascx";
			outcome = SwapView(_rptContainerClientId, PagePath + "/ReportCriteria.ascx");
			if(outcome.IsSuccess)
			{
				SetPageViewForEdit();
			}
			return outcome;
		}

		private Result LoadSelectedNode()
		{
			// Loads whatever the selected tree node stands for. Category nodes and ids without
			// parentheses, such as the two root nodes, show the blank pane; report nodes load the
			// report by key with its columns and filters ordered, reset the property-type map and
			// deleted list, and show the category box only for public reports. The result pane is
			// cleared in every case.
			Result outcome = Result.Success;
			
			// open up a screen
			TreeSelectionState ts = (GetControlValue(_rptTreeClientId) as TreeSelectionState);
			string nodeId = ts.ActionNodeId;
			//remove root and category definition
			_curSelTreeNode = ts.ActionNodeId;
			if( nodeId.StartsWith(_categoryNodeId) || nodeId.IndexOf("(") == -1)
			{
				outcome = LoadBlankPane();
			}
			else
			{
				//load report object from tree key
				IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, CurrentUser);
				report.CollectionAutoPage = false;
				report.CollectionMaxRecords = 0;
				report.ReportKey = ExtractKey(nodeId, KeyType.Primary);
				outcome = outcome + report.LoadByKey();
				SetOrderByForCollection(report);
				this.DisablePaging(report);
                
				_propType =  new Dictionary<string, string>();
				_listDeletedComp = new List<IComponent>();
                
				if(outcome.IsSuccess)
				{
					CompList[_currentComp] = report;
                            
					outcome = outcome + LoadCriteriaPane();
					//show move report link if report is public
					outcome = outcome + Page.AddCommand( new CmdSetControlAttribute(_ebCategoryClientId, "Visible", (report.ReportScope == ReportScope.Public ? true : false) ));
				}
			}
			ClearData();
			return outcome;
		}
		
		private void SetPageViewForEdit()
		{
			//model state variables
			IAdhocReport currentCompObj = this.CompList[_currentComp] as IAdhocReport;
			// Sets up the criteria pane for the current report and captures the filter grid client
			// id used by FilterRowChanging.
			int updateAccess = 0;
			
			
			//set access on grids
			Grid filterGrid = (Grid)this.FindControl(_gRptFilterId);
			if (filterGrid != null)
			{
				this._gFilterClientId = filterGrid.ClientID;
			}
			
			// Only saved reports (key above 1) whose category yields an update access id above 1
			// are restricted: both grids require that id, and without it the grids lose their
			// reorder column, the name box is disabled, the picker buttons and multi-select label
			// are hidden and save is disabled. New reports and unrestricted ones keep save
			// enabled.
			if (currentCompObj.ReportKey > 1)
			{
				if((updateAccess = GetAccessRight(currentCompObj.ReportCategory, AN_UpdateReport)) > 1)
				{
					bool hasAccessRight = this.CurrentUser.HasAccess(updateAccess);
					//if no access hide order controls
					if(filterGrid != null)
					{
						filterGrid.EditAccessID = updateAccess;
						filterGrid.AddAccessID = updateAccess;
						filterGrid.DeleteAccessID = updateAccess;
						if(!hasAccessRight)
						{
						    filterGrid.OrderIndexColumn = "";
						}
					}
			
					Grid opGrid = (Grid)this.FindControl(_gOutputColId);
					if (opGrid != null)
					{
						opGrid.EditAccessID = updateAccess;
						opGrid.AddAccessID = updateAccess;
						opGrid.DeleteAccessID = updateAccess;
						if(!hasAccessRight)
						{
						    opGrid.OrderIndexColumn = "";
						}
					}
					EditBox eb = (EditBox)this.FindControl(_ebRptNameID);
					if(eb != null)
					{
						eb.Enabled = hasAccessRight;
					}
					
					eb = (EditBox)this.FindControl(_ebTableNameID);
					if(eb != null)
					{
						eb.EditAccessId  = updateAccess;
						eb.HasPopupButton = hasAccessRight;
					}
					
					eb = (EditBox)this.FindControl(_ebCategoryId);
					if(eb != null)
					{
						eb.EditAccessId  = updateAccess;
						eb.HasPopupButton = hasAccessRight;
					}
					
					Welririx.UI.Web.Controls.Label lb = (Welririx.UI.Web.Controls.Label)this.FindControl(_lblMultiSelectID);
					if(lb != null)
					{
						lb.Visible  = hasAccessRight;
					}

					Page.AddCommand(new CmdSetInternalButtonDisabled(_btnSaveID, !hasAccessRight));
				}
				else
				{
					Page.AddCommand(new CmdSetInternalButtonDisabled(_btnSaveID, false ));
				}
			}
			else
			{
				Page.AddCommand(new CmdSetInternalButtonDisabled(_btnSaveID, false ));
			}

			// Print stays off until the report is run again; run is always enabled here.
			Page.AddCommand(new CmdSetInternalButtonDisabled(_btnPrintID, true));
			Page.AddCommand(new CmdSetInternalButtonDisabled(_btnRunReportID, false ));
		}

		private void SaveClientIds()
		{
			// Records the container and tree client ids; LoadBlankPane, LoadCriteriaPane and all
			// tree commands depend on them in later requests.
			UserControlContainer rptContainer = (UserControlContainer)this.FindControl(_rptContainerId);
			if(rptContainer != null)
			{
				_rptContainerClientId = rptContainer.ClientID;
			}
			
			Tree _reportTree = (Tree)this.FindControl(_rptTreeId);
			if(_reportTree != null)
			{
				_rptTreeClientId = _reportTree.ClientID;
			}
			
		}

		//set control value using context	
		private Result UpdateBind( string ctrlId, string bind )
		{
			// Sets the value of a control addressed by id through the base class.
			return this.SetControlValue(ctrlId, bind);
		}

		private void SetOrderByForCollection(IAdhocReport objReport)
        {
            // Both result builders take display names by position, and ExportDatasetForReportPrint
            // matches titles by DisplayOrder, so collections are loaded in DisplayOrder and
            // FilterOrder ascending to keep those positions lined up.
            objReport.ReportColumns.SetOrderBy("DisplayOrder", OrderByDirection.Ascending);
            objReport.ReportFilters.SetOrderBy("FilterOrder", OrderByDirection.Ascending);           
        }
        #region Critera functions

		private Result UpdateOrderIndexColumnForDelete( GridState gs, bool justBindGrid )
		{
			// Removes the first deleted grid row from the filter or output-column collection in
			// memory and closes the gap in the order column. The last remaining row cannot be
			// removed. When justBindGrid is false the row is also deleted from storage and the
			// collection updated; every caller here passes true, so removal in storage is left to
			// the save through _listDeletedComp.
			Result outcome = Result.Success;
			int prevOrder = 0;
			string colName = "";
			if( gs.ID.IndexOf(_gRptFilterId) > -1 )
			{
				colName = "FilterOrder";
			}
			else if( gs.ID.IndexOf(_gOutputColId) > -1 )
			{
				colName = "DisplayOrder";
			}

			IComponentCollection collection = (IComponentCollection)(gs.DataSource);
			IComponent component;
			outcome = gs.FindSelectedComponent(gs.DeletedKeys[0], collection, out component);
			prevOrder = Converter.CastToInt(component.GetProperty(colName));
			
			if(!outcome.IsNoDataFound)
			{
				if(collection.Count == 1)
				{
				   	return new Result( "Adhoc Reporting", -1, ResultSeverity.Warning, "This row cannot be deleted, at least one row is required for the report");
				}
				if(!justBindGrid)
				{
					//delete report column or criteria
					outcome = outcome + component.Delete();
				}
			}
			
			//update rows
			if(outcome.IsSuccess)
			{
				collection.Remove(component);

                // add it to the deleted list
                if(this._listDeletedComp != null)
                {
                    this._listDeletedComp.Add(component);
                }
				int nextOrder = 0;
			
				// if the last row was deleted, the new last row gets no concatinator
				if(prevOrder == collection.Count+1)
				{
					collection[(collection.Count-1)].SetProperty("Concatinator", Concatinator.None);
				}
				
				foreach (IComponent crit in collection)
				{
					nextOrder = Converter.CastToInt(crit.GetProperty(colName));
					if(nextOrder > prevOrder)
					{

						crit.SetProperty(colName, nextOrder = nextOrder - 1);
					}
				}
				
				if(!justBindGrid)
				{
					//update component collection
					outcome = collection.Update();
				}
				
				gs.AcceptEdits();
				gs.Refresh(true);
				this.CompList[_currentComp].SetDirty();
			}
			return outcome;
		}

		private bool UpdateOrderIndexColumnForAdd( GridState grid )
		{
			// Rows just added arrive with order 0 and are given the collection count, placing them
			// last. For filters, the row before a new one changes from None to And: with orders 1,
			// 2 plus a new row, the new row gets 3 and row 2 switches to And. Returns whether any
			// row was renumbered.
			bool result = false;
			if( grid.ID.IndexOf(_gOutputColId) > -1 )
			{
				IAdhocOutputColCollection collection = (IAdhocOutputColCollection)grid.DataSource;
				
				foreach (IAdhocOutputCol column in collection)
				{
					if (column.DisplayOrder == 0)
					{
						column.DisplayOrder = collection.Count;
						
					    result = true;
					}
					string sortOnLeft = grid.AddedRows[0].Cells["gcSortColumn"].Value.ToString();
					bool sortOnLeftFlag = sortOnLeft == "Y" ? true : false;
				}
			}
			else if ( grid.ID.IndexOf(_gRptFilterId) > -1 )
			{
				IAdhocReportFilterCollection collection = (IAdhocReportFilterCollection)grid.DataSource;
				
				for ( int i = 0; i < collection.Count; i++ )
				{
					IAdhocReportFilter filter = collection[i];
					if (filter.FilterOrder == 0)
					{
						filter.FilterOrder = collection.Count;
						if(collection.Count > 1)
						{
							if( i > 0)
							{
								if( collection[i-1].Concatinator == Concatinator.None)
								{
									collection[i-1].Concatinator = Concatinator.And;
								}
							}
						}
						
			            result = true;
			            
					}
				}
			}
			
			return result;
		}

		private Result UpdateRowForGrid( GridState gs, bool isAdd )
		{
			// Copies the added or updated grid rows into the bound collection through
			// base.BindGridData. Filter rows are then validated. A failed add removes the filter
			// component recorded in changedRows from the collection; success accepts the grid
			// edits, redraws it and marks the report dirty.
			Result outcome = Result.Success;
			bool blnNothingChanged;
			
			IComponentCollection collection = (IComponentCollection)this.GetComponentProperty(gs.Bind);
			ComponentList changedRows = new ComponentList(CurrentUser);
			IEnumerator en = isAdd ? gs.AddedRows.GetEnumerator() : gs.UpdatedRows.GetEnumerator();

			//update changed rows to collection property with cell values in gs
			outcome = outcome + base.BindGridData(gs, collection, en, isAdd, changedRows, out blnNothingChanged);
			
			if(outcome.IsSuccess && gs.ID.IndexOf(_gRptFilterId) > -1)
			{
				// update _proType using back-up if they didn't edit columnType
				outcome = outcome + ValidateGridUpdate(changedRows);
			}
			
			if(isAdd && outcome.HasFailed)
			{
			    if (collection is IAdhocReportFilterCollection)
			        collection.Remove(changedRows["Welririx.Core.Reporting.AdhocReportFilter"]);
			}
			
			if(outcome.IsSuccess)
			{
				gs.AcceptEdits();
				gs.Refresh(true);
				this.CompList[_currentComp].SetDirty();
			}
			
			return outcome;
		}
		
		private Result ValidateGridUpdate( ComponentList changedRows)
		{
			// Puts back the column type saved in _propType for each changed filter before
			// CheckColumnType and ValidatePropertyValue run; rows after the first failure are not
			// checked.
			Result outcome = Result.Success;
			IDictionaryEnumerator iter  = (IDictionaryEnumerator)changedRows.GetEnumerator();
			
			while(outcome.IsSuccess && iter.MoveNext())
			{
			    IAdhocReportFilter comp = (IAdhocReportFilter)iter.Value;
				//set columnType Again
				if(this._propType != null && _propType.ContainsKey(comp.PropertyName))
				{
					comp.ColumnType = _propType[comp.PropertyName];
				}
				outcome = outcome + comp.CheckColumnType();
                outcome = outcome + comp.ValidatePropertyValue();		// the conversion of value is done by component
			}
			
			return outcome;
		}

		#region Dummy pk assignments
		
		//LargestPK Loops through all the Criteria to determine the greater of the PK's
	    private int LargestPK(IAdhocReportFilterCollection collection)
		{
		   // Highest filter key with a floor of 2, so keys handed out by CreateDummyPK start at 3
		   // or above.
		   int retValue = 2;
		   foreach (IAdhocReportFilter filter in collection)
		   {
		      if( filter.ReportFilterKey > retValue )
		      {
		         retValue = filter.ReportFilterKey;
		      }
		   }
		
		   return retValue;
		}
	    
		//LargestPK method is overloaded to work with the Output columns
		private int LargestPK(IAdhocOutputColCollection collection)
		{
		   // Same rule for output-column keys.
		   int retValue = 2; // PK field ReportOutputColKey does not have negitave values
		   foreach (IAdhocOutputCol column in collection)
		   {
		      if( column.ReportOutputColKey > retValue )
		      {
		         retValue = column.ReportOutputColKey;
		      }
		   }
		
		   return retValue;
		} 

		// In CreateDummyPK assign dummy keys to new rows
	    private void CreateDummyPK(GridState grid)	
	    {
	   
	      // Gives every row whose key is below 2 a key above the current largest. With keys [3, 0,
	      // 5, 1] the largest is 5, so the row with 0 gets 6 and the row with 1 gets 7.
	      // SaveReportInternal reloads the rows afterwards so they carry the keys assigned by
	      // storage.
	      int id = 0;
	      //if output column grid
	      if (grid.ID.IndexOf(_gOutputColId) > -1)
	      {
			IAdhocOutputColCollection collection = (IAdhocOutputColCollection)grid.DataSource;
			id = LargestPK(collection)+1;
			
			foreach (IAdhocOutputCol column in collection)
			{
			    if (column.ReportOutputColKey < 2)
				{
				    column.ReportOutputColKey = id;
				    id++;
				}
			}
	      }
	      else if(grid.ID.IndexOf(_gRptFilterId) > -1 ) 
	      {
			IAdhocReportFilterCollection collection = (IAdhocReportFilterCollection)grid.DataSource;
			id = LargestPK(collection) + 1;
			for ( int i = 0; i < collection.Count; i++ )
			{
				IAdhocReportFilter filter = collection[i];
				if (filter.ReportFilterKey < 2)
				{
				    filter.ReportFilterKey = id;
				    id++;
				}
			}
		 }
	    }
		#endregion
		#endregion

		// expand applet with report to edit
		private Result InitializeReport()
		{
			// Loads the report given to InitView(int, bool) into the criteria pane in the same way
			// LoadSelectedNode does. The flag is set before loading, so a failed load is not
			// retried on the next pane load.
			Result outcome = Result.Success;

			//save clients ids
			SaveClientIds();
			
			if( _reportKey > 1 )
			{
				//to ensure this don't happen twice
				_isInitialized = true;
				//for root node load up report object
				IAdhocReport report = (IAdhocReport)ServerApplication.NewComponent(_adhocRptCompMoniker, this.CurrentUser);
            	report.CollectionAutoPage = false;
            	report.CollectionMaxRecords = 0;
				report.ReportKey = _reportKey;
				outcome = outcome + report.LoadByKey();
				SetOrderByForCollection(report);
				this.DisablePaging(report);

				_propType =  new Dictionary<string, string>();
				_listDeletedComp = new List<IComponent>();
				if(outcome.IsSuccess)
				{
					CompList[_currentComp] = report;
					
					outcome = outcome + LoadCriteriaPane();
					//show move report link if report is public
					outcome = outcome + Page.AddCommand( new CmdSetControlAttribute(_ebCategoryClientId, "Visible", (report.ReportScope == ReportScope.Public ? true : false) ));
				}
			}
			return outcome;
		}

		#region Control Methods

		protected override Result BindAddedGridRows( GridState gs, out bool bContinue)
		{
			// Filter and output-column grids bind through UpdateRowForGrid, then new rows get an
			// order and a dummy key; bContinue is false for them and other grids use the base
			// behaviour.
			Result outcome = Result.Success;
			bContinue = false;
			
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{	
				outcome = UpdateRowForGrid(gs, true);
				//then update other rows if neded
                if (outcome.IsSuccess)
                {
	                UpdateOrderIndexColumnForAdd(gs);
	                CreateDummyPK(gs);
                }
			}
			else
			{
				outcome = base.BindAddedGridRows(gs, out bContinue);
			}

			return outcome;
		}

		protected override Result BindDeletedGridRows( GridState gs )
		{
			// Removal from the two report grids is done in memory only (justBindGrid true);
			// storage changes wait for the save.
			Result outcome = Result.Success;
			
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{
				outcome = UpdateOrderIndexColumnForDelete(gs, true);
			}
			else
			{
				outcome = base.BindDeletedGridRows(gs);
			}

			return outcome;
		}
		
		protected override Result AddGridRows( GridState gs)
		{
			// Same binding as BindAddedGridRows but without dummy keys.
			Result outcome = Result.Success;
			
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{	
				outcome = UpdateRowForGrid(gs, true);
				//then update other rows if neded
                if (outcome.IsSuccess)
                {
                    UpdateOrderIndexColumnForAdd(gs);
                }
			}
			else
			{
				outcome = base.AddGridRows(gs);
			}

			return outcome;
		}
		
		protected override Result DeleteGridRows( GridState gs)
		{
			Result outcome = Result.Success;

			// Same in-memory removal as BindDeletedGridRows.
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{
				outcome = UpdateOrderIndexColumnForDelete(gs, true);
			}
			else
			{
				outcome = base.DeleteGridRows(gs);
			}

			return outcome;
		}
		
		protected override Result BindUpdatedGridRows( GridState gs, out bool bContinue )
		{
			Result outcome = Result.Success;
			// bContinue stays true for the two report grids; other grids use the base behaviour.
			bContinue = true;
			
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{
				outcome = UpdateRowForGrid(gs, false);
			}
			else
			{
				outcome = base.BindUpdatedGridRows(gs, out bContinue);
			}

			return outcome;
		}

		protected override Result UpdateGridRows( GridState gs )
		{
			Result outcome = Result.Success;
			
			// Updated rows of the two report grids go through UpdateRowForGrid.
			if( gs.ID.IndexOf(_gOutputColId) > -1 || gs.ID.IndexOf(_gRptFilterId) > -1 )
			{
				outcome = UpdateRowForGrid(gs, false);
			}
			else
			{
				outcome = base.UpdateGridRows(gs);
			}

			return outcome;
		}
		
		protected override Result RetrieveStateSettings()
		{
			// Restores every field written by SaveStateSettings after the base state; the direct
			// casts for _hasCategoryAcc and _categorytMode expect those keys to have been saved.
			Result outcome = base.RetrieveStateSettings();
			this._rptContainerClientId = (string)GetStateValue(_rptContainerClientStateId);
			this._rptTreeClientId = (string)GetStateValue(_rptTreeClientStateId);
			this._gResultClientId = (string)GetStateValue(_gResultClientStateId);
			this._gFilterClientId = (string)GetStateValue(_gFilterClientStateId);
			this._ebCategoryClientId = (string)GetStateValue(_ebCategoryClientStateId);
			this._sessionKey = (string)GetStateValue(_sessionKeyStateId);
			this._hasCategoryAcc = (bool)GetStateValue(_categoryAccStateId);
			this._propType = GetStateValue(_propTypeStateId) as Dictionary<string, string>;
			this._curSelTreeNode = (string)GetStateValue(_curSelNodeStateId);
			this._currentPage = (string)GetStateValue(_currentPageStateId);
			this._categorytMode = (AppPageMode)GetStateValue(_categoryModeStateId);
			this._sesRptDocKey = (string)GetStateValue(_sesPrintKeyStateId);
			this._listDeletedComp = GetStateValue(_listDelCompStateId) as List<IComponent>;
			this._runReport = GetStateValue<bool>(_runReportStateId);
			this._reportKey = GetStateValue<int>(_reportKeyStateId);
			this._isInitialized = GetStateValue<bool>(_isInitializedStateId);
			this.LoadedCategories = GetStateValue<List<string>>("LoadedCategories");
			return outcome;
		}
		
		protected override void SaveStateSettings( bool final )
		{
			// Writes each per-request field to state under its key before the base class saves its
			// own.
			this.SaveStateValue(_rptContainerClientStateId, this._rptContainerClientId );
			this.SaveStateValue(_rptTreeClientStateId, this._rptTreeClientId);
			this.SaveStateValue(_gResultClientStateId, this._gResultClientId);
			this.SaveStateValue(_gFilterClientStateId, this._gFilterClientId);
			this.SaveStateValue(_ebCategoryClientStateId, this._ebCategoryClientId);
			this.SaveStateValue(_sessionKeyStateId, this._sessionKey);
			this.SaveStateValue(_categoryAccStateId, this._hasCategoryAcc);
			this.SaveStateValue(_propTypeStateId, this._propType);
			this.SaveStateValue(_curSelNodeStateId, this._curSelTreeNode);
			this.SaveStateValue(_currentPageStateId, this._currentPage);
			this.SaveStateValue(_categoryModeStateId, this._categorytMode);
			this.SaveStateValue(_sesPrintKeyStateId, this._sesRptDocKey);
			this.SaveStateValue(_listDelCompStateId, this._listDeletedComp);
			this.SaveStateValue(_runReportStateId, this._runReport);
			this.SaveStateValue(_reportKeyStateId, this._reportKey);
			this.SaveStateValue(_isInitializedStateId, this._isInitialized);
			this.SaveStateValue("LoadedCategories", this.LoadedCategories);
			base.SaveStateSettings(final);

		}

		protected override void CleanUpStateSettings()
		{
			// Clears every state key, the result and print entries in the session, and the
			// "AdhocReportBasicBoDataTable" session entry.
			this.ClearStateValue(_rptContainerClientStateId);
			this.ClearStateValue(_rptTreeClientStateId);
			this.ClearStateValue(_currentPageStateId);
			this.ClearStateValue(_gResultClientStateId);
			this.ClearStateValue(_gFilterClientStateId);
			this.ClearStateValue(_categoryModeStateId);
			this.ClearStateValue(_ebCategoryClientStateId);
			this.ClearStateValue("Key");
			Page.Session.Remove("AdhocReportBasicBoDataTable");
			this.ClearStateValue(_categoryAccStateId);
			this.ClearStateValue(_propTypeStateId);
			this.ClearStateValue(_curSelNodeStateId);
			HttpContext.Current.Session.Remove(_sessionKey);
            HttpContext.Current.Session.Remove(_sesRptDocKey);
			this.ClearStateValue(_sessionKeyStateId);
			this.ClearStateValue(_sesPrintKeyStateId);
			this.ClearStateValue(_listDelCompStateId);
			this.ClearStateValue(_runReportStateId);
			this.ClearStateValue(_reportKeyStateId);
			this.ClearStateValue(_isInitializedStateId);
			this.ClearStateValue("LoadedCategories");
            #region ReportPrintFile Clean-up job

            // Temporary print files are deleted before the GUID and counter are cleared, because
            // their names are rebuilt from those two values; required = false means a missing
            // folder only skips the deletion.
            string tempReportFilePath = GetHTMLReportExportFilePath(PrintReportOutputFileType.XML, 0, false);
            if (!tempReportFilePath.IsNullOrWhitespace() && File.Exists(tempReportFilePath))
            {
                File.Delete(tempReportFilePath);
            }

            for (int reportCtr = 1; reportCtr <= sessionReportPrintCounter; reportCtr++)
            {
                tempReportFilePath = GetHTMLReportExportFilePath(PrintReportOutputFileType.HTML, reportCtr, false);
                if (!tempReportFilePath.IsNullOrWhitespace() && File.Exists(tempReportFilePath))
                {
                    File.Delete(tempReportFilePath);
                }
            }

            #endregion

            #region Reset Session Variables
            this.ClearStateValue(_reportGUID);
            this.ClearStateValue(_reportPrintCounter);
            #endregion

			base.CleanUpStateSettings();
		}
		
		//after closeGrid callback
		public override Result GridRearrangeClosed( params Object[] args)
		{
			Result outcome = Result.Success;
			// Adds nothing to the base handling after the grid rearrange window closes.
			outcome = outcome + base.GridRearrangeClosed(args);
			return outcome;
		}
		
		
		#region Constants
		/// <summary>
		/// How the category form and picker were opened; see _categorytMode.
		/// </summary>
		private enum AppPageMode
		{
			Add,
			Update,
			EbChange,
			MenuChange
		}
		
		/// <summary>
		/// Which parenthesised number ExtractKey returns.
		/// </summary>
		private enum KeyType
		{
			Primary,
			FkCategory		
		}

        /// <summary>
        /// Number of HTML print files made by this instance; reads 0 when unset and is raised by
        /// ExportDatasetForReportPrint.
        /// </summary>
        private int sessionReportPrintCounter
        {
            get
            {
                if (GetStateValue(_reportPrintCounter) == null)
                {
                    return 0;
                }
                return GetStateValue<int>(_reportPrintCounter);
            }
            set
            {
                SaveStateValue(_reportPrintCounter, value);
            }
        }
		
		#region Report Print Session Identifier

        /// <summary>
        /// State keys for the print GUID and print counter, cleared last in CleanUpStateSettings.
        /// </summary>
        private const string _reportGUID = "ReportGUID";
        private const string _reportPrintCounter = "ReportPrintCounter";

		#endregion

		#endregion
		
        #endregion
	}
}
