<?xml version="1.0" encoding="utf-8"?>
<!-- Activities_Matrix.xsl: the activities board of ActivityTimingView (SpaBoardXml: dtDate, XmlBoard/Rows/XmlRow with Header and
     Cols/XmlCol with Row, Col, ColSpan, Filled, Guest, TreatDesc, WorkerName, Desc, Clickable): one cell divBoardCell;{Row};{Col}
     per column (OnCellClick). bt_Click is made window.external by the caller. -->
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
    </table>
  </xsl:template>
</xsl:stylesheet>
