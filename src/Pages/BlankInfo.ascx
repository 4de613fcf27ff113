<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.BlankInfo" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<wx:GroupBox ID="noInfoGroup" runat="server" Text="Ad Hoc Reports">
    Select a report in the tree, or create one from the menu of a report folder.
</wx:GroupBox>
