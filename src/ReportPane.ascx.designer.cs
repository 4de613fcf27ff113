namespace Welririx.Core.Reporting
{
    public partial class ReportPane
    {
        protected global::Welririx.UI.Web.Controls.Splitter splitter;

        protected global::Welririx.UI.Web.Controls.GroupBox gbRight;

        protected global::Welririx.UI.Web.Controls.UserControlContainer ucInfoContainer;

        protected global::Welririx.UI.Web.Controls.GroupBox gbLeft;

        protected global::Welririx.UI.Web.Controls.Tree reportTree;
    }
}
