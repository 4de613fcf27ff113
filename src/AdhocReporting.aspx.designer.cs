namespace Welririx.Core.Reporting
{
    public partial class AdhocReporting
    {
        protected System.Web.UI.HtmlControls.HtmlForm frmAdhocReporting;
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar;
        protected Welririx.UI.Web.Controls.Button btnSaveReport;
        protected Welririx.UI.Web.Controls.Button btnRunReport;
        protected Welririx.UI.Web.Controls.Button btnPrintResult;
        protected Welririx.UI.Web.Controls.TabPane tpMain;
        protected Welririx.UI.Web.Controls.TabPage tpReport;
        protected Welririx.UI.Web.Controls.TabPage tpResult;
    }
}
