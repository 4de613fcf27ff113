<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.CategoryLookup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Category Popup</title>
</head>
<body>
    <form id="RequestTypeSearch" runat="server">
        <wx:NavigationBar ID="nbNavigationBar" runat="server">
            <wx:Button ID="btnSelectCategory" runat="server" Text="OK" Rule="OnSelectCategory" />
        </wx:NavigationBar>
        <wx:GroupBox ID="gbCategory" runat="server" Text="Report categories">
            <wx:Tree ID="trCategoryTree" runat="server" ExpandRule="LoadChildNodes" CheckBoxes="false" />
        </wx:GroupBox>
    </form>
</body>
</html>
