namespace CalvoNix
{
    /// <summary>Where a Z report is produced (EZInvoice CRptZ2.Fill, CData.sXmlRptZ).</summary>
    public enum eLocation_t { eMidaLia = 0 }
}
