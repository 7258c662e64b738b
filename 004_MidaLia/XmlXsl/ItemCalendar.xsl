<?xml version="1.0" encoding="utf-8"?>
<!-- ItemCalendar.xsl: a month calendar of CItemCal (root: dtDate, iMonth, iYear, week/DayWeek with dtShort, iVacancy, bHoliday) into its Calendar element; a day is the cell Cell;{dtShort}; a click calls Item_Click(this), made window.external.Item_Click(this.id) by the caller -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
        <table id="tblCalendar" class="Board" dir="rtl">
          <tr>
            <td><input type="button" class="btSmall" id="Prev" value="&lt;" onclick="bt_Click(this.id)" /></td>
            <td colspan="5" class="Day"><xsl:value-of select="root/iMonth" />/<xsl:value-of select="root/iYear" /></td>
            <td><input type="button" class="btSmall" id="Next" value="&gt;" onclick="bt_Click(this.id)" /></td>
          </tr>
          <xsl:for-each select="root/week">
            <tr>
              <xsl:for-each select="DayWeek">
                <td id="Cell;{dtShort}" class="Cell" onclick="Item_Click(this)"><xsl:value-of select="substring-before(dtShort, '/')" /><br /><xsl:value-of select="iVacancy" /></td>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
