<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportBoBasic" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<wx:Grid ID="gridBasicBO" runat="server" Width="400" />
