<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarRooms_2.xsl: the rooms of the room board, from CRoomCalendar.GetXml (NewDataSet: settings, ddlCleanType list,
     one Room per row with iRoomId, sName, sTitle, sCleanDesc and one Day per column with CellKey, sClientName): a cell per
     room and day with the id CellKey (Cell_Click; the page's InitContainers adds dragging), per room the clean type list ddlCleanType_{iRoomId},
     chkActiveClean_{iRoomId} and lbldCleanTime_{iRoomId}; the row of reservations without a room NoRmKey[n]; lblSumCleanTime
     and the reservation buttons area divResButtons. bt_Click, Cell_Click and ddl_Change(this.id) are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="divResButtons" dir="rtl"></div>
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
