<?xml version="1.0" encoding="utf-8"?>
<!-- ActvTreatsList.xsl: the treatments of ActvTreatList (NewDataSet/Table with iCounter, iTreatId, sDesc) into its
     Content element, one checkbox chk;{iCounter} each; bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblTreats" class="List" dir="rtl">
      <xsl:for-each select="NewDataSet/Table">
        <tr>
          <td><input type="checkbox" id="chk;{iCounter}" value="{iTreatId}" onclick="bt_Click(this.id)" /></td>
          <td><xsl:value-of select="sDesc" /></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
