<%-- Stand-in for the Welririx platform's dashboard host ("My Welririx"): the preferences of one dashboard item. Not the real product. --%>
<%@ Page Language="C#" Inherits="Welririx.UI.Web.MyWelririxPrefsPage" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>My Welririx: preferences</title>
</head>
<body>
    <form id="frmMyWelririxPrefs" runat="server">
        <wx:UserControlContainer ID="UserControlContainer1" runat="server" />
        <button type="submit" name="dashboard" value="ok">OK</button>
    </form>
</body>
</html>
