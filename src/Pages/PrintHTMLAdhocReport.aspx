<%@ Page Language="C#" Inherits="Welririx.Core.Reporting.PrintHTMLAdhocReport" %>
<!DOCTYPE html>
<html>
<head>
    <title>Ad Hoc Report</title>
</head>
<body>
    <form id="frmDownload" runat="server">
    </form>
</body>
</html>
