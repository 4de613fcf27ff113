/*
 * Shows an ad hoc report's result table in a Crystal Reports viewer for printing. On the first
 * request, Page_Load takes a DataTable from session under the sessionKey query value and builds a
 * report document from the configured report file. It stores that document in session under the
 * sesRptDocKey value, which it also keeps in a hidden field. Every request, postbacks included,
 * then binds the viewer to the document found through that hidden field, so postbacks reuse the
 * same document. InitializeReportDocument loads the file, picks the page orientation and fills
 * parameters through SetReportParameters, while errors end up in lblError.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Data;
using CrystalDecisions.Web;
using System.IO;
using Welririx.Core;
using Welririx.Core.Reporting;

namespace Welririx.Core.Reporting
{
    /// <summary>
    /// Prints the report.
    /// Input Parameters:
    /// "sessionKey" - Session Key in the Query String to get the Datatable containing the report data
    /// "sesRptDocKey" - Session Key in the Query String under which the report document is stored
    /// </summary>
    public class PrintReport : Page
    {
        #region Private Fields
        private DataTable dtResult = null; //DataSet containing report result. First table will be the result set.
		private ReportDocument rptDocument = null;
		private string sessionKey = "";
        #endregion

        #region Controls
        protected global::System.Web.UI.HtmlControls.HtmlForm frmPrintRpt;
        protected global::CrystalDecisions.Web.CrystalReportViewer crViewer;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.HiddenField hdnSessKey;
        #endregion

        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // proceed starts true, so the session binding below runs unless an exception skipped
            // it.
            bool proceed = true;
            try
            {
                if (!IsPostBack)
                {
                    #region "Get The Result Datatable from the Session"
                    //Get the results object stored in SESSION. Find out the Session key from the Query String.
                    if (Request.QueryString["sessionKey"] != null)
                    {
                        sessionKey = Request.QueryString["sessionKey"].ToString();
                    }

                    if (HttpContext.Current.Session[sessionKey] != null)
                    {
                        dtResult = (DataTable)HttpContext.Current.Session[sessionKey];
                    }
                    #endregion

                    #region "Get the Report Document from the Query String"
                    //Get the report document stored in SESSION. Find out the doc key from the Query String.
                    if (Request.QueryString["sesRptDocKey"] != null)
                    {
                        // The hidden field carries the document key across postbacks, when the
                        // query string is no longer read.
                        hdnSessKey.Value = Request.QueryString["sesRptDocKey"].ToString();
                    }
                    // The new document is built before the old one is looked up; if building
                    // throws, the old session document is neither disposed nor replaced.
                    InitializeReportDocument(dtResult, out rptDocument);
                    ReportDocument previousDocument = Session[hdnSessKey.Value] as ReportDocument;
                    // A document left under the same key by an earlier request is closed and
                    // disposed before being overwritten.
                    if (previousDocument != null)
                    {
                        previousDocument.Close();
                        previousDocument.Dispose();
                    }
                    Session[hdnSessKey.Value] = rptDocument;
                    #endregion
                }

                #region "Get Report Document from Session"
                if (proceed)
                {
                    // An empty hidden field means no sesRptDocKey arrived on the first request.
                    if (!string.IsNullOrEmpty(hdnSessKey.Value))
                    {
                        ReportDocument reportDocument = (ReportDocument)Session[hdnSessKey.Value];

                        if (reportDocument != null)
                        {
                            crViewer.ReportSource = reportDocument;
                        }
                        else
                        {
                            lblError.Text = "Report document missing from session";
                            lblError.Visible = true;
                            proceed = false;
                        }
                    }
                    else
                    {
                        lblError.Text = "ViewState value missing";
                        lblError.Visible = true;
                        proceed = false;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown by InitializeReportDocument, is shown in
                // lblError instead of the report.
                lblError.Text = ex.Message;
                lblError.Visible = true;
                proceed = false;
            }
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
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the document through oReport; on any failure it closes and disposes the document
        /// and rethrows, so Page_Load never stores a half-built document.
        /// </summary>
        private void InitializeReportDocument(DataTable dsResult, out ReportDocument oReport)
        {
            oReport = new ReportDocument();
            try
            {
                //Load the report (always uses default)
                string path = GetReportPath();
                // GetReportPath returns an empty string when the file is missing, so that case
                // ends in the exception below.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    ServerApplication.LogEntry("PrintReport.InitializeReportDocument", ResultSeverity.Debug, 0, "Getting report from path " + path);
                    oReport.Load(path);
                }
                else
                {
                    throw new Exception(string.Format("Couldn't find the crystal report file at {0}.\n Specify the correct path in the config file", GetReportPath()));
                }
                //Set Landscape if more than 3 columns
                if (dsResult != null && dsResult.Columns.Count > 3)
                {
                    // Example: a five-column result prints landscape on the default paper size.
                    oReport.PrintOptions.PaperSize = PaperSize.DefaultPaperSize;
                    oReport.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
                }
                else
                {
                    // Three columns or fewer, or a null table, print portrait.
                    oReport.PrintOptions.PaperSize = PaperSize.DefaultPaperSize;
                    oReport.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                }

                if (dsResult != null)
                {
                    // SetReportParameters runs before and after SetDataSource, and both passes set
                    // the same heading and column values from the table's extended properties;
                    // with no table, the viewer is left unbound here.
                    SetReportParameters(dsResult, oReport);
                    oReport.SetDataSource(dsResult);
                    SetReportParameters(dsResult, oReport);

                    //Assign the Report Parameters Fields and the report source to Crystal Report Viewer
                    crViewer.ParameterFieldInfo = oReport.ParameterFields;
                    crViewer.ReportSource = oReport;
                    crViewer.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ServerApplication.LogEntry("PrintReport.InitializeReportDocument", new Result("PrintReport.InitializeReportDocument", 0, ResultSeverity.CriticalError, ex));
                oReport.Close();
                oReport.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Returns the Application relative path
        /// </summary>
        /// <returns></returns>
        private string GetReportPath()
        {
            string path = "";

            string argRPTPath = ServerApplication.ReportsConfig.Config.AdHocReportsCrystalReportPath;
            // The configured path is taken relative to the application root and mapped to a
            // physical file path.
            string tempPath = Server.MapPath(Request.ApplicationPath + argRPTPath);
            // The mapped path is kept only when it is empty or names an existing file; otherwise
            // an empty string is returned.
            if (string.IsNullOrEmpty(tempPath) || File.Exists(tempPath))
                path = tempPath;

            return path;
        }
        /// <summary>
        /// Sets ReportName and ReportBy from the table's extended properties, numColumns to the
        /// total column count, and one colN heading per shown column, renaming each shown column to
        /// ColumnN to match. A null table or document sets lblError and throws.
        /// </summary>
        private void SetReportParameters(DataTable dsResult, ReportDocument oReport)
        {
            if ((dsResult != null) && (oReport != null))
            {
                //Add the parameters for the heading rows
                oReport.SetParameterValue("ReportName", dsResult.ExtendedProperties["ReportName"] != null ? dsResult.ExtendedProperties["ReportName"].ToString() : "");
                oReport.SetParameterValue("ReportBy", dsResult.ExtendedProperties["ReportBy"] != null ? dsResult.ExtendedProperties["ReportBy"].ToString() : "");

                int columnCtr = 0;
                string colcounter = "";
                oReport.SetParameterValue("numColumns", dsResult.Columns.Count);
                foreach (DataColumn dc in dsResult.Columns)
                {
                    // Columns carrying a Visible extended property, whatever its value, are
                    // skipped and keep their names. Example: columns A, B (with Visible) and C
                    // give col1 = A's DisplayName and col2 = C's, and names Column1, B, Column2,
                    // while numColumns is still 3.
                    if (!dc.ExtendedProperties.ContainsKey("Visible"))
                    {
                        #region Add Columns to PrintReport

                        columnCtr++;
                        colcounter = "col" + columnCtr;
                        // colN is set only when the report defines that parameter, but the column
                        // is renamed either way.
                        if (oReport.ParameterFields.Find(colcounter, "") != null)
                        {
                            //Have to check 'cos some forms may use 7 columns while others use as many as 9 columns
                            oReport.SetParameterValue(colcounter, (dc.ExtendedProperties["DisplayName"] != null ? dc.ExtendedProperties["DisplayName"].ToString() : ""));
                        }
                        dc.ColumnName = "Column" + columnCtr;
                        #endregion
                    }
                }

                // For any parameter field without any parameter the crystal viewer fails, so set their value to empty
                foreach (ParameterField pField in oReport.ParameterFields)
                {
                    // Only parameters still without a current value are blanked, so the values set
                    // above are kept.
                    if (pField.CurrentValues.Count == 0)
                    {
                        oReport.SetParameterValue(pField.Name, "");
                    }
                }
            }
            else
            {
                lblError.Text = "DataSet or Report Document cannot be null";
                throw new Exception(lblError.Text);
            }
        }

        /// <summary>
        /// Passes the postback event straight to the base page.
        /// </summary>
        protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
        {
            base.RaisePostBackEvent(sourceControl, eventArgument);
        }       
        #endregion
    }
}
