<?xml version="1.0" encoding="utf-8"?>
<!-- CashRegister_ItemsList.xsl: the lines of a sale (CCashReg_Items.sSML: root/Item, Index the line's place in the sale) of the cash register and of a restaurant bill (RestBill); a row's click is Row;{Index}; bt_Click is made window.external by the caller -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
        <table id="Items" class="List" dir="rtl">
          <xsl:for-each select="*/*[*][1]">
            <tr class="Header">
              <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:for-each select="*/*[*]">
            <tr>
              <xsl:attribute name="id">Col0;<xsl:choose><xsl:when test="Index"><xsl:value-of select="Index" /></xsl:when><xsl:otherwise><xsl:value-of select="position()-1" /></xsl:otherwise></xsl:choose></xsl:attribute>
              <xsl:attribute name="onclick">bt_Click('Row;<xsl:choose><xsl:when test="Index"><xsl:value-of select="Index" /></xsl:when><xsl:otherwise><xsl:value-of select="position()-1" /></xsl:otherwise></xsl:choose>')</xsl:attribute>
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
