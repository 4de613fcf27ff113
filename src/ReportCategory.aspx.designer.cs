namespace Welririx.Core.Reporting
{
    public partial class ReportCategory
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm RequestTypeCategory;

        protected global::Welririx.UI.Web.Controls.NavigationBar NavigationBar1;

        protected global::Welririx.UI.Web.Controls.GroupBox GroupBox1;

        protected global::Welririx.UI.Web.Controls.EditBox ebCatName;
    }
}
