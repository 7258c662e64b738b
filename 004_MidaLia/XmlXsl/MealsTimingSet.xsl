<?xml version="1.0" encoding="utf-8"?>
<!-- MealsTimingSet.xsl: the meal timing lines of MealsTimingSet (NewDataSet/Line with iIndex, dtDate, sDay, iAdults, iChilds)
     into its Content element; row a has the ids chk;a, lblDate;a, lblWeekDay;a, btDate;a, ddliAdults;a, ddliChilds;a, ddliSeat;a.
     The form fills the dropdowns; bt_Click( is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblMealsTiming" class="List" dir="rtl">
      <tr class="Header">
        <th><input type="checkbox" id="chkAll" onclick="bt_Click(this.id)" /></th>
        <th>$Date$</th>
        <th>$Day$</th>
        <th>$Adults$</th>
        <th>$Children$</th>
        <th>$Seat$</th>
      </tr>
      <xsl:for-each select="NewDataSet/Line">
        <tr>
          <td><input type="checkbox" id="chk;{iIndex}" onclick="bt_Click(this.id)" /></td>
          <td><span id="lblDate;{iIndex}"><xsl:value-of select="dtDate" /></span>
            <input type="button" class="btSmall" id="btDate;{iIndex}" value="..." onclick="bt_Click(this.id)" /></td>
          <td><span id="lblWeekDay;{iIndex}"><xsl:value-of select="sDay" /></span></td>
          <td><select id="ddliAdults;{iIndex}" onchange="bt_Click(this.id)"></select></td>
          <td><select id="ddliChilds;{iIndex}" onchange="bt_Click(this.id)"></select></td>
          <td><select id="ddliSeat;{iIndex}" onchange="bt_Click(this.id)"></select></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
