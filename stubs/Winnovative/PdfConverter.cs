// Plain stand-in for the Winnovative HTML-to-PDF converter, a commercial renderer that no registry
// serves. It holds only the members that src/PDFConverter.cs calls and renders no real HTML: the
// HTML's text is laid out line by line in a base-14 font, with the header and footer areas, their
// text areas and the element mapping computed from what it is given. LicenseKey is kept as set;
// no key is made and none is checked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Winnovative.WnvHtmlConvert.PdfDocument;

namespace Winnovative.WnvHtmlConvert
{
    public enum PdfPageSize { A4, Custom }
    public enum PDFPageOrientation { Portrait, Landscape }
    public enum PdfCompressionLevel { Normal }

    public class PdfDocumentOptions
    {
        /// <summary>
        /// Of these options, only the page size, orientation, header and footer switches and the
        /// four margins affect the output. Compression, font embedding, selectable text, fit width,
        /// live URLs and JPEG settings are stored but never read.
        /// </summary>
        public PdfPageSize PdfPageSize { get; set; }
        public Size CustomPdfPageSize { get; set; }
        public PDFPageOrientation PdfPageOrientation { get; set; }
        public PdfCompressionLevel PdfCompressionLevel { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool GenerateSelectablePdf { get; set; }
        public bool FitWidth { get; set; }
        public bool EmbedFonts { get; set; }
        public bool LiveUrlsEnabled { get; set; }
        public bool JpegCompressionEnabled { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
    }

    public class HtmlToPdfArea
    {
        internal readonly float X, Y;
        internal readonly string Html;

        /// <summary>
        /// The base URL is not kept, unlike the library, which resolves the area's relative URLs
        /// against it.
        /// </summary>
        public HtmlToPdfArea(float x, float y, string html, string baseUrl)
        {
            X = x; Y = y; Html = html;
        }

        public bool EmbedFonts { get; set; }
        public bool FitHeight { get; set; }
    }

    public class TextArea
    {
        internal readonly float X, Y;
        internal readonly string Text;
        internal readonly Font Font;

        public TextArea(float x, float y, string text, Font font)
        {
            X = x; Y = y; Text = text; Font = font;
        }
    }

    public class PdfHeaderOptions
    {
        internal readonly List<TextArea> TextAreas = new List<TextArea>();
        /// <summary>
        /// DrawHeaderLine, and DrawFooterLine in the footer options, are stored but never read, so
        /// no separator line is drawn.
        /// </summary>
        public bool DrawHeaderLine { get; set; }
        public float HeaderHeight { get; set; }
        public HtmlToPdfArea HtmlToPdfArea { get; set; }
        public void AddTextArea(TextArea textArea) { TextAreas.Add(textArea); }
    }

    public class PdfFooterOptions
    {
        public bool DrawFooterLine { get; set; }
        public float FooterHeight { get; set; }
        public HtmlToPdfArea HtmlToPdfArea { get; set; }
    }

    public class HtmlElementPdfRectangle
    {
        public int PageIndex { get; internal set; }
        public RectangleF Rectangle { get; internal set; }
    }

    public class HtmlElementMapping
    {
        public string HtmlElementId { get; internal set; } = "";
        public string HtmlElementText { get; internal set; } = "";
        public List<HtmlElementPdfRectangle> PdfRectangles { get; } = new List<HtmlElementPdfRectangle>();
    }

    public class HtmlElementMappingsCollection : IEnumerable<HtmlElementMapping>
    {
        internal readonly List<HtmlElementMapping> Items = new List<HtmlElementMapping>();
        public IEnumerator<HtmlElementMapping> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class HtmlElementsMappingOptions
    {
        public string[] HtmlTagNames { get; set; } = new string[0];
        public HtmlElementMappingsCollection HtmlElementsMappingResult { get; } = new HtmlElementMappingsCollection();
    }

    public class PdfConverter
    {
        internal const float FontSize = 10, LineHeight = 12;

        public string LicenseKey { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfHeaderOptions PdfHeaderOptions { get; } = new PdfHeaderOptions();
        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();
        public HtmlElementsMappingOptions HtmlElementsMappingOptions { get; } = new HtmlElementsMappingOptions();
        /// <summary>
        /// NavigationTimeout, ScriptsEnabled and ActiveXEnabled are never read: no script runs and
        /// nothing is loaded. The baseUrl given to the conversion methods is dropped as well.
        /// </summary>
        public int NavigationTimeout { get; set; }
        public bool ScriptsEnabled { get; set; }
        public bool ActiveXEnabled { get; set; }

        public byte[] GetPdfBytesFromHtmlString(string html) { return GetPdfDocumentObjectFromHtmlString(html).Save(); }
        public byte[] GetPdfBytesFromHtmlString(string html, string baseUrl) { return GetPdfDocumentObjectFromHtmlString(html, baseUrl).Save(); }
        public Document GetPdfDocumentObjectFromHtmlString(string html) { return GetPdfDocumentObjectFromHtmlString(html, null); }

        public Document GetPdfDocumentObjectFromHtmlString(string html, string baseUrl)
        {
            var o = PdfDocumentOptions;
            SizeF size = o.PdfPageSize == PdfPageSize.Custom ? (SizeF)o.CustomPdfPageSize : new SizeF(595, 842);
            if (o.PdfPageOrientation == PDFPageOrientation.Landscape) size = new SizeF(size.Height, size.Width);
            float width = size.Width - o.LeftMargin - o.RightMargin;
            float header = o.ShowHeader ? PdfHeaderOptions.HeaderHeight : 0;
            float footer = o.ShowFooter ? PdfFooterOptions.FooterHeight : 0;
            var doc = new Document(size, new PointF(o.LeftMargin, o.TopMargin + header));
            var mapping = HtmlElementsMappingOptions.HtmlElementsMappingResult.Items;
            mapping.Clear();
            var lines = Layout(html, width, size.Height - o.TopMargin - o.BottomMargin - header - footer, HtmlElementsMappingOptions.HtmlTagNames, mapping);
            int pageCount = lines.Count == 0 ? 1 : lines.Max(l => l.Page) + 1;
            var linesByPage = lines.ToLookup(l => l.Page);
            for (int i = 0; i < pageCount; i++)
            {
                var page = new PdfPage(doc);
                doc.Pages.Add(page);
                foreach (var line in linesByPage[i]) page.AddElement(new TextElement(0, line.Y, line.Text, doc.DefaultFont));
                if (o.ShowHeader)
                {
                    DrawArea(page, PdfHeaderOptions.HtmlToPdfArea, o.LeftMargin, o.TopMargin, width, header);
                    foreach (var area in PdfHeaderOptions.TextAreas)
                        page.Draw(doc.AddFont(area.Font), o.LeftMargin + area.X, o.TopMargin + area.Y, area.Text.Replace("&p;", (i + 1).ToString()));
                }
                if (o.ShowFooter) DrawArea(page, PdfFooterOptions.HtmlToPdfArea, o.LeftMargin, size.Height - o.BottomMargin - footer, width, footer);
            }
            return doc;
        }

        static void DrawArea(PdfPage page, HtmlToPdfArea area, float left, float top, float width, float height)
        {
            if (area == null) return;
            foreach (var line in Layout(area.Html, width - area.X, height - area.Y, new string[0], null).Where(l => l.Page == 0))
                page.Draw(page.Document.DefaultFont, left + area.X, top + area.Y + line.Y, line.Text);
        }

        class Line { public int Page; public float Y; public string Text; }

        class OpenElement { public string Tag; public HtmlElementMapping Mapping; }

        static readonly Regex Hidden = new Regex(@"<(head|script|style)\b[^>]*>.*?</\1\s*>|<!--.*?-->", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex Tokens = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline);
        static readonly string[] LineEnds = { "P", "DIV", "TR", "LI", "H1", "H2", "H3", "H4", "H5", "H6" };

        // Lays the HTML's text out in lines of the given width, starting a new page when one is full,
        // and records where the text of each element whose tag is in tagNames was placed.
        static List<Line> Layout(string html, float width, float height, string[] tagNames, List<HtmlElementMapping> mapping)
        {
            var lines = new List<Line>();
            var open = new List<OpenElement>();
            var line = new StringBuilder();
            int page = 0;
            float x = 0, y = 0;
            bool space = false;
            Action newLine = () =>
            {
                lines.Add(new Line { Page = page, Y = y, Text = line.ToString() });
                line.Clear();
                x = 0;
                y += LineHeight;
                if (y + LineHeight > height) { page++; y = 0; }
            };
            foreach (Match token in Tokens.Matches(Hidden.Replace(html ?? "", "")))
            {
                string tag = token.Groups[2].Value.ToUpperInvariant();
                bool closing = token.Groups[1].Value == "/";
                if (tag == "BR" || (closing && LineEnds.Contains(tag) && line.Length > 0)) newLine();
                else if (closing && (tag == "TD" || tag == "TH")) space = true;
                if (tag != "")
                {
                    if (tagNames.Any(t => t.Equals(tag, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!closing)
                        {
                            var element = new OpenElement { Tag = tag, Mapping = new HtmlElementMapping { HtmlElementId = Regex.Match(token.Value, @"\bid\s*=\s*['""]([^'""]*)").Groups[1].Value } };
                            open.Add(element);
                            mapping.Add(element.Mapping);
                        }
                        else
                        {
                            var element = open.LastOrDefault(e => e.Tag == tag);
                            if (element != null) open.Remove(element);
                        }
                    }
                    continue;
                }
                string text = WebUtility.HtmlDecode(token.Value);
                foreach (Match word in Regex.Matches(text, @"[ \t\r\n]+|[^ \t\r\n]+"))
                {
                    if (char.IsWhiteSpace(word.Value[0]) && word.Value[0] != '\u00A0') { space = true; continue; }
                    float gap = space && line.Length > 0 ? TextWidth(" ") : 0, wordWidth = TextWidth(word.Value);
                    if (line.Length > 0 && x + gap + wordWidth > width) { newLine(); gap = 0; }
                    if (gap > 0) line.Append(' ');
                    x += gap;
                    foreach (var element in open)
                    {
                        if (element.Mapping.PdfRectangles.Count == 0)
                            element.Mapping.PdfRectangles.Add(new HtmlElementPdfRectangle { PageIndex = page, Rectangle = new RectangleF(x, y, wordWidth, LineHeight) });
                        element.Mapping.HtmlElementText += (space && element.Mapping.HtmlElementText != "" ? " " : "") + word.Value;
                    }
                    line.Append(word.Value);
                    x += wordWidth;
                    space = false;
                }
            }
            if (line.Length > 0) newLine();
            return lines;
        }

        // Rough Helvetica widths, enough to wrap lines before they leave the page.
        static float TextWidth(string text)
        {
            float units = 0;
            foreach (char c in text)
                units += "ijlI.,:;'|! ".IndexOf(c) >= 0 ? 278 : "ftr()-[]".IndexOf(c) >= 0 ? 333 : "mwMW@%".IndexOf(c) >= 0 ? 900 : char.IsUpper(c) ? 722 : 556;
            return units * FontSize / 1000;
        }
    }
}
