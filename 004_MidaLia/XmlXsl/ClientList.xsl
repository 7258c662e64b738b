<?xml version="1.0" encoding="utf-8"?>
<!-- ClientList.xsl: clients found by CClientList (DataSet rows with iItemId, iClientId ...) into its Content element; a click calls ClientList_Click(this), made window.external.ClientList_Click(this.id) by the caller; MarkClient marks the row in imgMark;{iItemId};{iClientId} -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
        <table id="List" class="List" dir="rtl">
          <xsl:for-each select="*/*[*][1]">
            <tr class="Header">
              <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:for-each select="*/*[*]">
            <tr id="{iItemId};{iClientId}" onclick="ClientList_Click(this)">
              <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
              <td><span id="imgMark;{iItemId};{iClientId}"></span></td>
            </tr>
          </xsl:for-each>
        </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
