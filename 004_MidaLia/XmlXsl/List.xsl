<?xml version="1.0" encoding="utf-8"?>
<!-- List.xsl: rows of a DataSet for GarbeZa.frmList; a click calls bt_Click("Row;n") -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <table id="List" class="List" dir="rtl">
          <xsl:for-each select="*/*[*][1]">
            <tr class="Header">
              <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:for-each select="*/*[*]">
            <tr id="Row;{position()-1}" onclick="window.external.bt_Click(this.id)">
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
