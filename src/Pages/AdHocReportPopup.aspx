<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.AdHocReportPopup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Ad Hoc Reports</title>
</head>
<body>
    <form id="frmAdHocReportPopup" runat="server">
        <wx:Grid ID="sGrid" runat="server" Width="760" />
        <wx:Button ID="btnOk" runat="server" Text="OK" Rule="OnSelectAdHocReport" />
    </form>
</body>
</html>
