<?xml version="1.0" encoding="utf-8"?>
<!-- Selection.xsl: the options of SelectionForm (Selection.Xml: NewDataSet with sCaption, Header/Col/sValue and Section/Line/Col
     with iLine, sValue) into its Content element: one radio button named options with value iLine per line (Opted reads the
     checked one), then btOpt and btCancel. bt_Click( is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div class="Title"><xsl:value-of select="NewDataSet/sCaption" /></div>
    <table id="tblSelection" class="List" dir="rtl">
      <tr class="Header">
        <th></th>
        <xsl:for-each select="NewDataSet/Header/Col"><th><xsl:value-of select="sValue" /></th></xsl:for-each>
      </tr>
      <xsl:for-each select="NewDataSet/Section/Line">
        <tr>
          <td><input type="radio" name="options" id="opt;{Col[1]/iLine}" value="{Col[1]/iLine}" /></td>
          <xsl:for-each select="Col"><td><xsl:value-of select="sValue" disable-output-escaping="yes" /></td></xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
    <input type="button" class="btSmall" id="btOpt" value="$OK$" onclick="bt_Click(this.id)" />
    <input type="button" class="btSmall" id="btCancel" value="$Cancel$" onclick="bt_Click(this.id)" />
  </xsl:template>
</xsl:stylesheet>
