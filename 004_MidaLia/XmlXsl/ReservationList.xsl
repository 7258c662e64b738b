<?xml version="1.0" encoding="utf-8"?>
<!-- ReservationList.xsl: reservations found by FindRoom (NewDataSet/Table rows); a click calls ReservationList_Click(this), made window.external.bt_Click(this.id) by the caller.
     The day's list of GarbeZa.CData.xmlReservationList (frmReservations, Reception: root with dtDate, iDisplayMode and Item with SubItem/Reservation and
     Reception/Reservation): iDisplayMode 1 lists the reservations per sub-item, 0 the Reception list; a row is Order;{iItemId};{iOrderId};{iLineType}. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div>
      <xsl:choose>
        <xsl:when test="root/Item">
          <div class="Title"><xsl:value-of select="root/dtDate" /></div>
          <table id="List" class="List" dir="rtl">
            <tr class="Header"><th>$Order$</th><th>$Client$</th><th>$RoomType$</th><th>$Room$</th><th>$Night$</th><th>$Persons$</th></tr>
            <xsl:choose>
              <xsl:when test="root/iDisplayMode = '1'">
                <xsl:for-each select="root/Item/SubItem">
                  <tr class="Header"><td colspan="6"><xsl:value-of select="../sItemName" /> - <xsl:value-of select="sSubItemName" /> (<xsl:value-of select="iVacancy" />/<xsl:value-of select="iQty" />)</td></tr>
                  <xsl:apply-templates select="Reservation" />
                </xsl:for-each>
              </xsl:when>
              <xsl:otherwise>
                <xsl:apply-templates select="root/Item/Reception/Reservation" />
              </xsl:otherwise>
            </xsl:choose>
          </table>
        </xsl:when>
        <xsl:otherwise>
          <table id="List" class="List" dir="rtl">
            <xsl:for-each select="*/*[*][1]">
              <tr class="Header">
                <xsl:for-each select="*[not(*)]"><th><xsl:value-of select="name()" /></th></xsl:for-each>
              </tr>
            </xsl:for-each>
            <xsl:for-each select="*/*[*]">
              <tr id="{*[1]}" onclick="ReservationList_Click(this)">
                <xsl:for-each select="*[not(*)]"><td><xsl:value-of select="." /></td></xsl:for-each>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:otherwise>
      </xsl:choose>
    </div>
  </xsl:template>
  <!-- one reservation of the day; the persons are the Reception line's of the same reservation line -->
  <xsl:template match="Reservation">
    <tr id="Order;{iItemId};{iOrderId};{iLineType}" onclick="ReservationList_Click(this)">
      <td><xsl:value-of select="iShortOrderId" /></td>
      <td><xsl:value-of select="sUserName" /></td>
      <td><xsl:value-of select="ancestor::Item/Reception/Reservation[iReservationsLineId = current()/iReservationsLineId]/sSubItemName" /></td>
      <td><xsl:value-of select="sRoomName" /></td>
      <td><xsl:value-of select="iNight + 1" />/<xsl:value-of select="iNights" /></td>
      <td><xsl:value-of select="sum(ancestor::Item/Reception/Reservation[iReservationsLineId = current()/iReservationsLineId]/*[self::iAdults or self::iChilds])" /></td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
