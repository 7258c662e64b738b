<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarRooms_NonRoom.xsl: reservations without a room (CalendarRooms.GetNonRoomXml: NewDataSet/Room with Day cells)
     into divNonRoom; a cell click calls NonRoomCell_Click(this.id), made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="divNonRoom" dir="rtl">
      <table id="tblNonRoom" class="Board">
        <xsl:for-each select="NewDataSet/Room">
          <tr>
            <td class="RoomName"><xsl:value-of select="sName" /></td>
            <xsl:for-each select="Day">
              <td id="NonRoom;{../iItemId};{position()-1}" class="Cell" onclick="NonRoomCell_Click(this.id)"><xsl:value-of select="iOrderId" /></td>
            </xsl:for-each>
          </tr>
        </xsl:for-each>
      </table>
    </div>
  </xsl:template>
</xsl:stylesheet>
