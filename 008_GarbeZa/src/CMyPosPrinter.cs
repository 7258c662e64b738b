/*
 * Lays out receipt lines as fixed-width text and, in simulation, collects them as XML instead of
 * printing them. CPosPrintLine holds one line's fields, and its sText getter arranges them by
 * eLineType, text direction and line width. CMyPosPrinterSimulator turns each printed line into a
 * Line element with its bold, size and centring flags. Claim starts a fresh document, and Release
 * shows it as HTML through an XSL sheet. Callers therefore use Claim, then any number of print
 * calls, then Release.
 */
namespace GarbeZa
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Xsl;
    using System.Windows.Forms;

    using EZdb;
    using CalvoNix;

    using Microsoft.PointOfService;
    using EZMisc;
    using EldeTro;

    public class CPosPrintLine : BCPosPrintLine
    {
        /// <summary>
        /// The character width every sText layout is fitted to; the constructor sets it.
        /// </summary>
        int _iLineLength = 32;
        /// <summary>
        /// Set through the sText setter and used only by the default layout, and only when it is
        /// not empty.
        /// </summary>
        string _sText = "";
        public ePosPrinterFontSize_t eFontSize = ePosPrinterFontSize_t.normal;

        public string sDesc;
        public string sDesc2;
        public string sCurrencySymbol;
        /// <summary>
        /// Shown in ItemsList lines only when it is greater than 1.
        /// </summary>
        public short iQty;
        public Decimal cUnitPrice = 0;
        public Decimal cPrice = 0;
        /// <summary>
        /// A percentage; when it is above zero, ItemsList appends it to the description.
        /// </summary>
        public Decimal cDiscount = 0;
        public eDir_t eDir;
        public eAlign_t eAlign;
        public bool bBold = false ;
        public int iLineLength
        {
            set { _iLineLength = value; }
            get { return _iLineLength; }
        }
        public eLineType_t eLineType = eLineType_t.Reg;
        public CPosPrintLine(int iLineLength) 
        { 
            _iLineLength=iLineLength;
        }
        public string sText
        {
            get
            {
                string sRc = "";
                string sP, sP2;
                switch (eLineType)
                {                    
                    case eLineType_t.ItemsList:
                        // The price uses N2 with group separators, padded to 9 and followed by the
                        // currency symbol, so 12.5 with "$" gives "    12.50$" (10 characters).
                        sP = cPrice.ToString("N2").PadLeft(9, System.Convert.ToChar(" "));
                        sP += sCurrencySymbol;

                        string sQty;
                        string sLineDesc = sDesc;
                        sQty = sP2 = "";
                        // With iQty 2 this gives " 2X " in ltr and " X2 " in rtl, which is 4
                        // characters either way.
                        if (iQty > 1)
                        {
                            if (eDir == EldeTro.eDir_t.ltr )
                            {
                                sQty = " " + iQty.ToString() + "X ";
                            }
                            else
                            {
                                sQty = " X" + iQty.ToString() + " ";
                            }
                        }
                        // A discount of 10 becomes " -10%" because ".00" is dropped, but 12.5
                        // stays " -12.50%".
                        if (cDiscount > 0)
                        {
                            // The discount suffix is added to a local copy of sDesc.
                            sLineDesc = sLineDesc + " -" + cDiscount.ToString("N2").Replace(".00", "") + "%";
                        }
                        // A description longer than the free space minus 2 is cut to the free
                        // space minus 1. With width 32, a 10-character price and no quantity, a
                        // 25-character description is cut to 21.
                        if (sLineDesc.Length > _iLineLength - sP.Length - sQty.Length - 2)
                        {
                            sLineDesc = sLineDesc.Substring(0, _iLineLength - sP.Length - sQty.Length - 1);
                        }
                        // The padding makes the line one character short of the width. With width
                        // 32, price 10, quantity 4 and "Coffee": 6+4+10+2 < 32, so 11 spaces give
                        // a 31-character line. A description cut to 21 characters gets no padding.
                        if (sLineDesc.Length + sQty.Length + sP.Length + 2 < _iLineLength)
                        {
                            sP2 = new string(' ', _iLineLength - (sLineDesc.Length + sQty.Length + sP.Length + 1));
                        }
                        // In ltr the price comes first and the description last; rtl reverses the
                        // order.
                        if (eDir == EldeTro.eDir_t.ltr )
                        {
                            sRc = sP + sP2 + sQty + sLineDesc;
                        }
                        else
                        {
                            sRc = sLineDesc + sQty + sP2 + sP;
                        }
                        break;
                    case eLineType_t.TotalList:
                        sP2 = sP = "";
                        // The amount is sDesc2, or cPrice when only the price was set (the invoice totals).
                        string sAmount = sDesc2 ?? cPrice.ToString("N2");
                        // The 9-wide amount is right-aligned in ltr and left-aligned in rtl, and a
                        // longer amount is not cut. With width 32, "Total" and "45.00" get 18
                        // spaces and exactly 32 characters.
                        if (eDir == EldeTro.eDir_t.ltr )
                        {
                            sP = sAmount.PadLeft(9, System.Convert.ToChar(" "));
                        }
                        else
                        {
                            sP = sAmount.PadRight(9, System.Convert.ToChar(" "));
                        }
                        // No padding is added if sDesc plus the 9-character field fills the line.
                        sP2 = new string(' ', Math.Max(0, _iLineLength - sDesc.Length - sP.Length));
                        if (eDir == EldeTro.eDir_t.ltr )
                        {
                            sRc = sP + sP2 + sDesc;
                        }
                        else
                        {
                            sRc = sDesc + sP2 + sP;
                        }
                        break;
                    case eLineType_t.ItemsListHeader:
                        // The label and its value at the two ends of the line.
                        sP = sDesc2 ?? "";
                        // At least one space separates the two parts, even when together they
                        // exceed the width.
                        sP2 = new string(' ', Math.Max(1, _iLineLength - sDesc.Length - sP.Length));
                        sRc = eDir == EldeTro.eDir_t.ltr ? sP + sP2 + sDesc : sDesc + sP2 + sP;
                        break;
                    case eLineType_t.DescColonValue:
                        // The two parts swap ends with the direction, and the result is neither
                        // padded nor cut to iLineLength.
                        if (eDir == EldeTro.eDir_t.ltr )
                        {
                            sRc = sDesc2 + " :" + sDesc;
                        }
                        else
                        {
                            sRc = sDesc + ": " + sDesc2;
                        }
                        break;
                    case eLineType_t.TwoColumns:
                        // The width is split into a 15-character column for sDesc (at most 14
                        // characters plus the colon) and iLineLength - 15 for sDesc2; with width
                        // 40 that is 15 and 25. The getter writes the padded values back into the
                        // public sDesc and sDesc2 fields, so a second read works on already
                        // formatted values.
                        if (eDir == EldeTro.eDir_t.ltr )
                        {
                            {
                                sDesc2 = sDesc2.Trim().PadLeft(iLineLength - 15, System.Convert.ToChar(" "));
                            }

                            sDesc = ":" + (sDesc.Trim().Length > 14 ? sDesc.Trim().Substring(0, 14) : sDesc.Trim());

                            {
                                sDesc = sDesc.Trim().PadLeft(15, System.Convert.ToChar(" "));
                            }
                            sRc = sDesc2 + sDesc;
                        }
                        else
                        {
                            {
                                sDesc2 = sDesc2.Trim().PadLeft(iLineLength - 15, System.Convert.ToChar(" "));
                            }
                            // In rtl the colon follows sDesc and the column is padded on the
                            // right, so sDesc starts the line.
                            sDesc = (sDesc.Trim().Length > 14 ? sDesc.Trim().Substring(0, 14) : sDesc.Trim()) + ":";
                            {
                                sDesc = sDesc.PadRight(15, System.Convert.ToChar(" "));
                            }
                            sRc = sDesc + sDesc2;
                        }
                        break;
                    default:
                        // Any other line type prints the text set through sText, or sDesc when
                        // that text is empty.
                        sRc = _sText.Length == 0 ? sDesc : _sText;
                        break;
                }
                return sRc;
            }
            set 
            {
                _sText = value;
            }
        }
    }
    public class CMyPosPrinterSimulator : BCMyPosPrinter
    {

        /// <summary>
        /// Created once in the constructor and inserted again by every Claim.
        /// </summary>
        System.Xml.XmlDeclaration xmlDeclaration;
        /// <summary>
        /// Scratch nodes reused by _PrintLine for each element; RootNode is the only one that lasts
        /// across calls, as the parent of every Line.
        /// </summary>
        System.Xml.XmlElement Node;
        System.Xml.XmlElement LineNode;
        System.Xml.XmlElement RootNode;
        System.Xml.XmlText Nodetxt;

        CInfoToken _Token;
        CMdb _mdb;
        /// <summary>
        /// Holds the last XML handed to the viewer by Release.
        /// </summary>
        string _sXML = "";

        /// <summary>
        /// One document per simulator, which Claim clears and rebuilds.
        /// </summary>
        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
        public CMyPosPrinterSimulator(eAlign_t a_eAlign, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            _eAlign = a_eAlign;

        }
        public override bool PrintLine(BCPosPrintLine Line)
        {
            // Here only eFontSize Double counts as double size, while the _PrintLine overload
            // taking a font size treats any size other than normal as double. The casts make any
            // other BCPosPrintLine type throw InvalidCastException.
            return _PrintLine(((CPosPrintLine)Line).sText, ((CPosPrintLine)Line).bBold, ((CPosPrintLine)Line).eFontSize == ePosPrinterFontSize_t.Double, ((CPosPrintLine)Line).eAlign == eAlign_t.Center);
        }
        /// <summary>
        /// Claim must come before any PrintLine, because it creates RootNode. Calling it again
        /// starts a new document.
        /// </summary>
        public override bool Claim(string sPosLogicalName, int iCharacterSet, int iLeftOffset)
        {
            _sPosLogicalName = sPosLogicalName;
            _iCharacterSet = iCharacterSet;
            _iLeftOffset = iLeftOffset;

            // RootNode is created before RemoveAll and is not yet attached, so clearing the
            // document leaves it intact.
            RootNode = xmlDoc.CreateElement("root");

            xmlDoc.RemoveAll();
            // After RemoveAll, DocumentElement is null, so InsertBefore appends the declaration
            // and the root then follows it.
            xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(RootNode);
            return true;
        }
        public override bool Claim(string sPosLogicalName, int iWidth, int iHeight, int iStartX, int iStartY, bool bLandscape)
        {
            // The page-mode claim is not simulated and reports failure.
            return false;
        }
        public override int[] GetCharacterSetList()
        {
            return null;
        }
        public override int GetCharacterSet()
        {
            return 0;
        }
        public override bool Release()
        {
            // Renders the collected lines through PosPrinterSimulator.xsl for the token's language
            // in a form shown without blocking. The document is not cleared here.
            var frmBoard = new frmSimpleHtml(_Token
            ){
                sTitle = "",
                sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "PosPrinterSimulator.xsl")
            };
            _sXML = xmlDoc.OuterXml;

            frmBoard.sXML = _sXML;
            frmBoard.eType = eSimpleHtml_t.Choose;
            frmBoard.LoadHtml(500, 360, _mdb);
            frmBoard.bIsNotDialog = true;
            frmBoard.eType = eSimpleHtml_t.Choose;
            frmBoard.Show();

            return true;

        }
        public override int iRecLineChars()
        {
            // The simulated receipt width, fixed at 40 characters.
            return 40;
        }

        public override bool PrintLine_Simple(string sText)
        {
            return _PrintLine(sText, false, false, false);
        }
        public override bool PrintLine_Bold(string sText)
        {
            return _PrintLine(sText, true, false, false);
        }
        public override bool PrintLine_BoldDoubleSize(string sText)
        {
            // Bold, double size and centred together.
            return _PrintLine(sText, true, true, true);
        }
        #region _PrintFuncs
        #region _PrintLine
        public override bool _PrintLine(string sText, bool bBold, ePosPrinterFontSize_t ePosPrinterFontSize, bool bCenter)
        {
            return _PrintLine(sText, bBold, ePosPrinterFontSize != ePosPrinterFontSize_t.normal, bCenter);
        }
        public override bool _PrintLine(string sText, bool bBold, bool bDoubleSize, bool bCenter)
        {
            // Each call adds one Line with sText, bBold, bDoubleSize and bCenter children, with
            // the flags written as "1" or "0". For example, PrintLine_Bold("Total") gives Total,
            // 1, 0, 0.
            LineNode = xmlDoc.CreateElement("Line");
            RootNode.AppendChild(LineNode);
            Node = xmlDoc.CreateElement("sText");
            Nodetxt = xmlDoc.CreateTextNode(sText.Replace(" ", " "));
        
            Node.AppendChild(Nodetxt);
            LineNode.AppendChild(Node);

            Node = xmlDoc.CreateElement("bBold");
            Nodetxt = xmlDoc.CreateTextNode(bBold ? "1" : "0");
            Node.AppendChild(Nodetxt);
            LineNode.AppendChild(Node);

            Node = xmlDoc.CreateElement("bDoubleSize");
            Nodetxt = xmlDoc.CreateTextNode(bDoubleSize ? "1" : "0");
            Node.AppendChild(Nodetxt);
            LineNode.AppendChild(Node);

            Node = xmlDoc.CreateElement("bCenter");
            Nodetxt = xmlDoc.CreateTextNode(bCenter ? "1" : "0");
            Node.AppendChild(Nodetxt);
            LineNode.AppendChild(Node);

            return true;
        }
        #endregion _PrintLine
        #region Print_Text
        /// <summary>
        /// Cutting paper and feeding lines have no effect in the simulation.
        /// </summary>
        public override void CutPaper(eCutPaper_t eCutPaper) { }
        public override void FeedLines(int iLinesCount) { } 
        #endregion Print_Text
        #endregion _PrintFuncs
    }
}
