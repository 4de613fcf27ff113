<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportCategory" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Public Report Category</title>
</head>
<body>
    <form id="RequestTypeCategory" runat="server">
        <wx:NavigationBar ID="NavigationBar1" runat="server">
            <wx:Button ID="btnSaveCategory" runat="server" Text="OK" Rule="OnSaveCategory" />
        </wx:NavigationBar>
        <wx:GroupBox ID="GroupBox1" runat="server" Text="Category">
            Category name <wx:EditBox ID="ebCatName" runat="server" Bind="ReportCategory.CategoryName" />
        </wx:GroupBox>
    </form>
</body>
</html>
