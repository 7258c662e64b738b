<?xml version="1.0" encoding="utf-8"?>
<!-- Marketing.xsl: the marketing connections (GarbeZa.Forms.Marketing: iClientId, Header per connection with iHeaderLineId, sFullName, sAdvertiser,
     iStatus, sDesc; Line per contact with iHeaderLineId, dtStatus, iStatus, dtNextStatus, sSummary). btNew opens a connection (btNew;0;desc);
     btAddLine;{iHeaderLineId} records a contact from the fields iStatus, dtNext, iNextStatus, sSummary. bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
        <script type="text/javascript">
          function V(id) { return document.getElementById(id).value; }
          function AddLine(iHeader) { bt_Click('btAddLine;' + iHeader + ';' + V('iStatus') + ';' + V('dtNext') + ';' + V('iNextStatus') + ';' + V('sSummary')); }
        </script>
      </head>
      <body dir="rtl">
        <div class="Buttons">
          <input type="text" id="sDesc" /><input type="button" id="btNew" value="$New$" onclick="bt_Click('btNew;0;' + V('sDesc'))" />
          <input type="text" id="iStatus" size="3" /><input type="text" id="dtNext" size="10" /><input type="text" id="iNextStatus" size="3" /><input type="text" id="sSummary" />
        </div>
        <table id="List" class="List">
          <xsl:for-each select="*/Header">
            <tr id="Header;{iHeaderLineId}">
              <td><xsl:value-of select="sFullName" /></td>
              <td><xsl:value-of select="sAdvertiser" /></td>
              <td><xsl:value-of select="sDesc" /></td>
              <td><xsl:value-of select="iStatus" /></td>
              <td><input type="button" id="btAddLine;{iHeaderLineId}" value="+" onclick="AddLine({iHeaderLineId})" /></td>
            </tr>
            <xsl:for-each select="../Line[iHeaderLineId = current()/iHeaderLineId]">
              <tr class="SubLine"><td></td><td><xsl:value-of select="dtStatus" /></td><td><xsl:value-of select="sSummary" /></td><td><xsl:value-of select="iStatus" /></td><td><xsl:value-of select="dtNextStatus" /></td></tr>
            </xsl:for-each>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
