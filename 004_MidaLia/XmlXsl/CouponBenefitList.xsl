<?xml version="1.0" encoding="utf-8"?>
<!-- CouponBenefitList.xsl: the benefits of a coupon (Benefits/Items/XslItem with Item, Business, Name, Qty, Barcode, PosBarcode,
     Expiry, Check, serialized by the Select*Coupon forms) into their List element, one checkbox check;n each (Finish reads the
     first checked). bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblBenefits" class="List" dir="rtl">
      <tr class="Header">
        <th></th>
        <th>$Business$</th>
        <th>$Name$</th>
        <th>$Qty$</th>
        <th>$Barcode$</th>
        <th>$Expiry$</th>
      </tr>
      <xsl:for-each select="*/Items/XslItem">
        <tr>
          <td>
            <input type="checkbox" id="check;{position()-1}" onclick="bt_Click(this.id)">
              <xsl:if test="Check = '1'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
            </input>
          </td>
          <td><xsl:value-of select="Business" /></td>
          <td><xsl:value-of select="Name" /></td>
          <td><xsl:value-of select="Qty" /></td>
          <td><xsl:value-of select="Barcode" /></td>
          <td><xsl:value-of select="Expiry" /></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
