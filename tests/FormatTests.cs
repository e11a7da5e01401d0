using GeneratePDF;
using Xunit;

// The format markers of PDFConverter.FormatterSpecialCharacters and the FLD parameters of
// GenerateDocument.replaceFLDParameters.
public class FormatTests
{
    [Fact]
    public void MarkersAreFormatted()
    {
        string section = PDFConverter.FormatterSpecialCharacters(Database.Connection,
            "[INI-FORMATOFECHALARGA]2026-12-14[FIN-FORMATOFECHALARGA]|[INI-FORMATOHORALARGA]21:05[FIN-FORMATOHORALARGA]|" +
            "[INI-FORMATOFECHACORTA-ES-ES]2026-12-14[FIN-FORMATOFECHACORTA-ES-ES]|[INI-FORMATOFECHACORTA-EN-US]2026-12-14[FIN-FORMATOFECHACORTA-EN-US]|" +
            "[INI-FORMATOCURRENCY-ES-ES]1234.5[FIN-FORMATOCURRENCY-ES-ES]|[INI-FORMATOCURRENCY-EN-US]1234.5[FIN-FORMATOCURRENCY-EN-US]|" +
            "[INI-NUMEROLETRA]1234.50[FIN-NUMEROLETRA]|True &amp; False");
        Assert.Equal("14 de diciembre de 2026|09:05:00 PM|14/12/2026|12/14/2026|1.234,50 \u20ac|$1,234.50|" +
            "1234.50 mil doscientos treinta y cuatro 50/100|S\u00ed & No", section);
    }

    [Fact]
    public void FldMarkersTakeTheRecordsValuesQuoted()
    {
        string query = GenerateDocument.replaceFLDParameters(100, "SELECT 1 WHERE FLD[Clave] &lt; 2 AND 'FLD[Nombre]' &lt;&gt; ''", Database.Connection, "1");
        Assert.Equal("SELECT 1 WHERE 1 < 2 AND 'Ana O''Neil' <> ''", query);
    }
}
