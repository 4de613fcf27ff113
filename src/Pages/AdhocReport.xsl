<?xml version="1.0" encoding="utf-8"?>
<!-- HTML print of an ad hoc report: turns the AdhocReportResults XML (ReportName, ReportBy,
     ColumnTitleRowNumber, ColumnTitle1..n, ReportItem with ADHOCRPTROWNUM and ADHOCRPTCOL1..n) into a page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no" />

  <xsl:template match="/AdhocReportResults">
    <xsl:variable name="titles" select="*[starts-with(local-name(), 'ColumnTitle') and local-name() != 'ColumnTitleRowNumber']" />
    <html>
      <head>
        <title><xsl:value-of select="ReportName" /></title>
        <style type="text/css">
          body { font-family: sans-serif; font-size: 10pt; }
          table { border-collapse: collapse; }
          th, td { border: 1px solid #999; padding: 2px 6px; text-align: left; vertical-align: top; }
          th { background: #ddd; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="ReportName" /></h1>
        <p>Report by: <xsl:value-of select="ReportBy" /></p>
        <table>
          <tr>
            <th><xsl:value-of select="ColumnTitleRowNumber" /></th>
            <xsl:choose>
              <!-- one header cell per data column, with the title of the same number -->
              <xsl:when test="ReportItem">
                <xsl:for-each select="ReportItem[1]/*[starts-with(local-name(), 'ADHOCRPTCOL')]">
                  <th><xsl:value-of select="$titles[substring-after(local-name(), 'ColumnTitle') = substring-after(local-name(current()), 'ADHOCRPTCOL')]" /></th>
                </xsl:for-each>
              </xsl:when>
              <xsl:otherwise>
                <xsl:for-each select="$titles">
                  <th><xsl:value-of select="." /></th>
                </xsl:for-each>
              </xsl:otherwise>
            </xsl:choose>
          </tr>
          <xsl:for-each select="ReportItem">
            <tr>
              <td><xsl:value-of select="ADHOCRPTROWNUM" /></td>
              <xsl:for-each select="*[starts-with(local-name(), 'ADHOCRPTCOL')]">
                <td><xsl:value-of select="." /></td>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
