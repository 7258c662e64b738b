<?xml version="1.0" encoding="utf-8"?>
<!-- ResNightsPrice.xsl: the nights of one reservation line (Nights/Night with iIndex, dtDate, iAdults, iChilds, iInfants, cPrice)
     into the Content element of ResNightsPrice; night i has the ids ddlAdults;i, ddlChilds;i, ddlInfants;i, cPrice;i.
     Persons and price are left out when bHidePersonsAndPrice is 1; the price is read-only unless bChangePrice is 1.
     bt_Click( is made window.external by the form. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblNights" class="List" dir="rtl">
      <tr class="Header">
        <th>$Date$</th>
        <xsl:if test="not(/Nights/@bHidePersonsAndPrice = '1')">
          <th>$Adults$</th>
          <th>$Children$</th>
          <th>$Infants$</th>
          <th>$Price$</th>
        </xsl:if>
      </tr>
      <xsl:for-each select="Nights/Night">
        <tr>
          <td><xsl:value-of select="dtDate" /></td>
          <xsl:if test="not(/Nights/@bHidePersonsAndPrice = '1')">
            <td><input type="text" size="3" id="ddlAdults;{iIndex}" value="{iAdults}" /></td>
            <td><input type="text" size="3" id="ddlChilds;{iIndex}" value="{iChilds}" /></td>
            <td><input type="text" size="3" id="ddlInfants;{iIndex}" value="{iInfants}" /></td>
            <td>
              <xsl:choose>
                <xsl:when test="/Nights/@bChangePrice = '1'"><input type="text" size="8" id="cPrice;{iIndex}" value="{cPrice}" /></xsl:when>
                <xsl:otherwise><input type="text" size="8" id="cPrice;{iIndex}" value="{cPrice}" disabled="disabled" /></xsl:otherwise>
              </xsl:choose>
            </td>
          </xsl:if>
        </tr>
      </xsl:for-each>
    </table>
    <input type="button" id="btUpdate" value="$Update$" onclick="bt_Click(this.id)" />
    <input type="button" id="btReset" value="$Price list$" onclick="bt_Click(this.id)" />
    <input type="button" id="btCancel" value="$Cancel$" onclick="bt_Click(this.id)" />
  </xsl:template>
</xsl:stylesheet>
