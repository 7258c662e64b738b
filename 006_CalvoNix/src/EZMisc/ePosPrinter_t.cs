namespace EZMisc
{
    /// <summary>The kind of slip printer: a Windows printer, an OPOS device, or an ESC/POS (Epos) printer.</summary>
    public enum ePosPrinter_t
    {
        POSPrn = 0,
        OPOS = 1,
        Epos = 2
    }
    public enum eAlign_t
    {
        Right = 0,
        Left = 1,
        Center = 2
    }
    public enum ePosPrinterFontSize_t
    {
        normal = 0,
        Double = 1
    }
    public enum eCutPaper_t
    {
        eCP_FULL = 0,
        FullPartial = 1
    }
}
