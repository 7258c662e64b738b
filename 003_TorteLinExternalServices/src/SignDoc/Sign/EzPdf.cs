/*
 * Writes a PDF by placing text runs from right to left along a line, using a cursor that starts
 * near the top right and moves down by a fixed line height. Open must be called before RTL, Text
 * or CurrentPage, because those use the writer that Open creates. Save closes the document, which
 * finishes the file. Fonts are created lazily with a fallback chain, and the output path is fixed
 * the first time it is read.
 */
using TorteLin.External.Services.SignDoc.Sign;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Reflection;

namespace TorteLin.External.Services.SignDoc.Sign
{
    public class EzPdf
    {
        private PdfWriter _Writer;
        private string _File;
        private Font _Font;
        private BaseFont _DocumentFont;
        private Document _Document;
        /// <summary>
        /// The cursor starts at Y 800 and X 550. X shrinks as text is placed and is reset by
        /// NewLine.
        /// </summary>
        private float _CurrentY;
        private float _CurrentX;

        public EzPdf()
        {
            CurrentY = 800;
            CurrentX = StartX;
        }

        /// <summary>
        /// Creates the file at File's path with FileMode.Create, replacing any existing file of
        /// that name.
        /// </summary>
        public void Open()
        {
            _Document = new Document();
            _Writer = PdfWriter.GetInstance(_Document, new FileStream(File, FileMode.Create));
            _Document.Open();
        }

        public String File
        {
            get
            {
                // The name is chosen once per instance from the current tick count and placed next
                // to the executing assembly, for example GuestRegCard.638000000000000000.pdf.
                if (_File == null)
                {
                    var Dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var FileName = String.Format("GuestRegCard.{0}.pdf", DateTime.Now.Ticks);
                    _File = Path.Combine(Dir, FileName);
                }
                return _File;
            }
        }

        public Boolean RTL
        {
            // Needs Open first, because _Writer is null until then. It affects text placed after
            // it is set.
            set
            {
                if (value)
                    _Writer.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
                else
                    _Writer.RunDirection = PdfWriter.RUN_DIRECTION_LTR;
            }
        }

        public Font Font
        {
            get
            {
                // Built once at size 11 from DocumentFont. If that throws, the library's default
                // Font is used instead.
                if (_Font == null)
                {
                    try
                    {
                        _Font = new Font(DocumentFont, 11, Font.NORMAL);
                    }
                    catch
                    {
                        _Font = new Font();
                    }
                }
                return _Font;
            }
        }

        public BaseFont DocumentFont
        {
            get
            {
                // Tries DAVID.TTF, then Arial.TTF, from the system Fonts folder, and falls back to
                // the library's built-in default font if both fail.
                if (_DocumentFont == null)
                {
                    try
                    {
                        _DocumentFont = CreateFont(TtfDavidFile);
                    }
                    catch
                    {
                        try
                        {
                            _DocumentFont = CreateFont(TtfArialFile);
                        }
                        catch
                        {
                            _DocumentFont = BaseFont.CreateFont();
                        }
                    }
                }
                return _DocumentFont;
            }
        }

        string TtfDavidFile { get { return "DAVID.TTF"; } }
        string TtfArialFile { get { return "Arial.TTF"; } }

        BaseFont CreateFont(String Font)
        {
            // IDENTITY_H with embedding turned on lets any Unicode glyph in the TrueType font be
            // written and carried inside the PDF.
            return BaseFont.CreateFont(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts), Font),
                                        BaseFont.IDENTITY_H, true);
        }

        public String Text
        {
            set
            {
                // The column spans from x 0 to CurrentX and from y 0 up to CurrentY, so the text
                // is laid out in the area ending at the cursor.
                var Txt = new iTextSharp.text.pdf.ColumnText(_Writer.DirectContent);
                Txt.SetSimpleColumn(0, CurrentY, CurrentX, 0);
                Txt.RunDirection = _Writer.RunDirection;
                Txt.AddElement(new iTextSharp.text.Paragraph(value, Font));
                Txt.Go();
                // Moves the cursor left by the width used. At X 550, a run 60 points wide leaves X
                // at 490. Y is unchanged until NewLine is called.
                CurrentX -= Txt.FilledWidth;
            }
        }

        public void Save()
        {
            _Document.Close();
        }

        public void NewLine()
        {
            // Goes down one line and back to the right edge, for example from Y 800 to 785 with X
            // reset to 550.
            CurrentY -= LineHeight;
            CurrentX = StartX;
        }

        public float CurrentX
        {
            get { return _CurrentX; }
            set { _CurrentX = value; }
		}

        public float CurrentY
        {
            get { return _CurrentY; }
            set { _CurrentY = value; }
        }

        public float StartX
        {
            get { return 550; }
        }

        public float Space
        {
            // Inserts a gap before the next run. Setting 10 at X 490 moves the cursor to 480.
            set { CurrentX -= value; }
        }

        public float LineHeight
        {
            get { return 15; }
        }

        public int CurrentPage
        {
            // Needs Open first. The value comes from the writer's own page count.
            get { return _Writer.PageNumber; }
        }
   }
}
