/*
 * A PdfPTable that is filled one cell at a time. Each NextCell or NextHeaderCell overload builds a
 * PdfPCell with the same base styling: ascender-aware text, vertical centering, and a fixed height
 * when a row height was given. The overloads differ in content (text, nested table or image),
 * border handling, font weight and size, and header shading. Fonts and the header color come from
 * EzPdfWriter's shared static properties. Cells fill the table left to right across the column
 * count set in the constructor, wrapping to a new row.
 */
using System;
using TorteLin.External.Services.SignDoc.Sign;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace TorteLin.External.Services.SignDoc.Sign
{
    public class EzPdfTable : PdfPTable
    {
        /// <summary>
        /// Taken once from EzPdfWriter.TextFont. This is the shared static instance, not a copy.
        /// </summary>
        readonly iTextSharp.text.Font _Font;
        readonly float _RowHeight;
        /// <summary>
        /// Pass -1 as RowHeight to let rows size to their content. RunDirection expects a PdfWriter
        /// run-direction constant.
        /// </summary>
        public EzPdfTable(int Cols, float RowHeight, int RunDirection)
            : base(Cols)
        {
            this._Font = EzPdfWriter.TextFont;
            this.RunDirection = RunDirection;
            this._RowHeight = RowHeight;
        }

        /// <summary>
        /// יוצר משבצת חדשה
        /// </summary>
        /// <param name="Text">טקסט המשבצת</param>
        /// <param name="Alignment">יישור המשבצת</param>
        /// <param name="Border">האם יהיה מסגרת</param>
        /// <param name="BoldFont">פונט מודגש</param>
        public void NextCell(String Text, int Alignment, Boolean Border, Boolean BoldFont)
        {
            // Bold cells get a new Font copied from the shared bold font. Plain cells reuse _Font.
            var Cell = new PdfPCell(new Phrase(Text, BoldFont ? new iTextSharp.text.Font(EzPdfWriter.TextBoldFont) : _Font));
            Cell.UseAscender = true;
            Cell.Border = Border ? Rectangle.BOX : Rectangle.NO_BORDER;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            // Any value above -1, including 0, fixes the height. With RowHeight 15, every cell is
            // 15 points tall whatever its content.
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextCell(String Text, int Alignment, Boolean Border)
        {
            // Same as the bold overload, but always uses the regular shared font.
            var Cell = new PdfPCell(new Phrase(Text, _Font));
            Cell.UseAscender = true;
            Cell.Border = Border ? Rectangle.BOX : Rectangle.NO_BORDER;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1) Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextCell(String Text, int Alignment, Boolean Border, Boolean BoldFont, int FontSize, IPdfPCellEvent Callback = null)
        {
            // Builds a font from DocFont at the requested size, so text size can differ from the
            // table's 11-point default.
            var Font = new iTextSharp.text.Font(EzPdfWriter.DocFont, FontSize, BoldFont ? iTextSharp.text.Font.BOLD : iTextSharp.text.Font.NORMAL);
            var Cell = new PdfPCell(new Phrase(Text, Font));
            Cell.UseAscender = true;
            Cell.Border = Border ? Rectangle.BOX : Rectangle.NO_BORDER;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1) Cell.FixedHeight = _RowHeight;
            if (Callback != null)
                Cell.CellEvent = Callback;
            AddCell(Cell);
        }

        public void NextCell(String Text, int Alignment)
        {
            // No border is set, so the cell keeps PdfPCell's default border.
            var Cell = new PdfPCell(new Phrase(Text, _Font));
            Cell.UseAscender = true;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1) Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextCell(EzPdfTable Table, int Alignment)
        {
            // Nests another EzPdfTable inside this cell. The inner table keeps its own column
            // count and run direction.
            var Cell = new PdfPCell(Table);
            Cell.UseAscender = true;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextHeaderCell(String Text, int Alignment)
        {
            // Header cells use the bold shared font on the light grey header background and keep
            // the default border.
            var Cell = new PdfPCell(new Phrase(Text, EzPdfWriter.TextBoldFont));
            Cell.UseAscender = true;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            Cell.BackgroundColor = EzPdfWriter.TableHeaderBackground;
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextHeaderCell(String Text, int Alignment, EzPdfWriter.BorderType Border)
        {
            var Cell = new PdfPCell(new Phrase(Text, EzPdfWriter.TextBoldFont));
            Cell.UseAscender = true;
            // The enum values match iText's border bits, so Top | Bottom (3) draws only the
            // horizontal edges and Box (15) draws all four.
            Cell.Border = (int)Border;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            Cell.BackgroundColor = EzPdfWriter.TableHeaderBackground;
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextCell(EzPdfTable Table, int Alignment, Boolean Border)
        {
            var Cell = new PdfPCell(Table);
            Cell.UseAscender = true;
            Cell.Border = Border ? Rectangle.BOX : Rectangle.NO_BORDER;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }

        public void NextCell(String File, int Alignment, Boolean Border, float Width, float Height)
        {
            // Loads the image from File, then shrinks it to fit Width by Height while keeping its
            // proportions. A 200 by 100 image fitted to 50 by 50 becomes 50 by 25.
            var Image = iTextSharp.text.Image.GetInstance(File);
            Image.ScaleToFit(Width, Height);
            var Cell = new PdfPCell(Image);
            Cell.UseAscender = true;
            Cell.Border = Border ? Rectangle.BOX : Rectangle.NO_BORDER;
            Cell.HorizontalAlignment = Alignment;
            Cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
            if (_RowHeight > -1)
                Cell.FixedHeight = _RowHeight;
            AddCell(Cell);
        }
    }
}
