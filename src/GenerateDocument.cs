/*
 * Turns a stored HTML format template into filled-in HTML for one record, and optionally into a
 * PDF. GetHtmlObject loads the template's header, body and footer. It rewrites the body in a fixed
 * order: [I-BLOQUEMR] row blocks, [MSC] distinct-value lists, SQL table divs, image sources and
 * single-value SQL spans. Last, it fills every remaining data-fieldpath span in all three parts
 * from one procedure call. All database access goes through DBManager, and FLD[column]
 * placeholders inside embedded queries are filled from the record's own row by
 * replaceFLDParameters.
 */
namespace GeneratePDF
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class GenerateDocument
    {
        /// <summary>
        /// Builds the parts with GetHtmlObject and passes them to PDFConverter separately, unlike
        /// GenerateHTML, which joins them.
        /// </summary>
        public static byte[] GeneratePDF(string ConnectionString, int idFormat, string RecordId, string ImgDirectory = "", string baseUrl = "")
        {
            var htmlObject = GetHtmlObject(ConnectionString, idFormat, RecordId, ImgDirectory, baseUrl);
            return PDFConverter.ConvertHTMLStringToPDF(htmlObject.Header, htmlObject.Body, htmlObject.Footer);
        }

        /// <summary>
        /// Skips all template processing: the given HTML becomes the body, with an empty header and
        /// footer.
        /// </summary>
        public static byte[] GeneratePDFFromHTML(string html)
        {
            return PDFConverter.ConvertHTMLStringToPDF("", html, "");
        }

        public static string GenerateHTML(string ConnectionString, int idFormat, string RecordId, string ImgDirectory = "", string baseUrl = "")
        {
            var htmlObject = GetHtmlObject(ConnectionString, idFormat, RecordId, ImgDirectory, baseUrl);
            // Joins the parts in header, body, footer order with nothing between them.
            string html = htmlObject.Header + htmlObject.Body + htmlObject.Footer;
            return html;
        }

        /// <summary>
        /// Para cambiar los FLD[ ] por datos reales
        /// </summary>
        /// <param name="idObject"></param>
        /// <param name="query"></param>
        /// <param name="ConnectionString"></param>
        /// <param name="RecordId"></param>
        public static string replaceFLDParameters(int idObject, string query, string ConnectionString, string RecordId)
        {            
            // Queries taken from template HTML may carry these entities, so they are turned back
            // into SQL comparison operators; &le; and &ge; become two-character operators. Without
            // any FLD placeholder, the decoded query returns without touching the database.
            query = query.Replace("&lt;", "<");
            query = query.Replace("&gt;", ">");
            query = query.Replace("&le;", "<=");
            query = query.Replace("&ge;", ">=");
            if (!query.Contains("FLD")) return query;

            // Looks up the table (Class_Name) and key column (Physical_Name) for the template's
            // object; Rows[0] throws if no metadata row exists.
            var dataSetDatos = DBManager.ExecuteQuery(ConnectionString, "SELECT Class_Name, Physical_Name  " +
                                                                      " FROM Spartan_Metadata WHERE Identifier_Type = 1 AND Object_Id = " + idObject);            
            var className = dataSetDatos.Tables[0].Rows[0]["Class_Name"].ToString();
            var physical_name = dataSetDatos.Tables[0].Rows[0]["Physical_Name"].ToString();
            var recordParameters = new List<SqlParameter>();
            recordParameters.Add(new SqlParameter { DbType = DbType.String, Value = RecordId, ParameterName = "@RecordId" });
            var dataSetDatos2 = DBManager.ExecuteQuery(ConnectionString, "SELECT * FROM " + className + " WHERE " + physical_name + " = @RecordId", recordParameters);
            var row = dataSetDatos2.Tables[0].Rows[0];
            foreach (DataColumn dc in row.Table.Columns)
            {
                // Each FLD[column] becomes the column's text with single quotes doubled, so it can
                // sit inside a SQL string literal: a value O'Brien in WHERE N = 'FLD[N]' gives
                // WHERE N = 'O''Brien'. Matching is exact and case-sensitive, so a placeholder
                // naming no column stays as written.
                query = query.Replace("FLD[" + dc.ColumnName + "]", row[dc.ColumnName].ToString().Replace("'", "''"));
            }


            return query;
        }

        /// <summary>
        /// Loads format idFormat and fills it for RecordId. ImgDirectory prefixes the paths of
        /// file-attribute images, and a non-empty baseUrl rewrites image sources. The passes run in
        /// order because later ones scan text left by earlier ones; for example, a block with no
        /// rows leaves its spans for the final field pass.
        /// </summary>
        public static HtmlObject GetHtmlObject(string ConnectionString, int idFormat, string RecordId, string ImgDirectory = "", string baseUrl = "")
        {
            try
            {
                string header = "";
                string body = "";
                string footer = "";

                /* GET FORMAT FROM SQL */
                var parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = idFormat, ParameterName = "@Format" });
                // The first row supplies the three template parts and the object id later used by
                // replaceFLDParameters; an unknown format throws at Rows[0].
                var dataSetFormat = DBManager.GetFromSP(ConnectionString, "Sp_GetFormatById", parameters);


                header = dataSetFormat.Tables[0].Rows[0]["Header"].ToString();
                body = dataSetFormat.Tables[0].Rows[0]["Body"].ToString();
                footer = dataSetFormat.Tables[0].Rows[0]["Footer"].ToString();
                int idObject = Convert.ToInt32(dataSetFormat.Tables[0].Rows[0]["Object"]);


                // These patterns are lazy up to the first closing quote or tag, so attribute
                // values cannot hold a double quote, and a span ends at its first </span>. The
                // plain h-card pattern needs the class to be exactly h-card, so spans of class
                // h-card sql are not taken as field spans.
                string dataFieldPathsRegEx = @"data-fieldpath=""(.*?)""";
                string spanBusinessCardRegEx = @"<span class=""h-card""(.*?)</span>";
                string spanBusinessCardSQLRegEx = @"<span class=""h-card sql""(.*?)</span>";
                // Dot does not match a newline by default, so (.|\n) lets a table div cross lines.
                // It still stops at the first </div>, so the table template must not contain a
                // nested closing div.
                string divBusinessCardSQLTableRegEx = @"<div class=""h-card sqlTable""(.|\n)*?</div>";
                // The two comment patterns are greedy, so each runs from the first start comment
                // to the last end comment in the text scanned.
                string spanBusinessCardTemplateSQLTableRegEx = @"<!--INISQLTABLE-->((.|\n)*)<!--ENDSQLTABLE-->";
                string spanBusinessCardTemplateRepeatRegEx = @"<!--INIREPEAT-->((.|\n)*)<!--ENDREPEAT-->";

                Regex rgxPath = new Regex(dataFieldPathsRegEx);
                string path = "";
                string classId = "";
                string dataFileinBody = "";
                Regex rgSpans = new Regex(spanBusinessCardRegEx);
                Regex rgSpansSQL = new Regex(spanBusinessCardSQLRegEx);
                Regex rgSpansDivSQL = new Regex(divBusinessCardSQLTableRegEx);
                Regex rgTemplateSQLTable = new Regex(spanBusinessCardTemplateSQLTableRegEx);
                Regex rgTemplateRepeat = new Regex(spanBusinessCardTemplateRepeatRegEx);


                string imgRegEx = @"<img alt="""" (.*?)>";
                Regex rgImg = new Regex(imgRegEx);
                string imgSrc = @"src=""(.*?)""";
                Regex rgImgSrc = new Regex(imgSrc);

                string dataQueryRegEx = @"data-query=""(.*?)""";
                Regex rgDataQuery = new Regex(dataQueryRegEx);

                List<String> sbody = new List<string>();
                List<String> sheader = new List<string>();
                List<String> sfooter = new List<string>();

                // for validation of repeat for metadata
                int iInicial = 0;
                int iFinal = 0;

                string blockText = "";
                string blockFields = "";
                string[] attribute = null;
                bool flagcontinue = false;
                            
     

                // Expands one [I-BLOQUEMR]...[F-BLOQUEMR] block per pass. The block's h-card spans
                // are queried together, and the block is copied once per returned row with that
                // row's values. Each pass removes the first start marker, by replacing the block
                // or stripping its markers, so the loop ends once none remain.
                while (body.ToUpper().Contains("[I-BLOQUEMR]"))
                {
                    flagcontinue = false;
                    string value = "";
                    // Markers match case-insensitively but are upper-cased first, so the
                    // exact-text Replace and IndexOf calls find them. A marker alone in a
                    // paragraph loses its <p> wrapper.
                    body = Regex.Replace(body, @"\[[IF]-BLOQUEMR\]", m => m.Value.ToUpper(), RegexOptions.IgnoreCase);
                    body = body.Replace("<p>[I-BLOQUEMR]</p>", "[I-BLOQUEMR]");
                    body = body.Replace("<p>[F-BLOQUEMR]</p>", "[F-BLOQUEMR]");
                    iInicial = body.IndexOf("[I-BLOQUEMR]");
                    if (iInicial != -1)
                    {
                        // Scans from the start marker to the first end marker; both markers are 12
                        // characters, and an end marker must follow the start, or the 12-character
                        // Substring runs out of range.
                        for (int j = iInicial; j <= body.Length - 1 && !flagcontinue; j++)
                        {
                            if (body.Substring(j, 12).ToUpper() == "[F-BLOQUEMR]")
                            {
                                iFinal = j;
                                j = body.Length;
                                flagcontinue = true;
                            }
                        }
                        // Covers both markers inclusively: a start at 100 and an end marker at 180
                        // give length (180 - 100) + 12 = 92.
                        blockText = body.Substring(iInicial, ((iFinal - iInicial) + 12));

                        //recorremos si tiene repetidos y los cambiamos a como deberia 
                        List<string> spansRepeat = new List<string>();

                        string replaceWith = "";
                        blockFields = "";

                        foreach (Match dataPath in rgSpans.Matches(blockText))
                        {
                            spansRepeat.Add(dataPath.Value);

                            path = rgxPath.Match(dataPath.Value).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                            // classId ends as the prefix before the first dot of the last span's
                            // path, and is sent as the principal class for the whole block.
                            classId = path.Split('.')[0];
                            blockFields += path + ",";
                        }
                        // Drops the trailing comma: spans A.1 and B.2 give @fields "A.1,B.2"; with
                        // no spans, the list stays empty.
                        blockFields = blockFields != string.Empty ? blockFields.Remove(blockFields.Length - 1) : blockFields;

                        string blockValue = "";
                        parameters = new List<SqlParameter>();
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = RecordId, ParameterName = "@Clave" });
                        parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = idFormat, ParameterName = "@FormatId" });
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = blockFields, ParameterName = "@fields" });
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = classId, ParameterName = "@principalClassId" });
                        var dataSetBlockValues = DBManager.GetFromSP(ConnectionString, "Sp_GetValuesForFormatByFields", parameters);

                        if (dataSetBlockValues.Tables.Count > 0)
                        {
                            foreach (DataRow row in dataSetBlockValues.Tables[0].Rows)
                            {
                                // Each row starts from a fresh copy of the block without its
                                // markers, and the copies are concatenated into value in row
                                // order. The column named by each span's path must exist in the
                                // result, or row[path] throws.
                                replaceWith = blockText.Replace("[F-BLOQUEMR]", "").Replace("[I-BLOQUEMR]", "");
                                foreach (var validateDataPath in spansRepeat)
                                {

                                    path = rgxPath.Match(validateDataPath).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                                    blockValue = row[path].ToString();

                                    // validacion de dato de archivo
                                    foreach (DataColumn column in dataSetBlockValues.Tables[0].Columns)
                                    {
                                        // For a non-empty cell, the last dot-separated segment of
                                        // its column name is the attribute id sent to the metadata
                                        // procedure. When Attribute_Type is "7", the cell is read
                                        // as a file id (Convert.ToInt32 throws on non-numeric
                                        // text) and shown as an img tag.
                                        if (column.ToString() == path)
                                        {
                                            string columnValue = row[column].ToString();
                                            if (columnValue != string.Empty)
                                            {
                                                attribute = column.ColumnName.Split('.');
                                                parameters = new List<SqlParameter>();
                                                parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = attribute[attribute.Length - 1], ParameterName = "@AttributeId" });
                                                var dataSpartanMetadata = DBManager.GetFromSP(ConnectionString, "sp_GetSpartan_Metadata", parameters);
                                                if (dataSpartanMetadata.Tables.Count > 0 && dataSpartanMetadata.Tables[0].Rows.Count > 0 && dataSpartanMetadata.Tables[0].Rows[0]["Attribute_Type"].ToString() == "7")
                                                {
                                                    int file_Id = Convert.ToInt32(columnValue);
                                                    parameters = new List<SqlParameter>();
                                                    parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = file_Id, ParameterName = "@File_Id" });
                                                    var dataFileInfo = DBManager.GetFromSP(ConnectionString, "sp_GetSpartan_File", parameters);
                                                    dataFileinBody = "";
                                                    if (dataFileInfo.Tables.Count > 0 && dataFileInfo.Tables[0].Rows.Count > 0)
                                                    {
                                                        // The path is ImgDirectory, file id, slash,
                                                        // Description: "/files/", id 42 and "logo.png" give
                                                        // "/files/42/logo.png". With no file row, src stays
                                                        // empty.
                                                        dataFileinBody = ImgDirectory + columnValue + "/" + dataFileInfo.Tables[0].Rows[0]["Description"].ToString();
                                                    }
                                                    string img = "<img src = '" + dataFileinBody + "' height = '115' width = '115' >";
                                                    if (replaceWith != "")
                                                    {
                                                        blockValue = img;
                                                    }

                                                }

                                            }

                                        }
                                    }
                                    // Every identical copy of this span in the row's copy becomes
                                    // the value, or the span's data-default when the value is
                                    // empty.
                                    replaceWith = replaceWith.Replace(validateDataPath, ReplacePropertyBags(validateDataPath, blockValue));
                                }                                
                                value += replaceWith;
                            }
                        }

                        // When no row produced text, only the markers are stripped; the spans stay
                        // in the body for the later field pass to fill.
                        if (value.Trim() != string.Empty)
                        {
                            body = body.Replace(blockText, value);
                        }
                        else
                        {
                            body = body.Replace(blockText, blockText.Replace("[F-BLOQUEMR]", "").Replace("[I-BLOQUEMR]", ""));
                        }
                    }

                    //revalidacion y cambio campos SQL
                    foreach (Match match in rgSpansSQL.Matches(blockText))
                    {
                        var toReplace = rgDataQuery.Match(match.Value).Value.Replace("data-query=", "").Replace("\"", "");
                        toReplace = replaceFLDParameters(idObject, toReplace, ConnectionString, RecordId);
                        var valor = DBManager.RegresaDato(ConnectionString, "sp_ExecuteQuery '" + toReplace.Replace("'", "''") + "'");
                        blockText = blockText.Replace(match.Value, ReplacePropertyBags(match.Value, valor));
                    }
                }


                // Expands one [MSC]...[FMSC] block per pass into a list of distinct values. For
                // each row, the values of all the block's spans are joined into a key, and only
                // the first row with a given key adds text. The text is the value of the last
                // span, plus ", ". With spans A and B and rows (x,y), (x,y), (x,z), the keys are
                // xy, xy, xz, and the block becomes "y, z, ".
                while (body.ToUpper().Contains("[MSC]"))
                {
                    string value = "";
                    body = Regex.Replace(body, @"\[F?MSC\]", m => m.Value.ToUpper(), RegexOptions.IgnoreCase);
                    body = body.Replace("<p>[MSC]</p>", "[MSC]");
                    body = body.Replace("<p>[FMSC]</p>", "[FMSC]");
                    iInicial = body.IndexOf("[MSC]");
                    if (iInicial != -1)
                    {
                        for (int j = iInicial; j <= body.Length - 1; j++)
                        {
                            // Same forward scan with the 6-character end marker, which must be
                            // present for Substring(j, 6) to stay in range.
                            if (body.Substring(j, 6).ToUpper() == "[FMSC]")
                            {
                                iFinal = j;
                                j = body.Length;
                            }
                        }
                        blockText = body.Substring(iInicial, ((iFinal - iInicial) + 6));

                        //recorremos si tiene repetidos y los cambiamos a como deberia 
                        List<string> spansRepeat = new List<string>();

                        blockFields = "";
                        path = "";
                        classId = "";
                        foreach (Match dataPath in rgSpans.Matches(blockText))
                        {
                            spansRepeat.Add(dataPath.Value);

                            path = rgxPath.Match(dataPath.Value).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                            classId = path.Split('.')[0];
                            blockFields += path + ",";
                        }
                        blockFields = blockFields != string.Empty ? blockFields.Remove(blockFields.Length - 1) : blockFields;

                        parameters = new List<SqlParameter>();
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = RecordId, ParameterName = "@Clave" });
                        parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = idFormat, ParameterName = "@FormatId" });
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = blockFields, ParameterName = "@fields" });
                        parameters.Add(new SqlParameter { DbType = DbType.String, Value = classId, ParameterName = "@principalClassId" });
                        var dataSetBlockValues = DBManager.GetFromSP(ConnectionString, "Sp_GetValuesForFormatByFields", parameters);

                        List<string> seenValues = new List<string>();

                        string valorDato = "";
                        if (dataSetBlockValues.Tables.Count > 0)
                        {
                            foreach (DataRow row in dataSetBlockValues.Tables[0].Rows)
                            {
                                valorDato = "";

                                foreach (var validateDataPath in spansRepeat)
                                {
                                    path = rgxPath.Match(validateDataPath).Value.Replace("data-fieldpath=", "").Replace("\"", "");

                                    valorDato += row[path].ToString();
                                }

                                if (!seenValues.Contains(valorDato))
                                {
                                    value += row[path].ToString() + ", ";
                                    seenValues.Add(valorDato);
                                }

                                
                            }
                        }
                        // The block, markers included, is replaced even by an empty value, which
                        // ends the loop; identical copies elsewhere in the body are replaced too.
                        body = body.Replace(blockText, value);
                    }
                }


                // Collects the remaining field spans of body, header and footer, in that order,
                // into one comma list of paths for a single lookup. The spans are kept per part,
                // and classId ends as the prefix of the last span found.
                string query = "";

                //################## FOR GET DATA FILE BODY ######################
                foreach (Match dataPath in rgSpans.Matches(body))
                {
                    sbody.Add(dataPath.Value);

                    path = rgxPath.Match(dataPath.Value).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                    classId = path.Split('.')[0];

                    query = query + path + ",";
                }

                //################## FOR GET DATA FILE HEADER ######################
                foreach (Match dataPath in rgSpans.Matches(header))
                {
                    sheader.Add(dataPath.Value);

                    path = rgxPath.Match(dataPath.Value).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                    classId = path.Split('.')[0];

                    query = query + path + ",";
                }

                //################## FOR GET DATA FILE FOOTER ######################
                foreach (Match dataPath in rgSpans.Matches(footer))
                {
                    sfooter.Add(dataPath.Value);

                    path = rgxPath.Match(dataPath.Value).Value.Replace("data-fieldpath=", "").Replace("\"", "");
                    classId = path.Split('.')[0];

                    query = query + path + ",";
                }



                //************************************************************************************
                //Para consultas tipo tablas SQL
                //************************************************************************************


                foreach (Match match in rgSpansDivSQL.Matches(body))
                {
                    var toReplace = rgDataQuery.Match(match.Value).Value.Replace("data-query=", "").Replace("\"", "");
                    toReplace = replaceFLDParameters(idObject, toReplace, ConnectionString, RecordId);
                    var dataSetTable = DBManager.ExecuteQuery(ConnectionString, toReplace);
                    var resultSet = rgTemplateSQLTable.Matches(match.Value);
                    if (resultSet.Count > 0)
                    {
                        var resultSetRepeat = rgTemplateRepeat.Matches(match.Value);

                        if (resultSetRepeat != null && resultSetRepeat.Count > 0)
                        {
                            string repeat = string.Empty;
                            foreach (DataRow row2 in dataSetTable.Tables[0].Rows)
                            {


                                string repeatValue = resultSetRepeat[0].Value.Replace("<!--INIREPEAT-->", string.Empty).Replace("<!--ENDREPEAT-->", string.Empty);
                                foreach (DataColumn dc in row2.Table.Columns)
                                {
                                    repeatValue = repeatValue.Replace("FLD[" + dc.ColumnName + "]", row2[dc.ColumnName].ToString());
                                }
                                repeat += repeatValue;
                            }
                            // A SQLTABLE part
                            // <table><!--INIREPEAT--><tr><td>FLD[Name]</td></tr><!--ENDREPEAT--></table>
                            // and rows A and B give
                            // <table><tr><td>A</td></tr><tr><td>B</td></tr></table>.
                            var strBloque = resultSet[0].Value.Replace(resultSetRepeat[0].Value, repeat).Replace("<!--INISQLTABLE-->", string.Empty).Replace("<!--ENDSQLTABLE-->", string.Empty);
                            body = body.Replace(match.Value, strBloque);
                        }




                    }
                }

                // Takes the text between fileName= and the next &; a source with no & after
                // fileName= yields an empty name.
                string fileNameRegEx = "fileName=(.*?)&";
                Regex rgFileName = new Regex(fileNameRegEx);

                foreach (Match match in rgImg.Matches(body))
                {
                    var toReplaceRoute = match.Value;
                    var toReplace = rgImgSrc.Match(match.Value).Value.Replace("src=", "").Replace("\"", "");
                    var uri = new Uri(toReplace, UriKind.RelativeOrAbsolute);
                    var pathWithoutHost = rgFileName.Match(toReplace).Value.Replace("fileName=", "").Replace("&", "");
                    if (baseUrl != string.Empty)
                    {
                        var valor = baseUrl + "Uploads" + "/" + "ImagesCkEditor" + "/" + "Formatos" + "/" + pathWithoutHost;
                        toReplaceRoute = toReplaceRoute.Replace(uri.ToString(), valor);
                        body = body.Replace(match.Value, toReplaceRoute);
                    }
                }

                // Sends each span's data-query, FLD placeholders filled, as a quoted argument to
                // sp_ExecuteQuery, so quotes are doubled again: WHERE N = 'O''Brien' reaches the
                // procedure as written before this second doubling. The first cell of the result,
                // or the span's data-default, replaces the span.
                foreach (Match match in rgSpansSQL.Matches(body))
                {
                    var toReplace = rgDataQuery.Match(match.Value).Value.Replace("data-query=", "").Replace("\"", "");
                    toReplace = replaceFLDParameters(idObject, toReplace, ConnectionString, RecordId);
                    var valor = DBManager.RegresaDato(ConnectionString, "sp_ExecuteQuery '" + toReplace.Replace("'", "''") + "'");
                    body = body.Replace(match.Value, ReplacePropertyBags(match.Value, valor));
                }

                // Drops the trailing comma only when a path was collected, so an empty list is
                // sent as an empty string.
                query = query.Trim().Length > 0 ? query.Remove(query.Length - 1) : query;
                parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter { DbType = DbType.String, Value = RecordId, ParameterName = "@Clave" });
                parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = idFormat, ParameterName = "@FormatId" });
                parameters.Add(new SqlParameter { DbType = DbType.String, Value = query, ParameterName = "@fields" });
                parameters.Add(new SqlParameter { DbType = DbType.String, Value = classId, ParameterName = "@principalClassId" });
                // Only Rows[0] is read, and each of its columns is named by a field path.
                var dataSetFieldValues = DBManager.GetFromSP(ConnectionString, "Sp_GetValuesForFormatByFields", parameters);

                if (dataSetFieldValues.Tables.Count > 0 && dataSetFieldValues.Tables[0].Rows.Count > 0)
                {
                    foreach (DataColumn dc in dataSetFieldValues.Tables[0].Columns)
                    {
                        var valor = dataSetFieldValues.Tables[0].Rows[0][dc].ToString();
                        if (valor != string.Empty)
                        {
                            // Here the attribute id is the second dot-separated segment, so column
                            // names must contain a dot; the block pass uses the last segment
                            // instead.
                            attribute = dc.ColumnName.Split('.');
                            parameters = new List<SqlParameter>();
                            parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = attribute[1], ParameterName = "@AttributeId" });
                            var dataSpartanMetadata = DBManager.GetFromSP(ConnectionString, "sp_GetSpartan_Metadata", parameters);
                            if (dataSpartanMetadata.Tables.Count > 0 && dataSpartanMetadata.Tables[0].Rows.Count > 0 && dataSpartanMetadata.Tables[0].Rows[0]["Attribute_Type"].ToString() == "7")
                            {
                                int file_Id = Convert.ToInt32(valor);
                                parameters = new List<SqlParameter>();
                                parameters.Add(new SqlParameter { DbType = DbType.Int32, Value = file_Id, ParameterName = "@File_Id" });
                                var dataFileInfo = DBManager.GetFromSP(ConnectionString, "sp_GetSpartan_File", parameters);
                                dataFileinBody = "";
                                if (dataFileInfo.Tables.Count > 0 && dataFileInfo.Tables[0].Rows.Count > 0)
                                {
                                    dataFileinBody = ImgDirectory + valor + "/" + dataFileInfo.Tables[0].Rows[0]["Description"].ToString();
                                }
                                valor = "<img src = '" + dataFileinBody + "' height = '115' width = '115' >";
                            }
                        }
                        // Boolean cells, whose text is True or False, are shown as Sí or No.
                        if (valor == "True") { valor = "Sí"; }
                        if (valor == "False") { valor = "No"; }

                        // Per part, only the first collected span holding the quoted column name
                        // is used. Replace changes every identical copy of that span's markup, but
                        // spans for the same path with different markup keep their placeholder.
                        string replaceWith = sheader.Where(x => x.Contains("\"" + dc.ColumnName + "\"")).FirstOrDefault() ?? "";
                        if (header != "" && replaceWith != "")
                        {
                            header = header.Replace(replaceWith, ReplacePropertyBags(replaceWith, valor));
                        }

                        replaceWith = sbody.Where(x => x.Contains("\"" + dc.ColumnName + "\"")).FirstOrDefault() ?? "";
                        if (body != "" && replaceWith != "")
                        {
                            body = body.Replace(replaceWith, ReplacePropertyBags(replaceWith, valor));
                        }

                        replaceWith = sfooter.Where(x => x.Contains("\"" + dc.ColumnName + "\"")).FirstOrDefault() ?? "";
                        if (footer != "" && replaceWith != "")
                        {
                            footer = footer.Replace(replaceWith, ReplacePropertyBags(replaceWith, valor));
                        }
                    }
                }
                
                // Runs after all replacements, so inserted values go through
                // FormatterSpecialCharacters too.
                body = PDFConverter.FormatterSpecialCharacters(ConnectionString, body);
                header = PDFConverter.FormatterSpecialCharacters(ConnectionString, header);
                footer = PDFConverter.FormatterSpecialCharacters(ConnectionString, footer);
                HtmlObject htmlObject = new HtmlObject { Body = body, Header = header, Footer = footer };
                return htmlObject;
            }
            catch (FileNotFoundException e)
            {
                throw e;
            }
            catch (IOException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns valor unless it is empty and the span's markup has a non-empty data-default,
        /// which is then returned; an empty value for data-default="N/A" gives N/A. Callers swap
        /// the whole span markup for this text, so the tag itself is not kept.
        /// </summary>
        private static string ReplacePropertyBags(string toReplace, string valor)
        {
            string defaultValueRegEx = "data-default=\"(.*?)\"";
            Regex rgDefault = new Regex(defaultValueRegEx);
            string valorDefault = rgDefault.Match(toReplace).Value.Replace("data-default=", "").Replace("\"", "");

            if (valor == "" && valorDefault != null && valorDefault != "")
            {
                valor = valorDefault;
            }

            return valor;
        }
    }

    /// <summary>
    /// Holds the three filled parts from GetHtmlObject, which GeneratePDF passes separately and
    /// GenerateHTML joins.
    /// </summary>
    public class HtmlObject
    {
        public string Header { get; set; }
        public string Body { get; set; }
        public string Footer { get; set; }
    }
}
