<?xml version="1.0" encoding="utf-8"?>
<!-- RoomingList.xsl: the rooming list of an order (CRoomingList.sXML: root with iOrderType, bShowPrices, iOrderId, SubItemsList/SubItem,
     RoomsList/Room and one Bulk per date range with iBulk, dtStart, dtCheckOut and Room lines with iLineIndex, iSubItemId,
     sRoomName, sClientName, iAdults, iChilds, iInfants, iBoardBase, cUnitPrice, cPrice, bBlock, iNoVat, sRemark, sOperationRemark) into the Content element of RoomingList.
     Per bulk b: BulkHeader;b, the filters tbsClientNameFilter;b, tbsAdultsFilter;b, tbsChildsFilter;b, ddliFilterRoomId;b,
     ddliFilterSubItemId;b, btMealsPlan;b and the totals lbliTotalRows;b, lbliTotalAdults;b, lbliTotalChilds;b, lbliTotalInfants;b,
     lblcTotalPrice;b; per line b;n: ddlSubItemId, ddlAdults, ddlChilds, ddlInfants, ddliBoardBase, ddlRoomId, tbcUnitPrice, tbcPrice,
     tbcDiscount, bStaff, btSeats, btNightPrice, lbl, tbsClientName, bBlock, bNoVat, btRemark, btOperationRemark and the cell tdddlRoomId. RoomingList puts its sort field in place of SortByNumder_1 / SortByText_1 (in a _tmp copy). bt_Click, Dbl_Click,
     ddl_Change(this.id) and ddl_Click(this.id) are made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <div id="tdlblOrderId"><xsl:value-of select="root/iOrderId" /></div>
    <xsl:for-each select="root/Bulk">
      <table id="BulkHeader;{iBulk}" class="List" dir="rtl">
        <tr class="Header">
          <th colspan="9"><xsl:value-of select="dtStart" /> - <xsl:value-of select="dtCheckOut" />
            <img id="btMealsPlan;{iBulk}" src="Images/btMeter.png" title="$Meals plan$" onclick="bt_Click(this.id)" /></th>
        </tr>
        <tr>
          <td><select id="ddliFilterSubItemId;{iBulk}" onchange="ddl_Change(this.id)"><option value="0"></option>
            <xsl:for-each select="/root/SubItemsList/SubItem"><option value="{iSubItemId}"><xsl:value-of select="sName" /></option></xsl:for-each></select></td>
          <td><select id="ddliFilterRoomId;{iBulk}" onchange="ddl_Change(this.id)"><option value="0"></option>
            <xsl:for-each select="/root/RoomsList/Room"><option value="{iRoomId}"><xsl:value-of select="sRoomName" /></option></xsl:for-each></select></td>
          <td><input type="text" size="12" id="tbsClientNameFilter;{iBulk}" onblur="OnBlur(this.id, this.value)" ondblclick="Dbl_Click(this.id)" /></td>
          <td><input type="text" size="2" id="tbsAdultsFilter;{iBulk}" onblur="OnBlur(this.id, this.value)" ondblclick="Dbl_Click(this.id)" /></td>
          <td><input type="text" size="2" id="tbsChildsFilter;{iBulk}" onblur="OnBlur(this.id, this.value)" ondblclick="Dbl_Click(this.id)" /></td>
          <td colspan="4"></td>
        </tr>
        <xsl:for-each select="Room">
          <xsl:sort select="SortByNumder_1" data-type="number" />
          <xsl:sort select="SortByText_1" />
          <tr ondblclick="Dbl_Click(this.id)" id="tr;{../iBulk};{iLineIndex}">
            <td><select id="ddlSubItemId;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)">
              <xsl:for-each select="/root/SubItemsList/SubItem"><option value="{iSubItemId}"><xsl:value-of select="sName" /></option></xsl:for-each></select></td>
            <td id="tdddlRoomId;{../iBulk};{iLineIndex}"><span id="lbl;{../iBulk};{iLineIndex}"></span>
              <select id="ddlRoomId;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)"><option value="{iRoomId}"><xsl:value-of select="sRoomName" /></option></select></td>
            <td><input type="text" size="12" id="tbsClientName;{../iBulk};{iLineIndex}" value="{sClientName}" onblur="OnBlur(this.id, this.value)" />
              <input type="checkbox" id="bBlock;{../iBulk};{iLineIndex}" onclick="bt_Click(this.id)">
                <xsl:if test="bBlock = '1'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
              </input></td>
            <td><select id="ddlAdults;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)"><option value="{iAdults}"><xsl:value-of select="iAdults" /></option></select></td>
            <td><select id="ddlChilds;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)"><option value="{iChilds}"><xsl:value-of select="iChilds" /></option></select></td>
            <td><select id="ddlInfants;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)"><option value="{iInfants}"><xsl:value-of select="iInfants" /></option></select></td>
            <td><select id="ddliBoardBase;{../iBulk};{iLineIndex}" onchange="ddl_Change(this.id)"><option value="{iBoardBase}"><xsl:value-of select="iBoardBase" /></option></select></td>
            <td><input type="text" size="6" id="tbcUnitPrice;{../iBulk};{iLineIndex}" value="{cUnitPrice}" onblur="OnBlur(this.id, this.value)" />
              <input type="text" size="6" id="tbcPrice;{../iBulk};{iLineIndex}" value="{cPrice}" /></td>
            <td><input type="text" size="4" id="tbcDiscount;{../iBulk};{iLineIndex}" value="{cDiscount}" onblur="OnBlur(this.id, this.value)" />
              <input type="checkbox" id="bStaff;{../iBulk};{iLineIndex}" onclick="bt_Click(this.id)">
                <xsl:if test="bStaff = '1' or bStaff = 'True'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
              </input>
              <input type="button" class="btSmall" id="btSeats;{../iBulk};{iLineIndex}" value="$Seats$" onclick="bt_Click(this.id)" />
              <input type="button" class="btSmall" id="btNightPrice;{../iBulk};{iLineIndex}" value="..." onclick="bt_Click(this.id)" />
              <input type="checkbox" id="bNoVat;{../iBulk};{iLineIndex}" title="$No VAT$" onclick="bt_Click(this.id)">
                <xsl:if test="iNoVat = '1'"><xsl:attribute name="checked">checked</xsl:attribute></xsl:if>
              </input>
              <img id="btRemark;{../iBulk};{iLineIndex}" sRemark="{sRemark}" title="{sRemark}" onclick="bt_Click(this.id)">
                <xsl:attribute name="src"><xsl:choose><xsl:when test="iRemarkLen &gt; 0">Images/btMoreOrange.png</xsl:when><xsl:otherwise>Images/btMore.png</xsl:otherwise></xsl:choose></xsl:attribute>
              </img>
              <img id="btOperationRemark;{../iBulk};{iLineIndex}" sRemark="{sOperationRemark}" title="{sOperationRemark}" onclick="bt_Click(this.id)">
                <xsl:attribute name="src"><xsl:choose><xsl:when test="iOperationRemarkLen &gt; 0">Images/btMoreOrange.png</xsl:when><xsl:otherwise>Images/btMore.png</xsl:otherwise></xsl:choose></xsl:attribute>
              </img></td>
          </tr>
        </xsl:for-each>
        <tr class="Header">
          <td><span id="lbliTotalRows;{iBulk}"><xsl:value-of select="count(Room)" /></span></td>
          <td colspan="2"></td>
          <td><span id="lbliTotalAdults;{iBulk}"><xsl:value-of select="sum(Room/iAdults)" /></span></td>
          <td><span id="lbliTotalChilds;{iBulk}"><xsl:value-of select="sum(Room/iChilds)" /></span></td>
          <td><span id="lbliTotalInfants;{iBulk}"><xsl:value-of select="sum(Room/iInfants)" /></span></td>
          <td></td>
          <td><span id="lblcTotalPrice;{iBulk}"></span></td>
          <td></td>
        </tr>
      </table>
    </xsl:for-each>
    <div>$Total$: <span id="lbliTotalRows;-1"><xsl:value-of select="count(root/Bulk/Room)" /></span></div>
  </xsl:template>
</xsl:stylesheet>
