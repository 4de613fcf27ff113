<%-- Stand-in for the Welririx platform's dashboard host ("My Welririx"): one item of the user's dashboard, an ad hoc report's grid. Not the real product. --%>
<%@ Page Language="C#" Inherits="Welririx.UI.Web.MyWelririxPage" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>My Welririx</title>
</head>
<body>
    <form id="frmMyWelririx" runat="server">
        <button type="submit" name="dashboard" value="refresh">Refresh</button>
        <wx:Grid ID="gdToDoList" runat="server" Width="600" />
    </form>
</body>
</html>
