<?xml version="1.0" encoding="utf-8"?>
<!-- CouponBenefitClient.xsl: the client of a coupon (BenefitClient/Rows/ClientRow with Name, Value, serialized by SelectCoupon)
     into its Client element. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblClient" class="RptHeader" dir="rtl">
      <xsl:for-each select="*/Rows/ClientRow">
        <tr>
          <td class="Title"><xsl:value-of select="Name" /></td>
          <td><xsl:value-of select="Value" /></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
