
/*
 * CPrinter's OpenPrinter only records the name and returns true. CRowPrinter sends each line as a
 * raw string through RawPrinterHelper.SendStringToPrinter under that name.
 */
namespace GarbeZa
{
    public abstract class CPrinter
    {
        public bool OpenPrinter(string sPrinterName)
        {
            _sPrinterName = sPrinterName;
            return true;
        }

        public abstract void PrintLine(string sLine);

        protected string _sPrinterName = "";

    } // CPrinter

    public class CRowPrinter : CPrinter
    {
        override public void PrintLine(string sLine)
        {
            RawPrinterHelper.SendStringToPrinter(_sPrinterName, sLine);
        }
    }
}
