namespace Welririx.Core.Reporting
{
    public partial class ReportBoBasic
    {
        protected global::Welririx.UI.Web.Controls.Grid gridBasicBO;
    }
}
