<?xml version="1.0" encoding="utf-8"?>
<!-- ActvAirPortBoard.xsl: today's coming activities as on an airport board (MidaLia.Forms.ActvAirPortBoard: dtDate, sNow, Table per activity
     with sStart, sEnd, sActivityDesc, sClientName, iRoomId, sWorkerName). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <div class="Title" id="lblNow"><xsl:value-of select="*/sNow" /></div>
        <table id="AirPort" class="List">
          <xsl:for-each select="*/Table">
            <tr id="Row;{position()-1}">
              <td><xsl:value-of select="sStart" /></td>
              <td><xsl:value-of select="sEnd" /></td>
              <td><xsl:value-of select="sActivityDesc" /></td>
              <td><xsl:value-of select="sClientName" /></td>
              <td><xsl:value-of select="iRoomId" /></td>
              <td><xsl:value-of select="sWorkerName" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
