<?xml version="1.0" encoding="utf-8"?>
<!-- WorkersSchedulerBoard.xsl: a worker's week by time slots (MidaLia.WorkersSchedulerBoard: a header root with dtStart, Workers (iWorkerId, sName)
     and Hour (iHour, iMinutes); a board root with Table per day: dtDate and Hour per slot with bIsEmpty, iColspan, iLineId). ddlWorkers calls
     ddl_Change("ddlWorkers;iWorkerId"); Prev, btToday, Next move the week. bt_Click and ddl_Change are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <div class="Nav"><input type="button" id="Prev" value="&lt;" onclick="bt_Click(this.id)" /><input type="button" id="btToday" value="$Today$" onclick="bt_Click(this.id)" /><input type="button" id="Next" value="&gt;" onclick="bt_Click(this.id)" />
          <select id="ddlWorkers" onchange="ddl_Change('ddlWorkers;' + this.value)">
            <option value="0"></option>
            <xsl:for-each select="*/root/Workers"><option value="{iWorkerId}"><xsl:value-of select="sName" /></option></xsl:for-each>
          </select>
        </div>
        <table id="Board" class="Board">
          <tr class="Header">
            <th></th>
            <xsl:for-each select="*/root[1]/Hour"><th><xsl:value-of select="iHour" />:<xsl:value-of select="format-number(iMinutes, '00')" /></th></xsl:for-each>
          </tr>
          <xsl:for-each select="*/root/Table">
            <tr id="Day;{position()-1}">
              <td class="RoomName"><xsl:value-of select="dtDate" /></td>
              <xsl:for-each select="Hour">
                <xsl:choose>
                  <xsl:when test="bIsEmpty = '1'"><td class="Cell"></td></xsl:when>
                  <xsl:otherwise><td class="CellTaken" colspan="{iColspan}" id="Line;{iLineId}"></td></xsl:otherwise>
                </xsl:choose>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
