/*
 * Collects text blocks and tables in order and then writes them all at once. Write lazily creates
 * an A4 document backed by a new file, adds every collected element, closes the document and
 * returns the file path. Fonts and the header color are static and lazily created, so all
 * instances in the process share them. The run direction defaults to right-to-left and is stamped
 * onto texts and tables as they are created.
 */
using TorteLin.External.Services.SignDoc.Sign;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TorteLin.External.Services.SignDoc.Sign
{
    public class EzPdfWriter : PdfWriter
    {
        /// <summary>
        /// Flag values that are cast straight to a cell's Border, so combinations such as Left |
        /// Right (12) are allowed.
        /// </summary>
        public enum BorderType
        {
            Borderless = 0,
            Top = 1,
            Bottom = 2,
            Left = 4,
            Right = 8,
            Box = Top | Bottom | Left | Right
        }

        /// <summary>
        /// Holds elements in insertion order. Write adds them to the document in exactly this
        /// order.
        /// </summary>
        List<IElement> _Elements;

        /// <summary>
        /// Static and created on first use, so every writer and table shares one instance.
        /// </summary>
        static BaseFont _DocFont;
        static Font _TextFont;
        static Font _TextBoldFont;

        Document _Document;
        String _file;

        static BaseColor _TableHeaderBackground;
        int _Dir;

        public EzPdfWriter()
        {
            RTL = true;
        }

        public EzPdfText Text
        {
            // Each read creates and appends a new EzPdfText, so writer.Text.Chunk = "a";
            // writer.Text.Chunk = "b"; yields two separate paragraphs.
            get
            {
                var eztext = new EzPdfText(TextFont, RunDirection);
                Elements.Add(eztext);
                return eztext;
            }
            set { Elements.Add(value); }
        }

        public EzPdfTable Table
        {
            // Set-only: each assignment appends the table, and assigning the same table twice adds
            // it twice.
            set { Elements.Add(value); }
        }

        List<IElement> Elements
        {
            get
            {
                if (_Elements == null) _Elements = new List<IElement>();
                return _Elements;
            }
            set { _Elements = value; }
        }

        public static BaseFont DocFont
        {
            get
            {
                if (_DocFont == null)
                {
                    try
                    {
                        _DocFont = BaseFont.CreateFont(
                            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts), TtfFile),
                            BaseFont.IDENTITY_H, true);
                    }
                    catch { }
                    // Reached with _DocFont still null only if DAVID.TTF failed. Arial.TTF is
                    // tried next, then the library's built-in default font.
                    if (_DocFont == null)
                    {
                        try
                        {
                            _DocFont = BaseFont.CreateFont(
                                Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts), "Arial.TTF"),
                                BaseFont.IDENTITY_H, true);
                        }
                        catch
                        {
                            _DocFont = BaseFont.CreateFont();
                        }
                    }
                }
                return _DocFont;
            }
        }

        static string TtfFile { get { return "DAVID.TTF"; } }

        public static iTextSharp.text.Font TextFont
        {
            get
            {
                if (_TextFont == null)
                {
                    try
                    {
                        // Regular 11-point text font from DocFont. The library's default Font is
                        // used if this throws.
                        _TextFont = new iTextSharp.text.Font(DocFont, 11, Font.NORMAL);
                    }
                    catch { }
                    if (_TextFont == null)
                    {
                        _TextFont = new Font();
                    }
                }
                return _TextFont;
            }
        }

        public static iTextSharp.text.Font TextBoldFont
        {
            get
            {
                if (_TextBoldFont == null)
                {
                    // Bold 11-point variant. Unlike TextFont, it has no fallback of its own and
                    // relies on DocFont having succeeded.
                    _TextBoldFont = new iTextSharp.text.Font(DocFont, 11, Font.BOLD);
                }
                return _TextBoldFont;
            }
        }

        /// <summary>
        /// Reading Document here creates the output file. Closing the document finishes writing it,
        /// and the returned path points to the completed PDF.
        /// </summary>
        public String Write()
        {
            Document.Open();
            Document.NewPage();
            foreach (var ele in Elements)
            {
                Document.Add(ele);
            }
            Document.Close();
            return File;
        }

        Document Document
        {
            get
            {
                if (_Document == null)
                {
                    // A4 page with 25-point left and right margins and 15-point top and bottom
                    // margins.
                    _Document = new Document(iTextSharp.text.PageSize.A4, 25f, 25f, 15f, 15f);
                    var FileStream = new FileStream(File, FileMode.Create);
                    // The writer returned by GetInstance is not kept. It stays attached to
                    // _Document and writes everything added to it into the file stream.
                    PdfWriter.GetInstance(_Document, FileStream);
                }
                return _Document;
            }
        }

        public String File
        {
            get
            {
                if (_file == null)
                {
                    var Dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Same naming scheme as EzPdf: the tick count is taken once per instance, and
                    // the file sits next to the executing assembly.
                    var FileName = String.Format("GuestRegCard.{0}.pdf", DateTime.Now.Ticks);
                    _file = Path.Combine(Dir, FileName);
                }
                return _file;
            }
        }

        public static int Left { get { return PdfPCell.ALIGN_LEFT; } }
        public static int Right { get { return PdfPCell.ALIGN_RIGHT; } }
        public static int Middle { get { return PdfPCell.ALIGN_CENTER; } }

        public static BaseColor TableHeaderBackground
        {
            get
            {
                if (_TableHeaderBackground == null)
                {
                    _TableHeaderBackground = new BaseColor(242, 242, 242);
                }
                return _TableHeaderBackground;
            }
        }

        /// <summary>
        /// The constructor sets this to true. Changing it later affects only texts and tables
        /// created afterwards.
        /// </summary>
        public Boolean RTL
        {
            set
            {
                if (value)
                    _Dir = PdfWriter.RUN_DIRECTION_RTL;
                else
                    _Dir = PdfWriter.RUN_DIRECTION_LTR;
            }
        }

        public int RunDirection { get { return _Dir; } }


        /// <summary>
        /// Appends to the writer passed in, not to this one, using this writer's run direction. The
        /// single blank 15-point cell in an 80%-wide table works as a vertical gap.
        /// </summary>
        public void Enter(EzPdfWriter Writer)
        {
            var EzTableResult = new EzPdfTable(1, 15, RunDirection);
            Writer.Table = EzTableResult;
            EzTableResult.WidthPercentage = 80;
            EzTableResult.NextCell(" ", Middle, false, true, 12, null);
        }
    }
}
