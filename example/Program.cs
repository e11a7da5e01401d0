// The short example: fills a format with a record (by default format 1 and record 1 of
// example/data.sql) and writes the PDF and the HTML to files.
using System;
using System.IO;
using GeneratePDF;

class Program
{
    static void Main(string[] args)
    {
        string connection = Environment.GetEnvironmentVariable("GENERATEPDF_CONNECTION")
            ?? "Server=127.0.0.1,1433;Database=generatepdf;User Id=generatepdf;Password=generatepdf;";
        int format = args.Length > 0 ? int.Parse(args[0]) : 1;
        string record = args.Length > 1 ? args[1] : "1";
        string folder = args.Length > 2 ? args[2] : "example/out";
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "format.pdf"), GenerateDocument.GeneratePDF(connection, format, record));
        File.WriteAllText(Path.Combine(folder, "format.html"), GenerateDocument.GenerateHTML(connection, format, record));
        Console.WriteLine("Wrote " + Path.Combine(folder, "format.pdf") + " and format.html");
    }
}
