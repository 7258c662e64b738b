<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarRooms_2.xsl: the rooms of the room board, from CRoomCalendar.GetXml (NewDataSet: settings, ddlCleanType list,
     one Room per row with iRoomId, sName, sTitle, sCleanDesc and one Day per column with CellKey, sClientName): a cell per
     room and day with the id CellKey (Cell_Click; the page's InitContainers adds dragging), per room the clean type list ddlCleanType_{iRoomId},
     chkActiveClean_{iRoomId} and lbldCleanTime_{iRoomId}; the row of reservations without a room NoRmKey[n]; lblSumCleanTime
     and the reservation menu divResButtons (the buttons btReservationForm, btFrmClient, btRoomingList,
     btAddExtras, btGuestRegCard, btReservationFormPrn, btRoomHistory, btBlockRoom, btCheckOut, btCancelOrder; Cell1_Click1_OnScript of the page
     copies the clicked cell's reservation into it and shows it). bt_Click, Cell_Click and ddl_Change(this.id) are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="divResButtons" dir="rtl" style="display:none; position:absolute">
      <input type="button" id="btReservationForm" class="btSmall" value="$Reservation$" onclick="bt_Click(this.id)" />
      <input type="button" id="btFrmClient" class="btSmall" value="$Client$" onclick="bt_Click(this.id)" />
      <input type="button" id="btRoomingList" class="btSmall" value="$Rooming list$" onclick="bt_Click(this.id)" />
      <input type="button" id="btAddExtras" class="btSmall" value="$Extras$" onclick="bt_Click(this.id)" />
      <input type="button" id="btGuestRegCard" class="btSmall" value="$Registration card$" onclick="bt_Click(this.id)" />
      <input type="button" id="btReservationFormPrn" class="btSmall" value="$Print$" onclick="bt_Click(this.id)" />
      <input type="button" id="btRoomHistory" class="btSmall" value="$History$" onclick="bt_Click(this.id)" />
      <input type="button" id="btBlockRoom" class="btSmall" value="$Block$" onclick="bt_Click(this.id)" />
      <input type="button" id="btCheckOut" class="btSmall" value="$CheckOut$" onclick="bt_Click(this.id)" />
      <input type="button" id="btCancelOrder" class="btSmall" value="$Cancel reservation$" onclick="bt_Click(this.id)" />
    </div>
    <table id="tblRooms" class="Board" dir="rtl">
      <xsl:for-each select="NewDataSet/Room">
        <tr id="Room;{iRoomId}">
          <td class="RoomName" title="{sTitle}">
            <xsl:value-of select="sName" />
            <xsl:if test="/NewDataSet/bCleaningMode = '1' or /NewDataSet/bCleaningMode = 'True'">
              <input type="checkbox" id="chkActiveClean_{iRoomId}" onclick="bt_Click(this.id)" />
              <select id="ddlCleanType_{iRoomId}" onchange="ddl_Change(this.id)">
                <xsl:for-each select="/NewDataSet/ddlCleanType">
                  <option value="{iValue}"><xsl:value-of select="sValue" /></option>
                </xsl:for-each>
              </select>
              <span id="lbldCleanTime_{iRoomId}"></span>
            </xsl:if>
          </td>
          <xsl:for-each select="Day">
            <td id="{CellKey}" class="Cell" onclick="Cell_Click(this.id)"><xsl:value-of select="sClientName" /></td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
      <tr id="trNoRooms">
        <td class="RoomName">$Without room$</td>
        <xsl:for-each select="NewDataSet/Room[1]/Day">
          <td id="NoRmKey[{position()-1}]" class="Cell"></td>
        </xsl:for-each>
      </tr>
    </table>
    <div>$Total$: <span id="lblSumCleanTime"></span></div>
  </xsl:template>
</xsl:stylesheet>
