namespace Welririx.Core.Reporting
{
    public partial class ReportBoAdvanced
    {
        protected global::Welririx.UI.Web.Controls.Tree trProdFamily;
    }
}
