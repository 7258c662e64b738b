/*
 * A Paragraph that wraps each text chunk in its own one-column borderless table, so each chunk
 * gets the run direction given at construction.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;

namespace TorteLin.External.Services.SignDoc.Sign
{
    public class EzPdfText : Paragraph
    {
        private Font _Font;
        private readonly int _RunDirection;

        public EzPdfText(Font Font, int RunDirection)
        {
            _Font = Font;
            _RunDirection = RunDirection;
        }

        public String Chunk
        {
            set
            {
                var Table = new PdfPTable(1);
                Table.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
                Table.DefaultCell.Border = Rectangle.NO_BORDER;
                // The direction given to the constructor is the one applied to the chunk.
                Table.RunDirection = _RunDirection;
                Table.AddCell(new Paragraph(value, _Font));
                this.Add(Table);
            }
        }

        public Boolean BoldFont
        {
            set
            {
                // Chunks added after this use a copy of EzPdfWriter's bold font. Chunks already
                // added keep their font.
                _Font = new Font(EzPdfWriter.TextBoldFont);
            }
        }
    }
}
