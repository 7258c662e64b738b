namespace EldeTro
{
    /// <summary>
    /// Bit numbers (not masks) of ItemExtrasPriceList.iFlag that have no BCExtra property; the
    /// flag is tested as iFlag &amp; 2^value. Bits 1-9, 13 and 14 are taken.
    /// </summary>
    public enum ePriceListFlag
    {
        ToNextDay = 10
    }
}
