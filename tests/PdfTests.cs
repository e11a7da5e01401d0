/*
 * Converts HTML to PDF and reads the pages back with regular expressions. Pages turns the bytes
 * into text and pairs each MediaBox with a content stream. The tests then check the page sizes and
 * the text-drawing operators in those streams. The size and position markers in the HTML must
 * affect the layout and must not appear in the output.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GeneratePDF;
using Xunit;

// The HTML-to-PDF job, through GenerateDocument.GeneratePDFFromHTML and
// PDFConverter.ConvertHTMLStringToPDF as callers use them.
public class PdfTests
{
    // Each page of the stand-in's uncompressed PDF: its MediaBox and its content stream.
    internal static (string Size, string Content)[] Pages(byte[] pdf)
    {
        // The bytes are decoded as text so the regexes below can search the PDF structure and its
        // text operators.
        string text = Encoding.GetEncoding(28591).GetString(pdf);
        Assert.StartsWith("%PDF-", text);
        // Sizes and streams are paired by order, so the i-th MediaBox goes with the i-th stream.
        // Any unpaired extra is dropped by Zip.
        var sizes = Regex.Matches(text, @"/MediaBox \[0 0 (\S+ \S+)\]").Cast<Match>();
        // Singleline lets the lazy .*? run across line breaks inside a stream and stop at the
        // first endstream.
        var contents = Regex.Matches(text, "stream\n(.*?)endstream", RegexOptions.Singleline).Cast<Match>();
        return sizes.Zip(contents, (s, c) => (s.Groups[1].Value, c.Groups[1].Value)).ToArray();
    }

    static string LongBody(int lines)
    {
        // For example, LongBody(80) gives 80 paragraphs, "Renglon 1" to "Renglon 80", which is
        // enough to fill more than one page.
        return string.Concat(Enumerable.Range(1, lines).Select(i => "<p>Renglon " + i + "</p>"));
    }

    [Fact]
    public void HtmlBecomesPdfHoldingTheBodyText()
    {
        var pages = Pages(GenerateDocument.GeneratePDFFromHTML("<p>Hola mundo</p><p>S&iacute;</p>"));
        Assert.Single(pages);
        Assert.Contains("(Hola mundo) Tj", pages[0].Content);
        Assert.Contains("(S\u00ed) Tj", pages[0].Content);
    }

    [Fact]
    public void LegalMarkerGivesLegalPagesAndA4Otherwise()
    {
        var legal = Pages(GenerateDocument.GeneratePDFFromHTML("<p>@SPA_pagesize=legal@Texto</p>"));
        // Legal is 612 by 1008 points, and the default A4 is 595 by 842.
        Assert.Equal("612 1008", legal[0].Size);
        Assert.Contains("(Texto) Tj", legal[0].Content);
        Assert.DoesNotContain("SPA_", legal[0].Content);
        Assert.Equal("595 842", Pages(GenerateDocument.GeneratePDFFromHTML("<p>Texto</p>"))[0].Size);
    }

    [Fact]
    public void LandscapeMarkerGivesLandscapePages()
    {
        var pages = Pages(GenerateDocument.GeneratePDFFromHTML("<p>@SPA_orientation=landscape@Texto</p>"));
        // Landscape swaps the A4 width and height.
        Assert.Equal("842 595", pages[0].Size);
        Assert.DoesNotContain("SPA_", pages[0].Content);
    }

    [Fact]
    public void HeaderAndFooterHeightMarkersAreTakenAndRemoved()
    {
        var pages = Pages(PDFConverter.ConvertHTMLStringToPDF("<p>Cabecero</p>",
            "[INI-ALTURACABECERO]100[FIN-ALTURACABECERO][INI-ALTURAPIE]30[FIN-ALTURAPIE]<p>Cuerpo</p>", "<p>Pie</p>"));
        string content = pages[0].Content;
        Assert.DoesNotContain("ALTURA", content);
        // Text is drawn 8 points below its top: the body starts under the 5-point margin and the
        // 100-point header, and the 30-point footer ends at the bottom margin.
        Assert.Contains("Td (Cabecero) Tj", content);
        // The page is 842 high, so the body text sits at 842 − 5 − 100 − 8 = 729. The footer top
        // is 5 + 30 = 35 above the bottom, and 35 − 8 = 27.
        Assert.Contains(" 729 Td (Cuerpo) Tj", content);
        Assert.Contains(" 27 Td (Pie) Tj", content);
    }

    [Fact]
    public void PageNumberMarkerInTheHeaderNumbersEveryPage()
    {
        var pages = Pages(PDFConverter.ConvertHTMLStringToPDF("<p>Pagina @@@@Numero_Pagina@@@@</p>", LongBody(80), "<p>Pie</p>"));
        Assert.Equal(2, pages.Length);
        for (int i = 0; i < pages.Length; i++)
        {
            // The number is drawn in font F2 at size 8, and each page must show its own number, 1
            // and then 2.
            Assert.Matches(@"/F2 8 Tf [\d.]+ [\d.]+ Td \(" + (i + 1) + @"\) Tj", pages[i].Content);
            Assert.DoesNotContain("Numero_Pagina", pages[i].Content);
        }
    }

    [Fact]
    public void PageNumberMarkerInTheBodyIsNumbered()
    {
        // An empty header and footer still leave the body marker numbered.
        string content = Pages(PDFConverter.ConvertHTMLStringToPDF("", "<p>Hoja @@@@Numero_Pagina@@@@</p>", ""))[0].Content;
        Assert.Matches(@"/F2 8 Tf [\d.]+ [\d.]+ Td \(1\) Tj", content);
        Assert.DoesNotContain("Numero_Pagina", content);
    }
}
