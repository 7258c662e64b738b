<?xml version="1.0" encoding="utf-8"?>
<!-- ActivityTiming_ListNewWorkers.xsl: the pending activities list of the activities board (SpaTimings/Timings/Activity with DateAsString,
     StartTimeAsString, Guest, Treat/Desc, Therapist/Name, Qty, Remark): a row trSession;{DateAsString} each (OnListRowClick goes to
     that day). bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <table id="List" class="List" dir="rtl">
      <xsl:for-each select="*/Timings/Activity">
        <tr id="trSession;{DateAsString}" onclick="bt_Click(this.id)">
          <td><xsl:value-of select="substring(DateAsString, 1, 2)" />/<xsl:value-of select="substring(DateAsString, 3, 2)" /></td>
          <td><xsl:value-of select="StartTimeAsString" /></td>
          <td><xsl:value-of select="Guest" /></td>
          <td><xsl:value-of select="Treat/Desc" /></td>
          <td><xsl:value-of select="Therapist/Name" /></td>
          <td><xsl:value-of select="Qty" /></td>
          <td><xsl:value-of select="Remark" /></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
