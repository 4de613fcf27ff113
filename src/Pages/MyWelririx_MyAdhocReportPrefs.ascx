<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.MyWelririx_MyAdhocReportPrefs" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<table>
    <tr><td>Title</td><td><wx:EditBox ID="eb_DashboardTitle" runat="server" /></td></tr>
    <tr><td>Refresh (minutes)</td><td><wx:EditBox ID="eb_DashboardRefresh" runat="server" /></td></tr>
    <tr><td><wx:Label ID="BkColorLabel" runat="server" Text="Background colour" /></td><td><wx:ColorSelector ID="BkColor" runat="server" /></td></tr>
    <tr><td colspan="2"><wx:Label ID="lblDetails" runat="server" Text="Choose the ad hoc report this item shows." /></td></tr>
    <tr><td>Ad hoc report</td><td><wx:EditBox ID="eb_AdHocReportName" runat="server" ReadOnly="true" PopupRule="OnSelectAdHocReport" />
        <wx:Button ID="btnRunAdHocReport" runat="server" Text="Run" Rule="OnRunAdHocReport" /></td></tr>
    <tr><td>Report key</td><td><wx:EditBox ID="eb_AdHocReportKey" runat="server" ReadOnly="true" /></td></tr>
</table>
