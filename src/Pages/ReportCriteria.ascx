<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportCriteria" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<wx:GroupBox ID="gbEbName" runat="server" Text="Report">
    <table>
        <tr><td>Report name</td><td><wx:EditBox ID="rptName" runat="server" Bind="AdhocReport.ReportName" /></td></tr>
        <tr><td>Business Item</td><td><wx:EditBox ID="rptTableName" runat="server" Bind="AdhocReport.ShortMoniker" ReadOnly="true" PopupRule="OnSelectTableName" /></td></tr>
        <tr><td>Category</td><td><wx:EditBox ID="rptCategory" runat="server" Bind="AdhocReport.ReportCategory.CategoryName" ReadOnly="true" PopupRule="OnCategoryPopup" /></td></tr>
        <tr><td>Description</td><td><wx:EditBox ID="rptDesc" runat="server" Bind="AdhocReport.Description" /></td></tr>
        <tr><td></td><td><wx:CheckBox ID="distinct" runat="server" Bind="AdhocReport.Distinct" Text="Distinct rows only" /></td></tr>
        <tr><td></td><td><wx:Label ID="lblSelectMultiple" runat="server" Text="Select multiple properties" />
            <wx:Button ID="btnSelectMultiple" runat="server" Text="Select..." Rule="OnSelectMultipleProperties" /></td></tr>
    </table>
</wx:GroupBox>
<wx:GroupBox ID="gbFilter" runat="server" Text="Filters">
    <wx:Grid ID="gdReportFilter" runat="server" Bind="AdhocReport.ReportFilters" KeyColumn="ReportFilterKey" RowChangingRule="FilterRowChanging" AllowAdd="true" AllowDelete="true" Width="900">
        <wx:GridColumn ID="gcFilterOrder" runat="server" Bind="FilterOrder" DisplayName="Order" Width="50" />
        <wx:GridColumn ID="gcGrouping1" runat="server" Bind="Grouping1" DisplayName="(" Width="30" Editor="CheckBox" />
        <wx:GridColumn ID="gcGrouping2" runat="server" Bind="Grouping2" DisplayName="(" Width="30" Editor="CheckBox" />
        <wx:GridColumn ID="gcColumnName" runat="server" Bind="PropertyName" DisplayName="Property" Width="180" PopupRule="OnSelectColumn" />
        <wx:GridColumn ID="gcCondition" runat="server" Bind="Condition" DisplayName="Condition" Width="130" Editor="DropDown" />
        <wx:GridColumn ID="gcPropertyValue" runat="server" Bind="PropertyValue" DisplayName="Value" Width="150" PopupRule="OnSelectPropertyValue" />
        <wx:GridColumn ID="gcGrouping3" runat="server" Bind="Grouping3" DisplayName=")" Width="30" Editor="CheckBox" />
        <wx:GridColumn ID="gcGrouping4" runat="server" Bind="Grouping4" DisplayName=")" Width="30" Editor="CheckBox" />
        <wx:GridColumn ID="gcConcat" runat="server" Bind="Concatinator" DisplayName="And/Or" Width="70" Editor="DropDown" />
        <wx:GridColumn ID="gcColumnType" runat="server" Bind="ColumnType" DisplayName="Type" Width="80" ReadOnly="true" />
        <wx:GridColumn ID="gcReportFilterKey" runat="server" Bind="ReportFilterKey" DisplayName="Key" HideAlways="true" />
    </wx:Grid>
</wx:GroupBox>
<wx:GroupBox ID="gbOutputCol" runat="server" Text="Output columns">
    <wx:Grid ID="gdOutputCol" runat="server" Bind="AdhocReport.ReportColumns" KeyColumn="ReportOutputColKey" AllowAdd="true" AllowDelete="true" Width="900">
        <wx:GridColumn ID="gcDisplayOrder" runat="server" Bind="DisplayOrder" DisplayName="Order" Width="50" />
        <wx:GridColumn ID="gcOpColPropName" runat="server" Bind="PropertyName" DisplayName="Property" Width="220" PopupRule="OnSelectColumn" />
        <wx:GridColumn ID="gcDisplayName" runat="server" Bind="DisplayName" DisplayName="Column title" Width="220" />
        <wx:GridColumn ID="gcSortColumn" runat="server" Bind="SortColumn" DisplayName="Sort" Width="50" Editor="CheckBox" />
        <wx:GridColumn ID="gcOutputColKey" runat="server" Bind="ReportOutputColKey" DisplayName="Key" HideAlways="true" />
    </wx:Grid>
</wx:GroupBox>
