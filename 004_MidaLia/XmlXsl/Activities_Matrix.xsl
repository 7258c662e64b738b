<?xml version="1.0" encoding="utf-8"?>
<!-- Activities_Matrix.xsl: the activities board of ActivityTimingView (SpaBoardXml: dtDate, XmlBoard/Rows/XmlRow with Header and
     Cols/XmlCol with Row, Col, ColSpan, Filled, Guest, TreatDesc, WorkerName, Desc, Clickable): one cell divBoardCell;{Row};{Col}
     per column (OnCellClick). bt_Click is made window.external by the caller.
     The activities board (MidaLia.ActivitiesBoard: NewDataSet with the header root (Hour: a day, its columns the board's cells; Day: the week's columns), and Board/Activity with sDesc
     and lstLines/CActvBoardLine/lstActvBoardCells cells, a booked one Order;{iItemId};{iOrderId}; the month: root/Week/Day with the day's counts). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="Board" class="Board" dir="rtl">
      <xsl:for-each select="*/XmlBoard/Rows/XmlRow">
        <tr>
          <td class="RoomName"><xsl:value-of select="Header" /></td>
          <xsl:for-each select="Cols/XmlCol">
            <td colspan="{ColSpan}" class="Cell">
              <div id="divBoardCell;{Row};{Col}" onclick="bt_Click(this.id)">
                <xsl:choose>
                  <xsl:when test="Filled = 'true'"><xsl:value-of select="Guest" /> <xsl:value-of select="TreatDesc" /> <xsl:value-of select="WorkerName" /></xsl:when>
                  <xsl:otherwise><xsl:value-of select="Header" /><xsl:value-of select="Desc" /></xsl:otherwise>
                </xsl:choose>
              </div>
            </td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
      <xsl:if test="*/Board">
        <tr class="Header">
          <th></th>
          <xsl:if test="*/root/Hour">
            <xsl:for-each select="(*/Board/Activity/lstLines/CActvBoardLine)[1]/lstActvBoardCells/*"><th><xsl:value-of select="iHour" />:<xsl:value-of select="format-number(iMinutes, '00')" /></th></xsl:for-each>
          </xsl:if>
          <xsl:for-each select="*/root/Day"><th><xsl:value-of select="D" /><xsl:text> </xsl:text><xsl:value-of select="WD[1]" /></th></xsl:for-each>
        </tr>
      </xsl:if>
      <xsl:for-each select="*/Board/Activity/lstLines/CActvBoardLine">
        <tr>
          <td class="RoomName"><xsl:value-of select="../../sDesc" /></td>
          <xsl:for-each select="lstActvBoardCells/*[bSkipThisCellOnXmlCreate != '1']">
            <td colspan="{iColspan}" class="Cell">
              <xsl:if test="iOrderId != '0'">
                <div id="Order;{iItemId};{iOrderId}" class="CellTaken" onclick="bt_Click(this.id)"><xsl:value-of select="sClientName" /><xsl:text> </xsl:text><xsl:value-of select="sExtraDesc" /><xsl:text> </xsl:text><xsl:value-of select="sTreatDesc" /><xsl:text> </xsl:text><xsl:value-of select="sWorkerName" /></div>
              </xsl:if>
            </td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
      <xsl:for-each select="*/root/Week">
        <tr>
          <xsl:for-each select="Day">
            <td class="Cell">
              <xsl:if test="bThisMonth = '1'"><xsl:value-of select="iDay" />: <xsl:value-of select="iOrdersCount" />/<xsl:value-of select="iPersons" /> (<xsl:value-of select="iOrdersCount_Q" />/<xsl:value-of select="iPersons_Q" />, <xsl:value-of select="iOrdersCount_WL" />/<xsl:value-of select="iPersons_WL" />)</xsl:if>
            </td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
