<?xml version="1.0" encoding="utf-8"?>
<!-- CouponRecieving.xsl: the coupon lines of GarbeZa.Forms.CouponRecieving (CouponRecieving/Coupon with Row, iLineId, iLineCounter,
     iCouponId "item-tilde-coupon", sCouponNo, bCouponRecieved, sDesc, Qty, params; CouponTypes/CouponType value "item-tilde-coupon"), a row each:
     tbsLineType;n, bActive;n, ddliCouponId;n, tbsCouponNo;n, imgCouponCompany;n. bt_Click is made window.external by the form. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Default.css" />
      </head>
      <body>
        <table id="tblCoupons" class="List">
          <tr class="Header">
            <th></th>
            <th>$Description$</th>
            <th>$Qty$</th>
            <th>$Coupon$</th>
            <th>$CouponNo$</th>
            <th></th>
          </tr>
          <xsl:for-each select="CouponRecieving/Coupon">
            <tr>
              <td>
                <input type="checkbox" id="bActive;{@Row}" bCouponRecieved="False">
                  <xsl:if test="@bCouponRecieved = '1'">
                    <xsl:attribute name="bCouponRecieved">True</xsl:attribute>
                    <xsl:attribute name="checked">checked</xsl:attribute>
                    <xsl:attribute name="disabled">disabled</xsl:attribute>
                  </xsl:if>
                </input>
              </td>
              <td><span id="tbsLineType;{@Row}" iLineId="{@iLineId}" iLineCounter="{@iLineCounter}"><xsl:value-of select="@sDesc" /></span></td>
              <td><xsl:value-of select="@Qty" /></td>
              <td>
                <select id="ddliCouponId;{@Row}">
                  <xsl:if test="@bCouponRecieved = '1'"><xsl:attribute name="disabled">disabled</xsl:attribute></xsl:if>
                  <xsl:for-each select="/CouponRecieving/CouponTypes/CouponType[@value = current()/@iCouponId]">
                    <option value="{@value}" selected="selected"><xsl:value-of select="." /></option>
                  </xsl:for-each>
                  <xsl:for-each select="/CouponRecieving/CouponTypes/CouponType[@value != current()/@iCouponId]">
                    <option value="{@value}"><xsl:value-of select="." /></option>
                  </xsl:for-each>
                </select>
              </td>
              <td>
                <input type="text" id="tbsCouponNo;{@Row}" value="{@sCouponNo}">
                  <xsl:if test="@bCouponRecieved = '1'"><xsl:attribute name="disabled">disabled</xsl:attribute></xsl:if>
                </input>
              </td>
              <td>
                <xsl:if test="@params != ''">
                  <img id="imgCouponCompany;{@Row}" params="{@params}" src="Images/btMore.png" onclick="bt_Click(this.id)" style="cursor:pointer;" />
                </xsl:if>
              </td>
            </tr>
          </xsl:for-each>
        </table>
        <div id="lblRemark" style="color:red;"></div>
        <input type="button" id="btUpdate" value="$Update$" onclick="bt_Click(this.id)" />
        <input type="button" id="btCancel" value="$Cancel$" onclick="bt_Click(this.id)" />
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
