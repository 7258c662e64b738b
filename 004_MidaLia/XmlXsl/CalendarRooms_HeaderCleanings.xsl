<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarRooms_HeaderCleanings.xsl: the head of the room board in Cleanings mode, from CRoomCalendar.GetXml_Header (NewDataSet: ePeriod, iMonth, iYear,
     SubItems/SubItem, RoomsGroup/RoomGroup, one Day per column with D, M, DATE, WD): the filter lists ddlSubItemId,
     ddlRoomsGroup, ddlPeriodMode, ddliRoomStatus with btFindSI, btFindRoomsGroup, btFilter, the guest column HeaderGuest
     and a cell HeaderDay;{DATE} per day. bt_Click, ddl_Change(this.id) and OnMouse_Over are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="divHeader" dir="rtl">
      <select id="ddlSubItemId" onchange="ddl_Change(this.id)">
        <option value="0">$All$</option>
        <xsl:for-each select="NewDataSet/SubItems/SubItem">
          <option value="{iSubItemId}"><xsl:value-of select="sSubItemName" /></option>
        </xsl:for-each>
      </select>
      <input type="button" id="btFindSI" class="btSmall" value="$Find$" onclick="bt_Click(this.id)" />
      <select id="ddlRoomsGroup" onchange="ddl_Change(this.id)">
        <option value="0">$All$</option>
        <xsl:for-each select="NewDataSet/RoomsGroup/RoomGroup">
          <option value="{iRoomGroup}"><xsl:value-of select="sRoomGroupName" /></option>
        </xsl:for-each>
      </select>
      <input type="button" id="btFindRoomsGroup" class="btSmall" value="$Find$" onclick="bt_Click(this.id)" />
      <select id="ddlPeriodMode" onchange="ddl_Change(this.id)">
        <option value="2">$Daily$</option>
        <option value="1">$Weekly$</option>
        <option value="4">$Two weeks$</option>
        <option value="0">$Monthly$</option>
      </select>
      <select id="ddliRoomStatus" onchange="ddl_Change(this.id)">
        <option value="-1">$All$</option>
      </select>
      <input type="button" id="btFilter" class="btSmall" value="$Filter$" onclick="bt_Click(this.id)" />
      <input type="button" id="Prev" class="btSmall" value="&lt;" onclick="bt_Click(this.id)" />
      <input type="button" id="btToday" class="btSmall" value="$Today$" onclick="bt_Click(this.id)" />
      <input type="button" id="Next" class="btSmall" value="&gt;" onclick="bt_Click(this.id)" />
    </div>
    <table id="tblHeader" class="Board" dir="rtl">
      <tr>
        <td id="HeaderGuest" class="RoomName">$Cleanings$</td>
        <xsl:for-each select="NewDataSet/Day">
          <td id="HeaderDay;{DATE}" class="Day" onmouseover="OnMouse_Over(this.id)"><xsl:value-of select="WD" /><br /><xsl:value-of select="D" /></td>
        </xsl:for-each>
      </tr>
    </table>
  </xsl:template>
</xsl:stylesheet>
