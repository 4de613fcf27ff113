<%-- Stand-in for the Welririx platform: the bind editor page (Welririx.Content.Editor.BindEditorApplet). Not the real product. --%>
<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head>
    <title>Select Properties</title>
</head>
<body>
    <form id="frmBindEditor" runat="server">
        <wx:NavigationBar ID="nbBindEditor" runat="server">
            <wx:Button ID="btnOk" runat="server" Text="OK" Rule="OnOk" />
            <wx:Button ID="btnCancel" runat="server" Text="Cancel" Rule="OnCancel" />
        </wx:NavigationBar>
        <wx:Label ID="lblMode" runat="server" Text="" />
        <wx:GroupBox ID="gbAddTo" runat="server" Text="Add to">
            <wx:CheckBox ID="cbToFilters" runat="server" Text="Add to filters" />
            <wx:CheckBox ID="cbToOutput" runat="server" Text="Add to output columns" />
        </wx:GroupBox>
        <wx:GroupBox ID="gbProperties" runat="server" Text="Properties">
            <wx:Tree ID="trProperties" runat="server" CheckBoxes="true" SelectRule="OnOk" />
        </wx:GroupBox>
    </form>
</body>
</html>
