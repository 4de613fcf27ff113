/*
 * Checks printing of a report run: each case seeds a report, launches the applet with its key so
 * it runs, posts OnPrintReport and reads the print popup or the messages. The XSLT case uses the
 * shared host. The Crystal case and the settings theory each start a separate host through
 * WithReports, whose web.config has its Reports element swapped. They dispose that host at the
 * end, so the shared host's configuration stays as it was.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>Printing the last run: HTML through XSLT, Crystal Reports, and the warnings of wrong print settings.</summary>
    [Collection("web")]
    public class PrintTests
    {
        private const string Applet = "Welririx.Core.Reporting.AdhocReportingApplet";
        private readonly WebHost _host;

        public PrintTests(WebHost host)
        {
            _host = host;
        }

        /// <summary>Saves a report in the host's database, opens it (which runs it) and prints the run.</summary>
        private static Session RunAndPrint(WebHost host, string name)
        {
            int key = ScreenTests.Seed(host, "admin", name);
            return host.NewSession().Launch(Applet, "admin", key, true).Post("OnPrintReport");
        }

        /// <summary>A web root of its own whose web.config has another Reports element ("" leaves the section out).</summary>
        private static WebHost WithReports(string reports)
        {
            return new WebHost(config =>
            {
                // Only a self-closing Reports element with attributes matches; with "" the element
                // is dropped and the section declaration is dropped too, which is the case
                // expected to warn that the Reports settings are missing.
                config = Regex.Replace(config, "<Reports [^>]*/>", reports);
                return reports.Length > 0 ? config : Regex.Replace(config, "<section name=\"Reports\"[^>]*/>", "");
            });
        }

        [Fact]
        public void XsltPrintShowsTheRunAsHtmlUntilItsFileIsGone()
        {
            Session print = RunAndPrint(_host, "Print as HTML").OpenPopup();
            Assert.Contains("Print as HTML", print.Html);
            Assert.Contains("admin", print.Html);
            Assert.Contains("Salary title", print.Html);
            Assert.Contains("Fors", print.Html);
            Assert.DoesNotContain("Holm", print.Html);

            // Removing every generated HTML file and reopening the same print URL must give the
            // deleted-temporary-file notice instead of the report.
            foreach (string file in Directory.GetFiles(Path.Combine(_host.WebRoot, "App_Data", "Temp"), "*.html"))
            {
                File.Delete(file);
            }
            Assert.Contains("temporary file was deleted", print.Open(print.Url).Html);
            // The web.config path is escaped as one query value, and the file's content must not
            // appear in the page.
            Assert.DoesNotContain("<configuration>", print.Open("/Reporting/PrintHTMLAdhocReport.aspx?HTMLFilePath=" + Uri.EscapeDataString(Path.Combine(_host.WebRoot, "web.config"))).Html);
        }

        [Fact]
        public void CrystalPrintShowsTheRunsRowsUnderTheirTitles()
        {
            using (WebHost host = WithReports("<Reports AdHocReportsReportType=\"CrystalReport\" AdHocReportsCrystalReportPath=\"/Reporting/AdhocReport.rpt\" />"))
            {
                Session print = RunAndPrint(host, "Print with Crystal").OpenPopup();
                Assert.Contains("PrintReport.aspx", print.Url);
                Assert.Contains("Print with Crystal", print.Html);
                Assert.Contains("LastName title", print.Html);
                Assert.Contains("Dahl", print.Html);
                Assert.DoesNotContain("Holm", print.Html);

                // A postback naming an unknown session key must warn that the report document is
                // missing from the session.
                print.Post(null, "__EVENTTARGET", "", "hdnSessKey", "unknown");
                Assert.Contains("Report document missing from session", print.Html);
            }
        }

        /// <summary>
        /// These fragments build Reports elements for the theory, where each case leaves out or
        /// misnames one setting; for example the second case has a stylesheet and a temporary
        /// folder but no AdHocReportsReportType, so the print warns "No print type".
        /// </summary>
        private const string Xsl = " AdHocReportsXslPath=\"/Reporting/AdhocReport.xsl\"";
        private const string Temp = " AdHocReportsXslTemporaryPath=\"~/App_Data/Temp\"";
        private const string XsltView = "<Reports AdHocReportsReportType=\"XSLTView\"";
        private const string Crystal = "<Reports AdHocReportsReportType=\"CrystalReport\"";

        [Theory]
        [InlineData("", "The Reports settings are missing")]
        [InlineData("<Reports" + Xsl + Temp + " />", "No print type")]
        [InlineData(XsltView + Temp + " />", "No XSL stylesheet")]
        [InlineData(XsltView + Temp + " AdHocReportsXslPath=\"/Reporting/None.xsl\" />", "XSL stylesheet for printing ad hoc reports (Reports setting AdHocReportsXslPath) was not found")]
        [InlineData(XsltView + Xsl + " />", "No temporary folder")]
        [InlineData(XsltView + Xsl + " AdHocReportsXslTemporaryPath=\"~/App_Data/None\" />", "(Reports setting AdHocReportsXslTemporaryPath) does not exist")]
        [InlineData(Crystal + " />", "No Crystal report file")]
        [InlineData(Crystal + " AdHocReportsCrystalReportPath=\"/Reporting/None.rpt\" />", "(Reports setting AdHocReportsCrystalReportPath) was not found")]
        public void PrintWarnsOfEachWrongOrMissingSetting(string reports, string warning)
        {
            using (WebHost host = WithReports(reports))
            {
                Assert.Contains(warning, RunAndPrint(host, "Print settings").Messages);
            }
        }
    }
}
