/*
 * Fills formats 100 to 103 with record 1 through `GenerateHTML` and checks the exact HTML. The
 * last test runs `GeneratePDF`, which prints the same format. Expected strings follow from the
 * rows seeded in Database.
 */
using System;
using System.Threading.Tasks;
using GeneratePDF;
using Xunit;

// A format filled with a record, through GenerateDocument as callers use it.
public class DocumentTests
{
    /// <summary>
    /// Format 100 is filled once and shared by several tests. "imgs/" is the prefix that appears in
    /// each image src.
    /// </summary>
    static readonly Lazy<string> Html = new Lazy<string>(() => GenerateDocument.GenerateHTML(Database.Connection, 100, "1", "imgs/"));

    [Fact]
    public void FieldsAreFilledInHeaderBodyAndFooter()
    {
        Assert.StartsWith("<p>Cliente Ana O'Neil</p><p>Apodo Sin apodo</p>", Html.Value);
        // Activo 1 and Vigente 0 are printed as Sí and No.
        Assert.Contains("<p>Activo S\u00ed Vigente No</p>", Html.Value);
        Assert.Contains("<p>Foto <img src = 'imgs/7/foto.png' height = '115' width = '115' ></p>", Html.Value);
        Assert.EndsWith("<p>Clave 1</p>", Html.Value);
    }

    [Fact]
    public void RepeatBlocksTakeEachDetailRow()
    {
        Assert.Contains("<p>Concepto Uno</p><p>Concepto Dos</p>", Html.Value);
        // Each row's value is followed by ", ", the last one included.
        Assert.Contains("<p>Lista Uno, Dos, </p>", Html.Value);
        Assert.DoesNotContain("BLOQUEMR", Html.Value);
    }

    [Fact]
    public async Task RepeatBlocksAtTheStartOfTheBodyInLowerCaseAreFilled()
    {
        // Run aside, so that a block that is never filled fails the test instead of hanging it.
        var blocks = Task.Run(() => new[] { GenerateDocument.GenerateHTML(Database.Connection, 101, "1"), GenerateDocument.GenerateHTML(Database.Connection, 102, "1") });
        // WhenAny returns `blocks` only if it ends within 30 seconds. Otherwise the delay wins and
        // Assert.Same fails.
        Assert.Same(blocks, await Task.WhenAny(blocks, Task.Delay(TimeSpan.FromSeconds(30))));
        // Format 101 repeats its COUNT query in each row, giving "de 2" twice. It has an empty
        // header and footer, so nothing wraps the body.
        Assert.Equal(new[] { "<p>Concepto Uno de 2</p><p>Concepto Dos de 2</p>", "Uno, Dos, " }, await blocks);
    }

    [Fact]
    public void FileInARepeatBlockAndTemplateImageKeepTheirPlace()
    {
        // The text after the image stays in its paragraph, and the template's own img tag is left
        // untouched.
        Assert.Equal("<p>Foto <img src = 'imgs/7/foto.png' height = '115' width = '115' > de 1977</p><p><img alt=\"\" src=\"logo.png\"></p>",
            GenerateDocument.GenerateHTML(Database.Connection, 103, "1", "imgs/"));
    }

    [Fact]
    public void SqlTableAndSqlSpanAreFilledFromTheirQueries()
    {
        Assert.Contains("<table><tr><td>Uno</td></tr><tr><td>Dos</td></tr></table>", Html.Value);
        Assert.Contains("<p>Total 2</p>", Html.Value);
    }

    [Fact]
    public void GeneratePdfPrintsTheFilledFormat()
    {
        // Pages is shared with PdfTests. This body fits on one page, so all three texts are in the
        // first content stream.
        var pages = PdfTests.Pages(GenerateDocument.GeneratePDF(Database.Connection, 100, "1"));
        Assert.Contains("(Cliente Ana O'Neil) Tj", pages[0].Content);
        Assert.Contains("(Concepto Dos) Tj", pages[0].Content);
        Assert.Contains("(Clave 1) Tj", pages[0].Content);
    }
}
