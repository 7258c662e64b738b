<?xml version="1.0" encoding="utf-8"?>
<!-- MealsPlan.xsl: the meal plan of RoomMealPlan (root: MealsList/Meals with Meal, iMealIndex, iMealCode; Day with
     dtDate, sDayWeek, iIndex, Meal/bValue, iMealIndex) into its Content element: headers MealHeader;k, dates
     dtDate;i and checkboxes chkMeal;i;k. bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="tblMealsPlan" class="List" dir="rtl">
      <tr class="Header">
        <th>$Date$</th>
        <xsl:for-each select="root/MealsList/Meals">
          <th id="MealHeader;{iMealIndex}"><xsl:value-of select="Meal" /></th>
        </xsl:for-each>
      </tr>
      <xsl:for-each select="root/Day">
        <tr>
          <td id="dtDate;{iIndex}"><xsl:value-of select="dtDate" /> <xsl:value-of select="sDayWeek" /></td>
          <xsl:for-each select="Meal">
            <td>
              <input type="checkbox" id="chkMeal;{../iIndex};{iMealIndex}" onclick="bt_Click(this.id)">
                <xsl:if test="bValue = 'True' or bValue = '1' or bValue = 'true'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
              </input>
            </td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
