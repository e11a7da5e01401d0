/*
 * Builds the connection string the tests share and fills the database on its first use. The
 * seeding runs once, when the lazy `connection` is first read. It creates the two record tables
 * and writes the metadata rows. It then writes the file, record and detail rows and the four
 * formats, each through `Run` and `DBManager`. Every test reads `Connection`, so each one sees the
 * seeded rows whichever test runs first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using GeneratePDF;

// The tests' database: the connection string from GENERATEPDF_CONNECTION (by default the SQL Server
// replacement on 127.0.0.1), and the tests' rows, made once through DBManager on first use.
static class Database
{
    // Object 100 is a record with a file attribute; object 101 its details, whose attribute 112
    // holds the record's key.
    const string Header = @"<p>Cliente <span class=""h-card"" data-fieldpath=""100.102"">n</span></p>";
    const string Footer = @"<p>Clave <span class=""h-card"" data-fieldpath=""100.101"">c</span></p>";
    const string Body = @"<p>Apodo <span class=""h-card"" data-fieldpath=""100.103"" data-default=""Sin apodo"">a</span></p>
<p>Activo <span class=""h-card"" data-fieldpath=""100.104"">a</span> Vigente <span class=""h-card"" data-fieldpath=""100.105"">v</span></p>
<p>Foto <span class=""h-card"" data-fieldpath=""100.106"">f</span></p>
<p>[I-BLOQUEMR]</p><p>Concepto <span class=""h-card"" data-fieldpath=""100.112.113"">c</span></p><p>[F-BLOQUEMR]</p>
<p>Lista [MSC]<span class=""h-card"" data-fieldpath=""100.112.113"">c</span>[FMSC]</p>
<div class=""h-card sqlTable"" data-query=""SELECT Concepto FROM Prueba_Detalle WHERE Prueba = FLD[Clave] AND Concepto <> 'FLD[Nombre]' ORDER BY Id""><!--INISQLTABLE--><table><!--INIREPEAT--><tr><td>FLD[Concepto]</td></tr><!--ENDREPEAT--></table><!--ENDSQLTABLE--></div>
<p>Total <span class=""h-card sql"" data-query=""SELECT COUNT(*) FROM Prueba_Detalle WHERE Prueba = FLD[Clave]"">t</span></p>";

    /// <summary>
    /// The lambda runs only when `Connection` is first read. By then `ConnectionString`, declared
    /// below, has been set, even though static fields initialize in textual order.
    /// </summary>
    static readonly Lazy<string> connection = new Lazy<string>(() =>
    {
        // Both statements go in one call and create the tables only if they are absent, so a rerun
        // against the same database keeps going.
        Run("CREATE TABLE IF NOT EXISTS Prueba (Clave INT PRIMARY KEY, Nombre VARCHAR(50), Apodo VARCHAR(50), Activo BOOLEAN, Vigente BOOLEAN, Foto INT);" +
            "CREATE TABLE IF NOT EXISTS Prueba_Detalle (Id INT PRIMARY KEY, Prueba INT NOT NULL, Concepto VARCHAR(50))");
        // Each row gives an attribute number, its object, table and column, and two more values.
        // The data-fieldpath values in the formats, such as 100.112.113, are paths through these
        // attribute numbers.
        var attributes = new[]
        {
            new object[] { 101, 100, "Prueba", "Clave", 1, 0 }, new object[] { 102, 100, "Prueba", "Nombre", 0, 0 },
            new object[] { 103, 100, "Prueba", "Apodo", 0, 0 }, new object[] { 104, 100, "Prueba", "Activo", 0, 0 },
            new object[] { 105, 100, "Prueba", "Vigente", 0, 0 }, new object[] { 106, 100, "Prueba", "Foto", 0, 7 },
            new object[] { 111, 101, "Prueba_Detalle", "Id", 1, 0 }, new object[] { 112, 101, "Prueba_Detalle", "Prueba", 0, 0 },
            new object[] { 113, 101, "Prueba_Detalle", "Concepto", 0, 0 },
        };
        // REPLACE INTO writes each row over any row with the same key, so seeding twice leaves the
        // same data.
        foreach (var attribute in attributes) Run("REPLACE INTO Spartan_Metadata VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", attribute);
        Run("REPLACE INTO Spartan_File VALUES (@p0, @p1)", 7, "foto.png");
        // The row is shaped for the tests. Apodo is NULL, so its data-default "Sin apodo" is
        // shown. The apostrophe in the name must come out doubled in FLD queries. Activo 1 and
        // Vigente 0 print as Sí and No. Foto 7 is the Spartan_File row above, which gives
        // imgs/7/foto.png.
        Run("REPLACE INTO Prueba VALUES (@p0, @p1, NULL, @p2, @p3, @p4)", 1, "Ana O'Neil", 1, 0, 7);
        // `@p1` is used twice, so both detail rows belong to record 1. Neither Concepto equals the
        // name, so the SQL table in Body lists both, and its COUNT gives 2.
        Run("REPLACE INTO Prueba_Detalle VALUES (@p0, @p1, @p2), (@p3, @p1, @p4)", 1, 1, "Uno", 2, "Dos");
        // `@p0` fills both the format number and the last column, so format 100 ends with 100, as
        // formats 101 to 103 do.
        Run("REPLACE INTO Spartan_Format VALUES (@p0, @p1, @p2, @p3, @p0)", 100, Header, Body, Footer);
        // Formats 101 and 102 begin with a repeat block whose markers are in lower case; format 103
        // holds a file in a repeat block and a template image.
        Run("REPLACE INTO Spartan_Format VALUES (@p0, '', @p1, '', 100), (@p2, '', @p3, '', 100), (@p4, '', @p5, '', 100)",
            101, @"<p>[i-bloquemr]</p><p>Concepto <span class=""h-card"" data-fieldpath=""100.112.113"">c</span> de <span class=""h-card sql"" data-query=""SELECT COUNT(*) FROM Prueba_Detalle WHERE Prueba = FLD[Clave]"">t</span></p><p>[f-bloquemr]</p>",
            102, @"[msc]<span class=""h-card"" data-fieldpath=""100.112.113"">c</span>[fmsc]",
            103, @"<p>[I-BLOQUEMR]</p><p>Foto <span class=""h-card"" data-fieldpath=""100.106"">f</span> de 1977</p><p>[F-BLOQUEMR]</p><p><img alt="""" src=""logo.png""></p>");
        // The string is returned only after every row is written, so no caller gets it before the
        // data exists.
        return ConnectionString;
    });

    static readonly string ConnectionString = Environment.GetEnvironmentVariable("GENERATEPDF_CONNECTION")
        ?? "Server=127.0.0.1,1433;Database=generatepdf;User Id=generatepdf;Password=generatepdf;";

    public static string Connection => connection.Value;

    static void Run(string sql, params object[] values)
    {
        // Values are named @p0, @p1 and so on by their position, which matches the placeholders in
        // the SQL strings above.
        DBManager.ExecuteQuery(ConnectionString, sql, values.Select((value, i) => new SqlParameter("@p" + i, value)).ToList());
    }
}
