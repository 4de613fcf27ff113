<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportResult" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<table>
    <tr><td>Report name</td><td><wx:EditBox ID="ebReportName" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Run by</td><td><wx:EditBox ID="ebReportBy" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Run on</td><td><wx:EditBox ID="ebReportDate" runat="server" ReadOnly="true" /></td></tr>
</table>
<wx:Grid ID="gridResult" runat="server" Width="900" />
