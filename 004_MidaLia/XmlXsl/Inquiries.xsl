<?xml version="1.0" encoding="utf-8"?>
<!-- Inquiries.xsl: the contacts whose next action is due in the week (GarbeZa.Forms.Inquiries: dtStart, Table per contact with iHeaderLineId,
     iLineId, dtNextStatus, iNextStatus, sSummary, sFullName). Close;{iHeaderLineId} closes the inquiry; Prev, Next move a week. bt_Click is made
     window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <div class="Nav"><input type="button" id="Prev" value="&lt;" onclick="bt_Click(this.id)" /><span><xsl:value-of select="*/dtStart" /></span><input type="button" id="Next" value="&gt;" onclick="bt_Click(this.id)" /></div>
        <table id="List" class="List">
          <xsl:for-each select="*/Table">
            <tr id="Row;{position()-1}">
              <td><xsl:value-of select="dtNextStatus" /></td>
              <td><xsl:value-of select="sFullName" /></td>
              <td><xsl:value-of select="sSummary" /></td>
              <td><input type="button" id="Close;{iHeaderLineId}" value="$close$" onclick="bt_Click(this.id)" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
