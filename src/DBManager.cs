/*
 * Runs SQL Server commands and returns their results in memory. Every method opens its own
 * connection, runs one command (a stored procedure or plain text) and lets a SqlDataAdapter fill a
 * new DataSet with each result set the command returns. The command and connection are disposed
 * before the method returns, so calls share no connection or state. RegresaDato narrows the result
 * to the first cell of the first row, as text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace GeneratePDF
{
    public static class DBManager
    {
        /// <summary>
        /// Returns one DataTable per result set the procedure produces, in order; a procedure with
        /// no result set gives a DataSet with zero tables, which is why callers check Tables.Count
        /// before reading Tables[0].
        /// </summary>
        public static DataSet GetFromSP(string connString, string spName, List<SqlParameter> parameters)
        {
            DataSet resultDataSet = new DataSet();

            using (SqlConnection connection = new SqlConnection(connString))
            {

                using (SqlCommand cmd = new SqlCommand(spName, connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is in seconds, so 360000 lets the command run up to 100 hours
                    // before it is cancelled; every method here uses the same value.
                    cmd.CommandTimeout = 360000;
                    // parameters must not be null. A SqlParameter can belong to only one command's
                    // collection, so callers build a fresh list for each call, as GenerateDocument
                    // does.
                    foreach (SqlParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                    // Opened before Fill, so the adapter uses this open connection, which is
                    // closed when the using block disposes it.
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(resultDataSet);
                    }
                    
                }
            }

            return resultDataSet;
        }


        /// <summary>
        /// Execute a query
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuery(string connString, string query)
        {
            DataSet resultDataSet = new DataSet();

            using (SqlConnection connection = new SqlConnection(connString))
            {

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    // No parameters are bound, so any values must already be written into the
                    // text, as replaceFLDParameters does for the queries GenerateDocument runs.
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 360000;
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(resultDataSet);
                    }
                }
            }

            return resultDataSet;
        }

        /// <summary>
        /// Execute a query with parameters
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="query"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuery(string connString, string query, List<SqlParameter> parameters)
        {
            DataSet resultDataSet = new DataSet();

            using (SqlConnection connection = new SqlConnection(connString))
            {

                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 360000;
                    // Each parameter is bound by name to an @ marker in the query text, such as
                    // @RecordId in the record lookup of replaceFLDParameters.
                    foreach (SqlParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(resultDataSet);
                    }
                }
            }

            return resultDataSet;
        }

        /// <summary>
        /// Runs the text as a command and returns the first column of the first row of the first
        /// result set, trimmed. GenerateDocument passes a procedure call with the query as a quoted
        /// argument. No result set or no row gives an empty string, as does a DBNull cell.
        /// </summary>
        public static string RegresaDato(string connString, string sp)
        {
            DataSet resultDataSet = new DataSet();

            using (SqlConnection connection = new SqlConnection(connString))
            {

                using (SqlCommand cmd = new SqlCommand(sp, connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 360000;
                    connection.Open();
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(resultDataSet);
                        if (resultDataSet.Tables.Count > 0 && resultDataSet.Tables[0].Rows.Count > 0)
                        {
                            return resultDataSet.Tables[0].Rows[0].ItemArray[0].ToString().Trim();
                        }
                        
                    }
                }
            }

            return "";
        }
    }
}
