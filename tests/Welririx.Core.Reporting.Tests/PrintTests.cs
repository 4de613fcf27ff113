using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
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

        /// <summary>Opens the report, which runs it, and prints the run.</summary>
        private Session RunAndPrint(int key)
        {
            return _host.NewSession().Launch(Applet, "admin", key, true).Post("OnPrintReport");
        }

        /// <summary>Runs the test with another Reports element in web.config ("" leaves the section out).</summary>
        private void WithReports(string reports, Action test)
        {
            string file = Path.Combine(_host.WebRoot, "web.config");
            string config = File.ReadAllText(file);
            string changed = Regex.Replace(config, "<Reports [^>]*/>", reports);
            if (reports.Length == 0)
            {
                changed = Regex.Replace(changed, "<section name=\"Reports\"[^>]*/>", "");
            }
            try
            {
                File.WriteAllText(file, changed);
                Thread.Sleep(1500);
                test();
            }
            finally
            {
                File.WriteAllText(file, config);
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void XsltPrintShowsTheRunAsHtmlUntilItsFileIsGone()
        {
            Session print = RunAndPrint(ScreenTests.Seed(_host, "admin", "Print as HTML")).OpenPopup();
            Assert.Contains("Print as HTML", print.Html);
            Assert.Contains("admin", print.Html);
            Assert.Contains("Salary title", print.Html);
            Assert.Contains("Fors", print.Html);
            Assert.DoesNotContain("Holm", print.Html);

            foreach (string file in Directory.GetFiles(Path.Combine(_host.WebRoot, "App_Data", "Temp"), "*.html"))
            {
                File.Delete(file);
            }
            Assert.Contains("temporary file was deleted", print.Open(print.Url).Html);
        }

        [Fact]
        public void CrystalPrintShowsTheRunsRowsUnderTheirTitles()
        {
            int key = ScreenTests.Seed(_host, "admin", "Print with Crystal");
            WithReports("<Reports AdHocReportsReportType=\"CrystalReport\" AdHocReportsCrystalReportPath=\"/Reporting/AdhocReport.rpt\" />", () =>
            {
                Session print = RunAndPrint(key).OpenPopup();
                Assert.Contains("PrintReport.aspx", print.Url);
                Assert.Contains("Print with Crystal", print.Html);
                Assert.Contains("LastName title", print.Html);
                Assert.Contains("Dahl", print.Html);
                Assert.DoesNotContain("Holm", print.Html);

                print.Post(null, "__EVENTTARGET", "", "hdnSessKey", "unknown");
                Assert.Contains("Report document missing from session", print.Html);
            });
        }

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
            int key = ScreenTests.Seed(_host, "admin", "Print settings " + Guid.NewGuid().ToString("N"));
            WithReports(reports, () => Assert.Contains(warning, RunAndPrint(key).Messages));
        }
    }
}
