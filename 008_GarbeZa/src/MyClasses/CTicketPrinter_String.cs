/*
 * Holds one text item to print on a ticket, with its start position, font, size, direction,
 * boldness and color defaults.
 */
namespace GarbeZa.MyClasses
{
    public class CTicketPrinter_String
    {
        public string sText = "";
        public int iXStart = 5;
        public int iYStart = 5;
        public string sFontName = "Courier New";
        public int iFontSize = 15;
        public EldeTro.eDir_t eDirection = EldeTro.eDir_t.ltr;
        public bool bBold;
        public System.Drawing.Color Clr = System.Drawing.Color.Black;
    }
}
