<%@ Page Language="C#" Inherits="Welririx.Core.Reporting.PrintReport" %>
<%@ Register TagPrefix="CR" Namespace="CrystalDecisions.Web" Assembly="CrystalDecisions" %>
<!DOCTYPE html>
<html>
<head>
    <title>Print Report</title>
</head>
<body>
    <form id="frmPrintRpt" runat="server">
        <asp:Label ID="lblError" runat="server" Visible="false" ForeColor="Red" />
        <asp:HiddenField ID="hdnSessKey" runat="server" />
        <CR:CrystalReportViewer ID="crViewer" runat="server" />
    </form>
</body>
</html>
