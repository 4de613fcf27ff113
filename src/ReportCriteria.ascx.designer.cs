namespace Welririx.Core.Reporting
{
    public partial class ReportCriteria
    {
        protected global::Welririx.UI.Web.Controls.GroupBox gbEbName;

        protected global::Welririx.UI.Web.Controls.EditBox rptName;

        protected global::Welririx.UI.Web.Controls.EditBox rptTableName;

        protected global::Welririx.UI.Web.Controls.EditBox rptCategory;

        protected global::Welririx.UI.Web.Controls.Label lblSelectMultiple;

        protected global::Welririx.UI.Web.Controls.EditBox rptDesc;

        protected global::Welririx.UI.Web.Controls.CheckBox distinct;

        protected global::Welririx.UI.Web.Controls.GroupBox gbFilter;

        protected global::Welririx.UI.Web.Controls.Grid gdReportFilter;

        protected global::Welririx.UI.Web.Controls.GridColumn gcFilterOrder;

        protected global::Welririx.UI.Web.Controls.GridColumn gcGrouping1;

        protected global::Welririx.UI.Web.Controls.GridColumn gcGrouping2;

        protected global::Welririx.UI.Web.Controls.GridColumn gcColumnName;

        protected global::Welririx.UI.Web.Controls.GridColumn gcCondition;

        protected global::Welririx.UI.Web.Controls.GridColumn gcPropertyValue;

        protected global::Welririx.UI.Web.Controls.GridColumn gcGrouping3;

        protected global::Welririx.UI.Web.Controls.GridColumn gcGrouping4;

        protected global::Welririx.UI.Web.Controls.GridColumn gcConcat;

        protected global::Welririx.UI.Web.Controls.GridColumn gcColumnType;

        protected global::Welririx.UI.Web.Controls.GridColumn gcReportFilterKey;

        protected global::Welririx.UI.Web.Controls.GroupBox gbOutputCol;

        protected global::Welririx.UI.Web.Controls.Grid gdOutputCol;

        protected global::Welririx.UI.Web.Controls.GridColumn gcDisplayOrder;

        protected global::Welririx.UI.Web.Controls.GridColumn gcOpColPropName;

        protected global::Welririx.UI.Web.Controls.GridColumn gcDisplayName;

        protected global::Welririx.UI.Web.Controls.GridColumn gcSortColumn;

        protected global::Welririx.UI.Web.Controls.GridColumn gcOutputColKey;
    }
}
