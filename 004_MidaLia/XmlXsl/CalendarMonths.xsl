<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarMonths.xsl: months calendar of CItemCal (CMdb.xmlItemCalendarMonths) into its Calendar element; a click calls Item_Click(this), made window.external.Item_Click(this.id) by the caller -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
        <table id="tblMonths" class="List" dir="rtl">
          <xsl:for-each select="*/*[*][1]">
            <tr class="Header">
              <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:for-each select="*/*[*]">
            <tr id="Cell;{*[1]}" onclick="Item_Click(this)">
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
