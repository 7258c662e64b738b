<?xml version="1.0" encoding="utf-8"?>
<!-- Activities_Matrix.xsl: activity timing board/list; bt_Click is made window.external by the caller -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
        <table id="Board" class="List" dir="rtl">
          <xsl:for-each select="*/*[*][1]">
            <tr class="Header">
              <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:for-each select="*/*[*]">
            <tr id="trSession;{position()-1}" onclick="bt_Click(this.id)">
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
