<%-- Stand-in for the Welririx platform: the system popup search page (Welririx.Search.SystemPopupSearchApplet). Not the real product. --%>
<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Search</title>
</head>
<body>
    <form id="frmSystemPopupSearch" runat="server">
        <wx:NavigationBar ID="nbSearch" runat="server">
            <wx:Button ID="btnSelect" runat="server" Text="Select" Rule="OnSelect" />
            <wx:Button ID="btnCancel" runat="server" Text="Cancel" Rule="OnCancel" />
        </wx:NavigationBar>
        <wx:Grid ID="sGrid" runat="server" SelectRule="OnSelect" Width="560" />
    </form>
</body>
</html>
