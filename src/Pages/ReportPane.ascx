<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportPane" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<wx:Splitter ID="splitter" runat="server">
    <wx:GroupBox ID="gbLeft" runat="server" Text="Reports">
        <wx:Tree ID="reportTree" runat="server" ExpandRule="PopulateNodeChildren" SelectRule="OnNodeSelected" CheckBoxes="false" />
    </wx:GroupBox>
    <wx:GroupBox ID="gbRight" runat="server" Text="Report">
        <wx:UserControlContainer ID="ucInfoContainer" runat="server" />
    </wx:GroupBox>
</wx:Splitter>
