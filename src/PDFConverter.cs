using System;
using System.Drawing;
using Winnovative.WnvHtmlConvert.PdfDocument;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GeneratePDF
{
    public static class PDFConverter
    {
        public static Byte[] ConvertHTMLStringToPDF(string header, string body, string footer)
        {
            // Create the HTML to PDF converter object
            string htmlString = "<head></head><body>" + body.Replace("@@@@Numero_Pagina@@@@", @"<label id='npag'>@@@@Numero_Pagina@@@@</label>") + "</body>";
            // baseUrl is always "/" here, so the base-URL overloads are the ones taken below.
            string baseUrl = "/"; // agregamos un slash 
            Winnovative.WnvHtmlConvert.PdfConverter pdfConverter = new Winnovative.WnvHtmlConvert.PdfConverter();
            pdfConverter.LicenseKey = "YOUR_LICENSE_KEY";
            if (body.Contains("@SPA_pagesize=legal@"))
            {
                pdfConverter.PdfDocumentOptions.PdfPageSize = Winnovative.WnvHtmlConvert.PdfPageSize.Custom;
                // 612 by 1008 points is 8.5 by 14 inches, legal size. The custom size carries the
                // real dimensions here.
                pdfConverter.PdfDocumentOptions.CustomPdfPageSize = new Size(612, 1008);
                if (body.Contains("@SPA_orientation=landscape@"))
                {//@SPA_orientation=landscape@
                    pdfConverter.PdfDocumentOptions.PdfPageOrientation = Winnovative.WnvHtmlConvert.PDFPageOrientation.Landscape;
                }
                else
                {
                    pdfConverter.PdfDocumentOptions.PdfPageOrientation = Winnovative.WnvHtmlConvert.PDFPageOrientation.Portrait;
                }
            }
            else {
                pdfConverter.PdfDocumentOptions.PdfPageSize = Winnovative.WnvHtmlConvert.PdfPageSize.A4;
                // 612 by 792 points is 8.5 by 11 inches, letter size.
                pdfConverter.PdfDocumentOptions.CustomPdfPageSize = new Size(612, 792);
                if (body.Contains("@SPA_orientation=landscape@"))
                {//@SPA_orientation=landscape@
                    pdfConverter.PdfDocumentOptions.PdfPageOrientation = Winnovative.WnvHtmlConvert.PDFPageOrientation.Landscape;
                }
                else
                {
                    pdfConverter.PdfDocumentOptions.PdfPageOrientation = Winnovative.WnvHtmlConvert.PDFPageOrientation.Portrait;
                }
            }
            // Markers are stripped only after the size and orientation checks, because those
            // checks read them from body.
            body = body.Replace("@SPA_orientation=landscape@", "");
            body = body.Replace("@SPA_pagesize=legal@", "");
            htmlString = htmlString.Replace("@SPA_orientation=landscape@", "");
            htmlString = htmlString.Replace("@SPA_pagesize=legal@", "");
            pdfConverter.PdfDocumentOptions.PdfCompressionLevel = Winnovative.WnvHtmlConvert.PdfCompressionLevel.Normal;
            pdfConverter.NavigationTimeout = 400;
            pdfConverter.PdfDocumentOptions.ShowHeader = false;             // set if header is added to generated PDF
            pdfConverter.PdfHeaderOptions.DrawHeaderLine = false;           // indica si la linea se agrega en cabecero
            pdfConverter.PdfDocumentOptions.ShowFooter = false;             // set if footer is added to generated PDF
            pdfConverter.PdfFooterOptions.DrawFooterLine = false;           // indica si la linea se agrega en Footer
            pdfConverter.PdfDocumentOptions.GenerateSelectablePdf = true;   // debe llamarse asi
            pdfConverter.PdfDocumentOptions.FitWidth = true;
            pdfConverter.PdfDocumentOptions.EmbedFonts = false;
            pdfConverter.PdfDocumentOptions.LiveUrlsEnabled = true;
            pdfConverter.ScriptsEnabled = true;//Agregado Para que permita el uso de Javascrpt
            pdfConverter.ActiveXEnabled = false;
            pdfConverter.PdfDocumentOptions.JpegCompressionEnabled = true;


            //El cabecero y pie los colocaremos con el siguiente formato.
            //[INI-ALTURACABECERO]70[FIN-ALTURACABECERO]
            // The marker is searched in the raw body but removed from htmlString; both hold the
            // same text, so the same span is found in both.
            string VarAltura = ObtenBuscaTexto(body, "[INI-ALTURACABECERO]", "[FIN-ALTURACABECERO]");
            // With no marker the header height defaults to 70, written in marker form so the parse
            // below has one path for both cases.
            if (VarAltura == "") { VarAltura = "[INI-ALTURACABECERO]70[FIN-ALTURACABECERO]"; }
            htmlString = htmlString.Replace(VarAltura, "");    //eliminamos la Variable
            //Obten la altura
            float AlturaCabecero = float.Parse(VarAltura.Replace("[INI-ALTURACABECERO]", "").Replace("[FIN-ALTURACABECERO]", ""));
            //Obten la Altura del Pie
            string VarAlturaPie = ObtenBuscaTexto(body, "[INI-ALTURAPIE]", "[FIN-ALTURAPIE]");
            // Footer height defaults to 60 when the body has no footer marker.
            if (VarAlturaPie == "") { VarAlturaPie = "[INI-ALTURAPIE]60[FIN-ALTURAPIE]"; }
            htmlString = htmlString.Replace(VarAlturaPie, "");    //eliminamos la Variable
            //Obten la altura
            float AlturaPie = float.Parse(VarAlturaPie.Replace("[INI-ALTURAPIE]", "").Replace("[FIN-ALTURAPIE]", ""));

            // An empty header or footer string leaves that area off, since ShowHeader and
            // ShowFooter stay false from above.
            if (header != "")
            {
                AddHeader(header, pdfConverter, baseUrl, AlturaCabecero);
            }
            if (footer != "")
            {
                AddFooter(footer, pdfConverter, baseUrl, AlturaPie);
            }

            pdfConverter.PdfDocumentOptions.LeftMargin = 5;
            pdfConverter.PdfDocumentOptions.RightMargin = 5;
            pdfConverter.PdfDocumentOptions.TopMargin = 5;
            pdfConverter.PdfDocumentOptions.BottomMargin = 5;

            pdfConverter.HtmlElementsMappingOptions.HtmlTagNames = new string[] { "LABEL" };
            Winnovative.WnvHtmlConvert.HtmlElementMappingsCollection mappingResult = pdfConverter.HtmlElementsMappingOptions.HtmlElementsMappingResult;
            // The placeholder label's text is swapped for two non-breaking spaces, which keep a
            // little room where the number is drawn; the label stays, so that it is mapped.
            htmlString = htmlString.Replace("<label id='npag'>@@@@Numero_Pagina@@@@</label>", "<label id='npag'>&nbsp;&nbsp;</label>");
            Winnovative.WnvHtmlConvert.PdfDocument.Document pdfDocumentP;
            if (baseUrl.Length > 0)
            {
                pdfDocumentP = pdfConverter.GetPdfDocumentObjectFromHtmlString(htmlString, baseUrl);
            }
            else
            {
                pdfDocumentP = pdfConverter.GetPdfDocumentObjectFromHtmlString(htmlString);
            }
            // Process the mapped HTML elements and their PDF rectangles during the generation of the PDF
            foreach (Winnovative.WnvHtmlConvert.HtmlElementMapping mappingResultItem in mappingResult)
            {
                // Iterate the mapping result items
                foreach (Winnovative.WnvHtmlConvert.HtmlElementPdfRectangle htmlElementPdfRectangle in mappingResultItem.PdfRectangles)
                {
                    // Only the placeholder's label, by its id, gets a number. PageIndex is
                    // zero-based, so page one prints "1".
                    if (mappingResultItem.HtmlElementId == "npag")
                    {
                        PdfPage page = pdfDocumentP.Pages[htmlElementPdfRectangle.PageIndex];
                        RectangleF r = htmlElementPdfRectangle.Rectangle;
                        // The extra half point nudges the number down a little from the mapped
                        // rectangle's top edge.
                        TextElement text = new TextElement(r.X, r.Y + float.Parse("0.5"), (htmlElementPdfRectangle.PageIndex + 1).ToString(),
                                pdfDocumentP.AddFont(new System.Drawing.Font(new System.Drawing.FontFamily("Times New Roman"), 8, System.Drawing.GraphicsUnit.Point)));
                        page.AddElement(text);
                    }
                }
            }
            // At this stage all PDF HTML elements are mapped to PDF rectangles and we can use user defined TextElement object onto them
            // Save pdf document to a array of bytes
            return pdfDocumentP.Save();
        }
        private static void AddHeader(string cabecero, Winnovative.WnvHtmlConvert.PdfConverter pdfConverter, string BaseURL, float Altura)
        {
            // The header is converted once on its own only to learn where the page-number label
            // falls. That PDF is thrown away, and only the mapping is kept.
            string htmlString = "<head></head><body>" + cabecero.Replace("@@@@Numero_Pagina@@@@", @"<label id='npag'>@@@@Numero_Pagina@@@@</label>") + "</body>";
            Winnovative.WnvHtmlConvert.PdfConverter pdfConverterH = new Winnovative.WnvHtmlConvert.PdfConverter();
            pdfConverterH.HtmlElementsMappingOptions.HtmlTagNames = new string[] { "LABEL" };
            // convert tradicionalmente el encabezado
            if ((BaseURL.Length > 0))
            {
                pdfConverterH.GetPdfBytesFromHtmlString(htmlString, BaseURL);
            }
            else
            {
                pdfConverterH.GetPdfBytesFromHtmlString(htmlString);
            }
            Winnovative.WnvHtmlConvert.HtmlElementMappingsCollection mappingResult = pdfConverterH.HtmlElementsMappingOptions.HtmlElementsMappingResult;
            // Now the body PDF has been generated or it is in the process of generation ( IsSinglePageModeOn = true )
            htmlString = htmlString.Replace("<label id='npag'>@@@@Numero_Pagina@@@@</label>", "&nbsp;&nbsp;");
            //Especificamos todos los parametros del Encabezado
            pdfConverter.PdfDocumentOptions.ShowHeader = true;             // set if header is added to generated PDF
            pdfConverter.PdfHeaderOptions.HeaderHeight = Altura;               // set the header height
            // The header area shows the copy with the label replaced, so the placeholder text
            // itself never prints.
            pdfConverter.PdfHeaderOptions.HtmlToPdfArea = new Winnovative.WnvHtmlConvert.HtmlToPdfArea(0, 0, htmlString, BaseURL);
            pdfConverter.PdfHeaderOptions.HtmlToPdfArea.EmbedFonts = false;
            // Iterate the HTML elements mapping result and add text elements on the PDF rectangles of the HTML element with the NumeroPagina ID
            // Process the mapped HTML elements and their PDF rectangles during the generation of the PDF
            foreach (Winnovative.WnvHtmlConvert.HtmlElementMapping mappingResultItem in mappingResult)
            {
                // Iterate the mapping result items
                foreach (Winnovative.WnvHtmlConvert.HtmlElementPdfRectangle htmlElementPdfRectangle in mappingResultItem.PdfRectangles)
                {
                    if (mappingResultItem.HtmlElementText == "@@@@Numero_Pagina@@@@")
                    {
                        RectangleF r = htmlElementPdfRectangle.Rectangle;
                        // "&p;" is the text the library substitutes per page, so one text area
                        // gives each page its own number at the mapped spot.
                        Winnovative.WnvHtmlConvert.TextArea textArea = new Winnovative.WnvHtmlConvert.TextArea(r.X, r.Y, "&p;",
                                new System.Drawing.Font(new System.Drawing.FontFamily("Times New Roman"), 8, System.Drawing.GraphicsUnit.Point));
                        pdfConverter.PdfHeaderOptions.AddTextArea(textArea);
                    }
                }
            }
        }
        private static void AddFooter(string pie, Winnovative.WnvHtmlConvert.PdfConverter pdfConverter, string BaseURL, float altura)
        {
            string htmlString = "<head></head><body>" + pie.Replace("@@@@Numero_Pagina@@@@", @"<label id='npag'>@@@@Numero_Pagina@@@@</label>") + "</body>";
            pdfConverter.PdfDocumentOptions.ShowFooter = true;             // set if footer is added to generated PDF
            pdfConverter.PdfFooterOptions.FooterHeight = altura;               // set the footer height
            // construe el area del pie de pagina
            pdfConverter.PdfFooterOptions.HtmlToPdfArea = new Winnovative.WnvHtmlConvert.HtmlToPdfArea(0, 0, htmlString, BaseURL);
            // FitHeight scales the footer HTML to fit the footer height.
            pdfConverter.PdfFooterOptions.HtmlToPdfArea.FitHeight = true;
            pdfConverter.PdfFooterOptions.HtmlToPdfArea.EmbedFonts = false;
        }

        /// <summary>
        /// Returns the whole marker span including both markers, e.g.
        /// "[INI-ALTURAPIE]60[FIN-ALTURAPIE]", so callers can both strip it with Replace and parse
        /// the number inside. Returns "" when no end marker is found.
        /// </summary>
        private static string ObtenBuscaTexto(string TextoCompleto, string variableInicio, string variableFin)
        {
            //La funcion busca el Texto de nuestros Archivos que se
            //Encuentran con la siguiente Variable [INICIO]Texto[FIN]
            // Revisar el Archivo HTML que se adjunto para ver su Funcionamiento
            // INICIALIZAMOS VARIABLES
            int vInicioPosicion = 0;
            string vRetorno = "";
            string str = TextoCompleto;

            int longitudVariableBusca = variableInicio.Length;

            // The end marker is compared using the start marker's length, so this only finds pairs
            // whose two markers are the same length, as every pair used here is. When several
            // pairs exist, the last end marker wins and is paired with the latest start seen
            // before it.
            for (int i = 0; i <= str.Length - 1; i++)
            {
                if ((i + longitudVariableBusca) <= str.Length)
                {
                    if (str.Substring(i, longitudVariableBusca) == variableInicio) { vInicioPosicion = i; }//VARIABLE INICIO
                    //VARIABLE FIN
                    if (str.Substring(i, longitudVariableBusca) == variableFin) { vRetorno = str.Substring(vInicioPosicion, (i + longitudVariableBusca) - vInicioPosicion); }
                }
            }
            return vRetorno;
        }





        //#-# Formateo de variables en formatos 
        #region "Formateo de variables en formatos "

        public static string FormatterSpecialCharacters(string connectionString, string section)
        {
            //Se agregan varios tags de formateo
            section = section.Replace("&gt;", ">");
            section = section.Replace("&lt;", "<");
            section = section.Replace("&amp;", "&");
            section = section.Replace("<MSC>", "").Replace("<msc>", "");
            section = section.Replace("</MSC>", "").Replace("</msc>", "");
            section = section.Replace("[MSC]", "").Replace("[msc]", "");
            section = section.Replace("[FMSC]", "").Replace("[fmsc]", "");
            // Only whole words: "TrueType" stays as it is.
            section = Regex.Replace(section, @"\bTrue\b", "Sí");
            section = Regex.Replace(section, @"\bFalse\b", "No");
            // The order matters. Each pass works on the text left by the one before, and the
            // database-backed passes need connectionString to reach the database.
            section = AplicaFormatoFechaLarga(connectionString,section);
            section = AplicaFormatoHoraLarga(connectionString, section);
            section = AplicaFormatoFechaCorta(section);
            section = AplicaFormatoCurrency(section);
            section = AplicaFormatoNumeroLetra(connectionString, section);
            return section;




        }


        private static string AplicaFormatoNumeroLetra(string connectionString, string Form)
        {
            string FormC = Form;
            int vInicioPosicion = 0;
            string vRetorno = "";
            // str is a snapshot that is scanned while FormC is rewritten, so the indexes stay
            // valid as replacements change the length. Replace changes every identical span at
            // once.
            string str = FormC;
            string InicioNumero = "[INI-NUMEROLETRA]";
            string FinNumero = "[FIN-NUMEROLETRA]";
            string vValor = "";
            for (int i = 0; i <= str.Length - 1; i++)
            {
                // 17 is the length of both "[INI-NUMEROLETRA]" and "[FIN-NUMEROLETRA]".
                if ((i + 17) <= str.Length)
                {
                    if (str.Substring(i, 17) == InicioNumero) { vInicioPosicion = i; }//VARIABLE INICIO
                    //VARIABLE FIN
                    if (str.Substring(i, 17) == FinNumero)
                    {
                        vRetorno = str.Substring(vInicioPosicion, (i + 17) - vInicioPosicion);
                        vValor = vRetorno.Replace(InicioNumero, "");
                        vValor = vValor.Replace(FinNumero, "");
                        //Extraer el dato convertido de la base de datos
                        vValor = vValor + " " + DBManager.RegresaDato(connectionString, "SELECT lower(dbo.FncCantidadConLetra(cast('" + vValor.Replace("'", "''") + "' as decimal(18,2))) )");
                        FormC = FormC.Replace(vRetorno, vValor);
                    }
                }
            }
            return FormC;
        }


        private static string AplicaFormatoFechaCorta(string Form)
        {
            string FormC = Form;
            int vInicioPosicion = 0;
            string vRetorno = "";
            string str = FormC;
            string InicioFecha = "[INI-FORMATOFECHACORTA-ES-ES]";
            string FinFecha = "[FIN-FORMATOFECHACORTA-ES-ES]";
            string InicioFecha2 = "[INI-FORMATOFECHACORTA-EN-US]";
            string FinFecha2 = "[FIN-FORMATOFECHACORTA-EN-US]";
            //formato de fechas
            string Format = "dd/MM/yyyy";
            for (int i = 0; i <= str.Length - 1; i++)
            {
                // 29 is the length of all four short-date markers.
                if ((i + 29) <= str.Length)
                {
                    if (str.Substring(i, 29) == InicioFecha) { vInicioPosicion = i; Format = "dd/MM/yyyy"; }//VARIABLE INICIO
                    // The US marker switches the output to month first, the ES marker back to day first.
                    if (str.Substring(i, 29) == InicioFecha2) { vInicioPosicion = i; Format = "MM/dd/yyyy"; }//VARIABLE INICIO
                    //VARIABLE FIN
                    if ((str.Substring(i, 29) == FinFecha) || (str.Substring(i, 29) == FinFecha2))
                    {
                        vRetorno = str.Substring(vInicioPosicion, (i + 29) - vInicioPosicion);
                        // Non-breaking spaces and "<stime>" are removed so that only the date text
                        // reaches the parser.
                        string vValor = vRetorno.Replace("&nbsp;", string.Empty).Replace(InicioFecha2, "").Replace(InicioFecha, "").Replace("<stime>", "");
                        vValor = vValor.Replace("&nbsp;", string.Empty).Replace(FinFecha2, "").Replace(FinFecha, "").Replace("<stime>", "");
                        // An empty tag becomes empty text. Convert.ToDateTime parses with the
                        // current culture and throws on text it cannot read.
                        if (vValor != "") { vValor = Convert.ToDateTime(vValor.Trim()).ToString(Format); }
                        FormC = FormC.Replace(vRetorno, vValor);
                    }
                }
            }
            return FormC;
        }

        private static string AplicaFormatoCurrency(string Form)
        {
            string FormC = Form;
            int vInicioPosicion = 0;
            string vRetorno = "";
            string str = FormC;
            string InicioCurrency = "[INI-FORMATOCURRENCY-ES-ES]";
            string FinCurrency = "[FIN-FORMATOCURRENCY-ES-ES]";
            string InicioCurrency2 = "[INI-FORMATOCURRENCY-EN-US]";
            string FinCurrency2 = "[FIN-FORMATOCURRENCY-EN-US]";
            CultureInfo Format = new CultureInfo("es-ES");
            for (int i = 0; i <= str.Length - 1; i++)
            {
                // 27 is the length of all four currency markers.
                if ((i + 27) <= str.Length)
                {
                    if (str.Substring(i, 27) == InicioCurrency) { vInicioPosicion = i; Format = new CultureInfo("es-ES"); }//VARIABLE INICIO
                    if (str.Substring(i, 27) == InicioCurrency2) { vInicioPosicion = i; Format = new CultureInfo("en-US"); }//VARIABLE INICIO
                    //VARIABLE FIN
                    if ((str.Substring(i, 27) == FinCurrency) || (str.Substring(i, 27) == FinCurrency2))
                    {
                        vRetorno = str.Substring(vInicioPosicion, (i + 27) - vInicioPosicion);
                        string vValor = vRetorno.Replace("&nbsp;", string.Empty).Replace(InicioCurrency2, "").Replace(InicioCurrency, "");
                        vValor = vValor.Replace("&nbsp;", string.Empty).Replace(FinCurrency2, "").Replace(FinCurrency, "");
                        // "C" formats with the chosen culture's currency symbol and separators.
                        // The input is parsed with the current culture.
                        if (vValor != "") { vValor = Convert.ToDecimal(vValor.Trim()).ToString("C", Format); }
                        FormC = FormC.Replace(vRetorno, vValor);
                    }
                }
            }
            return FormC;
        }

        private static string AplicaFormatoHoraLarga(string connectionString, string Form)
        {
            string FormC = Form;
            int vInicioPosicion = 0;
            string vRetorno = "";
            string str = FormC;
            string InicioHora = "[INI-FORMATOHORALARGA]";
            string FinHora = "[FIN-FORMATOHORALARGA]";
            string vValor = "";
            for (int i = 0; i <= str.Length - 1; i++)
            {
                // 22 is the length of both long-time markers.
                if ((i + 22) <= str.Length)
                {
                    if (str.Substring(i, 22) == InicioHora) { vInicioPosicion = i; }//VARIABLE INICIO
                    //VARIABLE FIN
                    if (str.Substring(i, 22) == FinHora)
                    {
                        vRetorno = str.Substring(vInicioPosicion, (i + 22) - vInicioPosicion);
                        vValor = vRetorno.Replace(InicioHora, "");
                        vValor = vValor.Replace(FinHora, "");
                        if (vValor != "")
                        {
                            // At most the first five characters are sent, an "HH:mm" shape.
                            vValor = DBManager.RegresaDato(connectionString, "exec spGeneraHoraFormatoLargo '" + vValor.Substring(0, Math.Min(5, vValor.Length)).Replace("'", "''") + "'");
                        }
                        FormC = FormC.Replace(vRetorno, vValor);
                    }
                }
            }
            return FormC;
        }

        private static string AplicaFormatoFechaLarga(string connectionString, string Form)
        {
            string FormC = Form;
            int vInicioPosicion = 0;
            string vRetorno = "";
            string str = FormC;
            string InicioFecha = "[INI-FORMATOFECHALARGA]";
            string FinFecha = "[FIN-FORMATOFECHALARGA]";
            string vValor = "";
            for (int i = 0; i <= str.Length - 1; i++)
            {
                // 23 is the length of both long-date markers.
                if ((i + 23) <= str.Length)
                {
                    if (str.Substring(i, 23) == InicioFecha) { vInicioPosicion = i; }//VARIABLE INICIO
                    //VARIABLE FIN
                    if (str.Substring(i, 23) == FinFecha)
                    {
                        vRetorno = str.Substring(vInicioPosicion, (i + 23) - vInicioPosicion);
                        vValor = vRetorno.Replace(InicioFecha,"");
                        vValor = vValor.Replace(FinFecha, "");
                        if (vValor != "")
                        {
                            // The date is normalised to dd/MM/yyyy before it goes to the stored
                            // procedure, whatever form it had in the template.
                            vValor = DBManager.RegresaDato(connectionString, "exec spGeneraFechaFormatoLargo '" + Convert.ToDateTime(vValor.Trim()).ToString("dd/MM/yyyy")  + "'");
                        }
                        FormC = FormC.Replace(vRetorno, vValor);
                    }
                }
            }
            return FormC;
        }

        #endregion'Formateo de variables en formatos
    }



}
