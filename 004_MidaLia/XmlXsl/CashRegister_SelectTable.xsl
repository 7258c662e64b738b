<?xml version="1.0" encoding="utf-8"?>
<!-- CashRegister_SelectTable.xsl: the tables of the restaurant (Restaurant.GetXml: NewDataSet/Table with iTableId, sTableName,
     iDiners, bSelected, sMinutes, sRoomName, sWaiterName ...) into its Content element, a button btTable;{iTableId} each.
     bt_Click, ddl_Change(this.id) and OnMouse_Over are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="divTables" dir="rtl">
      <xsl:for-each select="NewDataSet/Table">
        <div id="btTable;{iTableId}" onclick="bt_Click(this.id)" onmouseover="OnMouse_Over(this.id)" style="float:right; width:110px; height:70px; margin:4px; border:1px solid #888888; cursor:pointer;">
          <xsl:if test="bSelected = '1'"><xsl:attribute name="class">btTouchSmall_Selected</xsl:attribute></xsl:if>
          <xsl:if test="bSelected != '1'"><xsl:attribute name="class">btTouchSmall</xsl:attribute></xsl:if>
          <b><xsl:value-of select="sTableName" /></b><br />
          <xsl:if test="iDiners &gt; 0"><xsl:value-of select="iDiners" /> | <xsl:value-of select="sMinutes" /><br /></xsl:if>
          <xsl:value-of select="sRoomName" /> <xsl:value-of select="sWaiterName" />
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
