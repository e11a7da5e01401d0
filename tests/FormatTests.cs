/*
 * Checks text markers in a section, which `FormatterSpecialCharacters` rewrites, and FLD
 * parameters in a query, which `replaceFLDParameters` fills from record 1 of object 100. Each test
 * compares the whole result string.
 */
using GeneratePDF;
using Xunit;

// The format markers of PDFConverter.FormatterSpecialCharacters and the FLD parameters of
// GenerateDocument.replaceFLDParameters.
public class FormatTests
{
    [Fact]
    public void MarkersAreFormatted()
    {
        // Every marker appears once, separated by "|", and the trailing "&amp;" is decoded along
        // with the True and False words.
        string section = PDFConverter.FormatterSpecialCharacters(Database.Connection,
            "[INI-FORMATOFECHALARGA]2026-12-14[FIN-FORMATOFECHALARGA]|[INI-FORMATOHORALARGA]21:05[FIN-FORMATOHORALARGA]|" +
            "[INI-FORMATOFECHACORTA-ES-ES]2026-12-14[FIN-FORMATOFECHACORTA-ES-ES]|[INI-FORMATOFECHACORTA-EN-US]2026-12-14[FIN-FORMATOFECHACORTA-EN-US]|" +
            "[INI-FORMATOCURRENCY-ES-ES]1234.5[FIN-FORMATOCURRENCY-ES-ES]|[INI-FORMATOCURRENCY-EN-US]1234.5[FIN-FORMATOCURRENCY-EN-US]|" +
            "[INI-NUMEROLETRA]1234.50[FIN-NUMEROLETRA]|True &amp; False");
        // Worked values. 21:05 becomes 09:05:00 PM. 1234.5 in es-ES currency becomes 1.234,50 €,
        // with a dot for thousands. NUMEROLETRA keeps the number, then adds its words and the
        // cents as 50/100.
        Assert.Equal("14 de diciembre de 2026|09:05:00 PM|14/12/2026|12/14/2026|1.234,50 \u20ac|$1,234.50|" +
            "1234.50 mil doscientos treinta y cuatro 50/100|S\u00ed & No", section);
    }

    [Fact]
    public void SpanishMarkersAfterUsOnesKeepTheSpanishFormat()
    {
        // The US markers come first here to show that each marker uses its own culture, whatever
        // came before it.
        string section = PDFConverter.FormatterSpecialCharacters(Database.Connection,
            "[INI-FORMATOFECHACORTA-EN-US]2026-12-14[FIN-FORMATOFECHACORTA-EN-US]|[INI-FORMATOFECHACORTA-ES-ES]2026-12-14[FIN-FORMATOFECHACORTA-ES-ES]|" +
            "[INI-FORMATOCURRENCY-EN-US]1234.5[FIN-FORMATOCURRENCY-EN-US]|[INI-FORMATOCURRENCY-ES-ES]1234.5[FIN-FORMATOCURRENCY-ES-ES]");
        Assert.Equal("12/14/2026|14/12/2026|$1,234.50|1.234,50 \u20ac", section);
    }

    [Fact]
    public void TrueAndFalseAreReplacedAsWholeWordsOnly()
    {
        // TrueType and Falsely stay as they are, because only standalone words are replaced.
        Assert.Equal("S\u00ed, No, TrueType, Falsely", PDFConverter.FormatterSpecialCharacters(Database.Connection, "True, False, TrueType, Falsely"));
    }

    [Fact]
    public void ShortTimeIsWrittenInLongForm()
    {
        // The hour gets a leading zero and seconds are added: 9:30 becomes 09:30:00 AM.
        Assert.Equal("09:30:00 AM", PDFConverter.FormatterSpecialCharacters(Database.Connection, "[INI-FORMATOHORALARGA]9:30[FIN-FORMATOHORALARGA]"));
    }

    [Fact]
    public void FldMarkersTakeTheRecordsValuesQuoted()
    {
        // FLD[Clave] becomes 1, and inside quotes the apostrophe in O'Neil is doubled. The &lt;
        // and &gt; entities turn back into < and >.
        string query = GenerateDocument.replaceFLDParameters(100, "SELECT 1 WHERE FLD[Clave] &lt; 2 AND 'FLD[Nombre]' &lt;&gt; ''", Database.Connection, "1");
        Assert.Equal("SELECT 1 WHERE 1 < 2 AND 'Ana O''Neil' <> ''", query);
    }

    [Fact]
    public void GreaterOrEqualEntityBecomesSql()
    {
        Assert.Equal("SELECT 2 >= 1", GenerateDocument.replaceFLDParameters(100, "SELECT 2 &ge; 1", Database.Connection, "1"));
    }
}
