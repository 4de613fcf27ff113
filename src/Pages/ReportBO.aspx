<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportBO" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Select Report Object</title>
</head>
<body>
    <form id="frmReportBO" runat="server">
        <wx:NavigationBar ID="NavigationBar" runat="server">
            <wx:Button ID="SelectButton" runat="server" Text="Select" Rule="OnTableSelect" />
        </wx:NavigationBar>
        <wx:TabPane ID="tpChooseBO" runat="server">
            <wx:TabPage ID="tpBasic" runat="server" Text="Basic" Rule="Rule_TabSwapBasic" />
            <wx:TabPage ID="tpAdvanced" runat="server" Text="Advanced" Rule="Rule_TabSwapAdvanced" />
        </wx:TabPane>
    </form>
</body>
</html>
