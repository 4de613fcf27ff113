/*
 * Sends a previously generated HTML ad hoc report file back as the whole response. OnLoad takes
 * the file name from the HTMLFilePath request value and reads that file from the configured
 * temporary XSL folder. It then writes the file's text in place of the page. A missing file gets a
 * localized message, and any other exception gets its message plus a log entry. ClearResponse,
 * WriteToResponse or Response.Write, and CloseResponse are used in that order each time.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Reporting
{
    public class PrintHTMLAdhocReport : global::Welririx.UI.Web.Controls.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmDownload;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                string reportText="";
                string filePath = "";

                if (Request["HTMLFilePath"] != null)
                {
                   // Path.GetFileName keeps only the file name, so the file is looked up directly
                   // in AdHocReportsXslTemporaryPath whatever folders the request value names.
                   filePath = System.IO.Path.Combine(ServerApplication.ReportsConfig.Config.AdHocReportsXslTemporaryPath, System.IO.Path.GetFileName(Request["HTMLFilepath"]));
                }

                if (!String.IsNullOrWhiteSpace(filePath))
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.StreamReader sr = new System.IO.StreamReader(filePath);
                        reportText = sr.ReadToEnd();
                        sr.Close();
                        
                        // An empty file writes nothing here and the page renders as usual.
                        if (!String.IsNullOrWhiteSpace(reportText))
                        {
                            ClearResponse();
                            Response.Write(reportText);
                            CloseResponse();
                        }
                    }
                    else
                    {
                        string errorMessage = "";
                        ServerApplication.Strings.LoadStringFromResourceFile(ref errorMessage,
                                              "AdhocReportingApplet_HTMLReportFileDeletedMessage",
                                              "Welririx.Core.Reporting");
                        ClearResponse();
                        WriteToResponse(errorMessage);
                        CloseResponse();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End ends the request by throwing ThreadAbortException; rethrowing it
                // keeps that from being reported as an error below.
                throw;
            }
            catch (Exception ex)
            {
                ClearResponse();
                WriteToResponse(ex.Message + "<br>See application log for further details.");
                CloseResponse();
                ServerApplication.LogEntry("AdhocReporting", new Result(-1L, ResultSeverity.Error, ex));
            }
        }
        private void ClearResponse()
        {
            // Unbuffered, already expired, and with headers and content cleared, so only the text
            // written next reaches the client.
            Response.Expires = 0;
            Response.Buffer = false;
            Response.Clear();
            Response.ClearHeaders();
            Response.ClearContent();
        }
        private void WriteToResponse(string text)
        {
            System.IO.StreamWriter writer = new System.IO.StreamWriter(Response.OutputStream);
            writer.WriteLine(text);
            // Flushed but not closed, since closing the writer would also close
            // Response.OutputStream before CloseResponse runs.
            writer.Flush();
        }
        private void CloseResponse()
        {
            Response.Flush();
            Response.End();
        }
    }
}
