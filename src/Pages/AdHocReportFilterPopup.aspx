<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.AdHocReportFilterPopup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Ad Hoc Report Filters</title>
</head>
<body>
    <form id="frmAdHocReportFilterPopup" runat="server">
        <wx:Grid ID="sGrid" runat="server" Width="760" />
        <wx:Button ID="btnOk" runat="server" Text="OK" Rule="OnSelectFilter" />
    </form>
</body>
</html>
