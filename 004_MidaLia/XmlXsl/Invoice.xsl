<?xml version="1.0" encoding="utf-8"?>
<!-- Invoice.xsl: invoice document: header fields and lines for GarbeZa.frmSimpleHtml: the fields of the root, then one table row per record and per line of a record -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <xsl:for-each select="*">
          <table id="Header" class="RptHeader">
            <xsl:for-each select="*[not(*)]">
              <tr><td class="Title"><xsl:value-of select="name()" /></td><td><xsl:value-of select="." /></td></tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
        <table id="Rpt" class="List" dir="rtl">
          <!-- the records and, under a record, its own (an invoice's lines and tenders); a header row where the kind changes -->
          <xsl:for-each select="*/*[*] | */*/*[*]">
            <xsl:if test="name() != name(preceding-sibling::*[*][1])">
              <tr class="Header">
                <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
              </tr>
            </xsl:if>
            <tr id="Row;{position()-1}">
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
