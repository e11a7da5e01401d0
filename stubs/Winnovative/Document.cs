// Plain stand-in for the Winnovative PDF document object model (see PdfConverter.cs): pages of
// text drawn in the base-14 fonts Helvetica and Times-Roman, saved as an uncompressed PDF with
// WinAnsi text.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Winnovative.WnvHtmlConvert.PdfDocument
{
    public class PdfFont
    {
        internal readonly string Name;
        internal readonly float Size;
        internal PdfFont(string name, float size) { Name = name; Size = size; }
    }

    public class TextElement
    {
        internal readonly float X, Y;
        internal readonly string Text;
        internal readonly PdfFont Font;

        public TextElement(float x, float y, string text, PdfFont font)
        {
            X = x; Y = y; Text = text; Font = font;
        }
    }

    public class PdfPage
    {
        internal readonly Document Document;
        internal readonly StringBuilder Content = new StringBuilder();
        internal PdfPage(Document document) { Document = document; }

        // Places the element relative to the page's body area, as the converter's mapping does.
        public void AddElement(TextElement element)
        {
            Draw(element.Font, Document.Origin.X + element.X, Document.Origin.Y + element.Y, element.Text);
        }

        // Draws text whose top-left corner is at (x, y) points from the page's top-left corner.
        internal void Draw(PdfFont font, float x, float y, string text)
        {
            var escaped = new string(Encoding.GetEncoding(1252).GetBytes(text).Select(b => (char)b).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            Content.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1:0.##} Tf {2:0.##} {3:0.##} Td ({4}) Tj ET\n",
                font.Name, font.Size, x, Document.Size.Height - y - font.Size * 0.8f, escaped);
        }
    }

    public class Document
    {
        internal readonly SizeF Size;
        internal readonly PointF Origin;
        internal readonly PdfFont DefaultFont = new PdfFont("F1", PdfConverter.FontSize);

        internal Document(SizeF size, PointF origin) { Size = size; Origin = origin; }

        public List<PdfPage> Pages { get; } = new List<PdfPage>();

        // A serif family gives Times-Roman, any other Helvetica.
        public PdfFont AddFont(Font font)
        {
            string family = font.FontFamily.Name;
            // Only the family name is read here: bold, italic and other styles are dropped and no
            // font is embedded, whereas the library draws with the font it is given.
            bool serif = family.Contains("Times") || (family.Contains("Serif") && !family.Contains("Sans"));
            return new PdfFont(serif ? "F2" : "F1", font.SizeInPoints);
        }

        public byte[] Save()
        {
            var pdf = new StringBuilder("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            var offsets = new List<int>();
            System.Action<string> obj = body =>
            {
                offsets.Add(pdf.Length);
                pdf.Append(offsets.Count).Append(" 0 obj\n").Append(body).Append("\nendobj\n");
            };
            obj("<< /Type /Catalog /Pages 2 0 R >>");
            obj("<< /Type /Pages /Kids [" + string.Join(" ", Pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + Pages.Count + " >>");
            obj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            obj("<< /Type /Font /Subtype /Type1 /BaseFont /Times-Roman /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < Pages.Count; i++)
            {
                obj(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>",
                    Size.Width, Size.Height, 6 + 2 * i));
                string content = Pages[i].Content.ToString();
                obj("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(offsets.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(offsets.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString().Select(c => (byte)c).ToArray();
        }
    }
}
