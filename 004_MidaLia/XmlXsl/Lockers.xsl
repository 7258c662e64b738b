<?xml version="1.0" encoding="utf-8"?>
<!-- Lockers.xsl: the lockers of a range (MidaLia.frmLockers: iSelected, sLockerMaintenance, sCardNoMaintenance and Table per locker with iIndex,
     sLocker, sStatus). A locker is Locker;{iIndex}; the actions Action;0 (card with locker), Action;1 (card without locker), Action;2 (activate),
     Action;3 (deactivate). bt_Click is made window.external by the caller. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <link rel="stylesheet" type="text/css" href="Css\Hotel.css" />
      </head>
      <body dir="rtl">
        <table id="Lockers" class="List">
          <xsl:for-each select="*/Table">
            <tr id="Locker;{iIndex}" onclick="bt_Click(this.id)">
              <xsl:if test="iIndex = ../iSelected"><xsl:attribute name="class">Selected</xsl:attribute></xsl:if>
              <td><xsl:value-of select="sLocker" /></td>
              <td><xsl:value-of select="sStatus" /></td>
            </tr>
          </xsl:for-each>
        </table>
        <div class="Buttons">
          <input type="button" id="Action;0" value="$Card$" onclick="bt_Click(this.id)" />
          <input type="button" id="Action;1" value="$Card without locker$" onclick="bt_Click(this.id)" />
          <input type="button" id="Action;2" value="$Activate$" onclick="bt_Click(this.id)" />
          <input type="button" id="Action;3" value="$Deactivate$" onclick="bt_Click(this.id)" />
          <span id="lblMaintenance"><xsl:value-of select="*/sLockerMaintenance" /> / <xsl:value-of select="*/sCardNoMaintenance" /></span>
        </div>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
