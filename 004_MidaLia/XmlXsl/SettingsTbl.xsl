<?xml version="1.0" encoding="utf-8"?>
<!-- SettingsTbl.xsl: a settings screen's rows (GarbeZa.Forms.CSettingsPage: MidaLia.Forms.frmTblSettings and the other settings screens): one row of inputs per record, id "row;column", a change calls window.external.txt_Change(id, value); btDelete;row and the screen's buttons call window.external.bt_Click(id) -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/NewDataSet">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <h3 id="sTitle"><xsl:value-of select="sTitle" /></h3>
        <table id="Rpt" class="List" dir="rtl">
          <tr class="Header">
            <xsl:for-each select="Col"><th><xsl:value-of select="sCaption" /></th></xsl:for-each>
            <xsl:if test="bDelete=1"><th /></xsl:if>
          </tr>
          <xsl:for-each select="Row">
            <tr>
              <xsl:for-each select="Cell">
                <td>
                  <xsl:choose>
                    <xsl:when test="bReadOnly=1"><span id="{../iRow};{sCol}"><xsl:value-of select="sValue" /></span></xsl:when>
                    <xsl:when test="bCheck=1">
                      <input type="checkbox" id="{../iRow};{sCol}" onclick="window.external.txt_Change(this.id, this.checked ? 'True' : 'False')">
                        <xsl:if test="sValue='True'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
                      </input>
                    </xsl:when>
                    <xsl:otherwise><input type="text" id="{../iRow};{sCol}" value="{sValue}" onchange="window.external.txt_Change(this.id, this.value)" /></xsl:otherwise>
                  </xsl:choose>
                </td>
              </xsl:for-each>
              <xsl:if test="../bDelete=1"><td><input type="button" id="btDelete;{iRow}" value="X" onclick="window.external.bt_Click(this.id)" /></td></xsl:if>
            </tr>
          </xsl:for-each>
        </table>
        <div class="Buttons">
          <xsl:for-each select="Button"><input type="button" id="{sId}" value="{sCaption}" onclick="window.external.bt_Click(this.id)" /></xsl:for-each>
          <span id="lblResult"><xsl:value-of select="sResult" /></span>
        </div>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
