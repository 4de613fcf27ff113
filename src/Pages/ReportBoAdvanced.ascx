<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.Core.Reporting.ReportBoAdvanced" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<wx:Tree ID="trProdFamily" runat="server" ExpandRule="PopulateNodeChildren" CheckBoxes="false" />
