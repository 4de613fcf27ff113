// Stand-in for the Welririx platform: the "Reports" settings section (print type and paths). Not the real product.
using System;
using System.Configuration;

namespace Welririx.Core.ConfigurationNew.Derived.Reports
{
    public enum AdHocReportsReportTypes
    {
        None,
        CrystalReport,
        XSLTView
    }

    public class ReportsSection : ConfigurationSection
    {
        [ConfigurationProperty("AdHocReportsReportType", DefaultValue = "")]
        public string AdHocReportsReportType
        {
            get { return (string)base["AdHocReportsReportType"]; }
        }

        [ConfigurationProperty("AdHocReportsCrystalReportPath", DefaultValue = "")]
        public string AdHocReportsCrystalReportPath
        {
            get { return (string)base["AdHocReportsCrystalReportPath"]; }
        }

        [ConfigurationProperty("AdHocReportsXslPath", DefaultValue = "")]
        public string AdHocReportsXslPath
        {
            get { return (string)base["AdHocReportsXslPath"]; }
        }

        [ConfigurationProperty("AdHocReportsXslTemporaryPath", DefaultValue = "")]
        public string AdHocReportsXslTemporaryPath
        {
            get { return (string)base["AdHocReportsXslTemporaryPath"]; }
        }

        [ConfigurationProperty("ReportFileExportPath", DefaultValue = "")]
        public string ReportFileExportPath
        {
            get { return (string)base["ReportFileExportPath"]; }
        }
    }

    public class ReportsSettings
    {
        public ReportsSettings()
        {
            AdHocReportsCrystalReportPath = "";
            AdHocReportsXslPath = "";
            AdHocReportsXslTemporaryPath = "";
            ReportFileExportPath = "";
        }

        public ReportsSettings(ReportsSection section)
            : this()
        {
            AdHocReportsReportType = ParseType(section.AdHocReportsReportType);
            AdHocReportsCrystalReportPath = section.AdHocReportsCrystalReportPath ?? "";
            AdHocReportsXslPath = section.AdHocReportsXslPath ?? "";
            AdHocReportsXslTemporaryPath = Welririx.Core.ServerApplication.MapAppPath(section.AdHocReportsXslTemporaryPath);
            ReportFileExportPath = Welririx.Core.ServerApplication.MapAppPath(section.ReportFileExportPath);
        }

        public AdHocReportsReportTypes AdHocReportsReportType { get; set; }

        public string AdHocReportsCrystalReportPath { get; set; }

        public string AdHocReportsXslPath { get; set; }

        public string AdHocReportsXslTemporaryPath { get; set; }

        public string ReportFileExportPath { get; set; }

        public static AdHocReportsReportTypes ParseType(string text)
        {
            AdHocReportsReportTypes type;
            if (!string.IsNullOrWhiteSpace(text) && Enum.TryParse(text.Trim(), true, out type)
                && Enum.IsDefined(typeof(AdHocReportsReportTypes), type) && !char.IsDigit(text.Trim()[0]))
            {
                return type;
            }
            return AdHocReportsReportTypes.None;
        }
    }
}
