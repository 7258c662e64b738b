<?xml version="1.0" encoding="utf-8"?>
<!-- CalendarRooms_HeaderCleanings.xsl: the head of the room board in Cleanings mode, from CRoomCalendar.GetXml_Header (NewDataSet: ePeriod, iMonth, iYear,
     SubItems/SubItem, RoomsGroup/RoomGroup, one Day per column with D, M, DATE, WD): the filter lists ddlSubItemId,
     ddlRoomsGroup, ddlPeriodMode with btFindSI, btFindRoomsGroup, btFilter, the guest column HeaderGuest
     and a cell HeaderDay;{DATE} per day; GDate shows GDateButtons (MoveToDate, btPeriodMode;n), btMore shows
     ActionBtns (btPrint, btUpdate, btIncreaseColWidth, btDecreaseColWidth). bt_Click, ddl_Change(this.id) and OnMouse_Over are made window.external by the caller. -->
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
      <input type="button" id="btFilter" class="btSmall" value="$Filter$" onclick="bt_Click(this.id)" />
      <input type="button" id="Prev" class="btSmall" value="&lt;" onclick="bt_Click(this.id)" />
      <input type="button" id="btToday" class="btSmall" value="$Today$" onclick="bt_Click(this.id)" />
      <input type="button" id="Next" class="btSmall" value="&gt;" onclick="bt_Click(this.id)" />
      <input type="button" id="GDate" class="btSmall" value="$Date$" onclick="bt_Click(this.id)" />
      <span id="GDateButtons" style="display:none">
        <input type="button" id="MoveToDate" class="btSmall" value="$Go to date$" onclick="bt_Click(this.id)" />
        <input type="button" id="btPeriodMode;2" class="btSmall" value="$Daily$" onclick="bt_Click(this.id)" />
        <input type="button" id="btPeriodMode;1" class="btSmall" value="$Weekly$" onclick="bt_Click(this.id)" />
        <input type="button" id="btPeriodMode;4" class="btSmall" value="$Two weeks$" onclick="bt_Click(this.id)" />
        <input type="button" id="btPeriodMode;0" class="btSmall" value="$Monthly$" onclick="bt_Click(this.id)" />
      </span>
      <input type="button" id="btMore" class="btSmall" value="..." onclick="bt_Click(this.id)" />
      <span id="ActionBtns" style="display:none">
        <input type="button" id="btPrint" class="btSmall" value="$Print$" onclick="bt_Click(this.id)" />
        <input type="button" id="btUpdate" class="btSmall" value="$Update$" onclick="bt_Click(this.id)" />
        <input type="button" id="btIncreaseColWidth" class="btSmall" value="+" onclick="bt_Click(this.id)" />
        <input type="button" id="btDecreaseColWidth" class="btSmall" value="-" onclick="bt_Click(this.id)" />
      </span>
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
