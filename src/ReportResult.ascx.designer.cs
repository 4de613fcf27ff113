namespace Welririx.Core.Reporting
{
    public partial class ReportResult
    {
        protected global::Welririx.UI.Web.Controls.EditBox ebReportName;

        protected global::Welririx.UI.Web.Controls.EditBox ebReportBy;

        protected global::Welririx.UI.Web.Controls.EditBox ebReportDate;

        protected global::Welririx.UI.Web.Controls.Grid gridResult;
    }
}
