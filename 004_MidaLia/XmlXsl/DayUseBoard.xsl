<?xml version="1.0" encoding="utf-8"?>
<!-- DayUseBoard.xsl: the day-use board (MidaLia.DayUseBoard: dtDate, Line per room with sDesc, iSubItemId, iRoomId and Cell per time slot
     with iHour, iMinutes, iColspan, bIsEmpty and, when taken, iItemId, iOrderId, sClientName, sStart, sEnd). A taken cell is Cell;{iItemId};{iOrderId},
     a free one NewDayUse;{iSubItemId};{iRoomId}; Prev, btToday, Next move the date. bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <div class="Nav"><input type="button" id="Prev" value="&lt;" onclick="bt_Click(this.id)" /><input type="button" id="btToday" value="$Today$" onclick="bt_Click(this.id)" /><input type="button" id="Next" value="&gt;" onclick="bt_Click(this.id)" /></div>
        <div class="Title"><xsl:value-of select="*/dtDate" /></div>
        <table id="Board" class="Board">
          <tr class="Header">
            <th></th>
            <xsl:for-each select="*/Line[1]/Cell"><th><xsl:value-of select="iHour" />:<xsl:value-of select="format-number(iMinutes, '00')" /></th></xsl:for-each>
          </tr>
          <xsl:for-each select="*/Line">
            <tr>
              <td class="RoomName"><xsl:value-of select="sDesc" /></td>
              <xsl:for-each select="Cell">
                <xsl:choose>
                  <xsl:when test="bIsEmpty = '1'">
                    <td class="Cell" id="NewDayUse;{../iSubItemId};{../iRoomId};{iHour}" onclick="bt_Click('NewDayUse;{../iSubItemId};{../iRoomId}')"></td>
                  </xsl:when>
                  <xsl:otherwise>
                    <td class="CellTaken" colspan="{iColspan}" id="Cell;{iItemId};{iOrderId}" onclick="bt_Click(this.id)"><xsl:value-of select="sClientName" /> <xsl:value-of select="sStart" />-<xsl:value-of select="sEnd" /></td>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
