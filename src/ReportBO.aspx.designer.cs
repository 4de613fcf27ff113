namespace Welririx.Core.Reporting
{
    public partial class ReportBO
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmReportBO;

        protected global::Welririx.UI.Web.Controls.NavigationBar NavigationBar;

        protected global::Welririx.UI.Web.Controls.Button SelectButton;

        protected global::Welririx.UI.Web.Controls.TabPane tpChooseBO;

        protected global::Welririx.UI.Web.Controls.TabPage tpBasic;

        protected global::Welririx.UI.Web.Controls.TabPage tpAdvanced;
    }
}
