<?xml version="1.0" encoding="utf-8"?>
<!-- BoardBaseSeats.xsl: meal seatings of BoardBaseSeats (NewDataSet: iRooms, Line, Rooms/Line with iIndex, Total/Meal/Seat)
     into its Content element: per room and meal (1..3) a list ddliSeat_{room};{meal}, for more than one room an
     all-rooms list ddliSeat;{meal}, and the occupancy of each seating Total{meal};{seat}.
     ddl_Change( is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="Meal" mode="options">
    <xsl:for-each select="Seat">
      <option value="{iIndex}"><xsl:value-of select="sStartTime" /></option>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="/">
    <table id="tblSeats" class="List" dir="rtl">
      <tr class="Header">
        <th>$Room$</th>
        <th>$Breakfast$</th>
        <th>$Lunch$</th>
        <th>$Dinner$</th>
      </tr>
      <xsl:if test="NewDataSet/iRooms &gt; 1">
        <tr>
          <td>$All rooms$</td>
          <td><select id="ddliSeat;1" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 1]" mode="options" /></select></td>
          <td><select id="ddliSeat;2" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 2]" mode="options" /></select></td>
          <td><select id="ddliSeat;3" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 3]" mode="options" /></select></td>
        </tr>
      </xsl:if>
      <xsl:for-each select="NewDataSet/Rooms/Line">
        <tr>
          <td><xsl:value-of select="iSerialNo" /> (<xsl:value-of select="iAdults" />+<xsl:value-of select="iChilds" />)</td>
          <td><select id="ddliSeat_{iIndex};1" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 1]" mode="options" /></select></td>
          <td><select id="ddliSeat_{iIndex};2" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 2]" mode="options" /></select></td>
          <td><select id="ddliSeat_{iIndex};3" onchange="ddl_Change(this.id)"><option value="0"></option><xsl:apply-templates select="/NewDataSet/Total/Meal[iMeal = 3]" mode="options" /></select></td>
        </tr>
      </xsl:for-each>
    </table>
    <table id="tblTotals" class="List" dir="rtl">
      <xsl:for-each select="NewDataSet/Total/Meal[Seat]">
        <xsl:for-each select="Seat">
          <tr>
            <td><xsl:value-of select="sStartTime" /></td>
            <td id="Total{../iMeal};{iIndex}"><xsl:value-of select="iOcc" />/<xsl:value-of select="iMaxQty" /></td>
          </tr>
        </xsl:for-each>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
