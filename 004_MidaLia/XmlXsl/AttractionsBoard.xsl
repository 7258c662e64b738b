<?xml version="1.0" encoding="utf-8"?>
<!-- AttractionsBoard.xsl: the attractions board (MidaLia.AttractionsBoard: dtDate, iDeptId, Table per order with iItemId, iOrderId, iLineType,
     sFullName, iQty, iRoomStatus, bPaid). A row is Order;{iItemId};{iOrderId};{iLineType}; Prev, btToday, Next move the date. bt_Click is made
     window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <div class="Nav"><input type="button" id="Prev" value="&lt;" onclick="bt_Click(this.id)" /><input type="button" id="btToday" value="$Today$" onclick="bt_Click(this.id)" /><input type="button" id="Next" value="&gt;" onclick="bt_Click(this.id)" /></div>
        <div class="Title"><xsl:value-of select="*/dtDate" /></div>
        <table id="List" class="List">
          <xsl:for-each select="*/Table">
            <tr id="Order;{iItemId};{iOrderId};{iLineType}" onclick="bt_Click(this.id)">
              <td><xsl:value-of select="iOrderId" /></td>
              <td><xsl:value-of select="sFullName" /></td>
              <td><xsl:value-of select="iQty" /></td>
              <td><xsl:if test="bPaid = 'true'">$Paid$</xsl:if></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
