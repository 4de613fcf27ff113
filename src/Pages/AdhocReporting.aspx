<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.AdhocReporting" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Ad Hoc Reporting</title>
</head>
<body>
    <form id="frmAdhocReporting" runat="server">
        <wx:NavigationBar ID="NavigationBar" runat="server">
            <wx:Button ID="btnSaveReport" runat="server" Text="Save" Rule="OnSaveButtonClicked" />
            <wx:Button ID="btnRunReport" runat="server" Text="Run" Rule="OnRunReport" />
            <wx:Button ID="btnPrintResult" runat="server" Text="Print" Rule="OnPrintReport" />
        </wx:NavigationBar>
        <wx:TabPane ID="tpMain" runat="server">
            <wx:TabPage ID="tpReport" runat="server" Text="Report" Rule="Rule_TabSwapReport" />
            <wx:TabPage ID="tpResult" runat="server" Text="Result" Rule="Rule_TabSwapResult" />
        </wx:TabPane>
    </form>
</body>
</html>
