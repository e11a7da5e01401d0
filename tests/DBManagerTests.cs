/*
 * Runs DBManager's query helpers against the database behind Database.Connection and depends on
 * its rows: file 7 described as foto.png, detail rows Uno and Dos for Prueba 1, and a Prueba with
 * Clave 1 named Ana O'Neil. The tests cover stored procedure calls, queries with and without
 * parameters, single-value reads and SQL errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using GeneratePDF;
using Xunit;

public class DBManagerTests
{
    [Fact]
    public void GetFromSPCallsTheProcedureWithItsParameters()
    {
        var file = DBManager.GetFromSP(Database.Connection, "sp_GetSpartan_File", new List<SqlParameter> { new SqlParameter("@File_Id", 7) });
        Assert.Equal("foto.png", file.Tables[0].Rows[0]["Description"]);
    }

    [Fact]
    public void ExecuteQueryReturnsRowsWithAndWithoutParameters()
    {
        var details = DBManager.ExecuteQuery(Database.Connection, "SELECT Concepto FROM Prueba_Detalle WHERE Prueba = 1 ORDER BY Id");
        Assert.Equal(new object[] { "Uno", "Dos" }, details.Tables[0].Rows.Cast<DataRow>().Select(row => row[0]));
        // A string over 4000 characters travels in its long (PLP) form.
        var parameters = new List<SqlParameter>
        {
            new SqlParameter { DbType = DbType.String, Value = "1", ParameterName = "@Clave" },
            new SqlParameter { DbType = DbType.String, Value = new string('x', 5000), ParameterName = "@Texto" },
        };
        // There is one column per value type checked: a string, a bool, a negative decimal with
        // scale 2, a datetime and an integer. A CHAR_LENGTH of 5000 shows that the long string
        // arrived whole.
        var record = DBManager.ExecuteQuery(Database.Connection, "SELECT Nombre, Activo, CAST(-1234.5 AS DECIMAL(18,2)), " +
            "CAST('2026-12-14 09:30' AS DATETIME), CHAR_LENGTH(@Texto) FROM Prueba WHERE Clave = @Clave", parameters);
        Assert.Equal(new object[] { "Ana O'Neil", true, -1234.50m, new DateTime(2026, 12, 14, 9, 30, 0), 5000 }, record.Tables[0].Rows[0].ItemArray);
    }

    [Fact]
    public void RegresaDatoGivesTheFirstValueOrEmpty()
    {
        Assert.Equal("Dos", DBManager.RegresaDato(Database.Connection, "SELECT Concepto FROM Prueba_Detalle WHERE Id = 2"));
        // A query that finds no row yields the empty string, not null.
        Assert.Equal("", DBManager.RegresaDato(Database.Connection, "SELECT Concepto FROM Prueba_Detalle WHERE Id = 0"));
    }

    [Fact]
    public void BadSqlThrowsSqlExceptionWithMariaDbsMessage()
    {
        var error = Assert.Throws<SqlException>(() => DBManager.ExecuteQuery(Database.Connection, "SELECT FROM"));
        Assert.Contains("You have an error in your SQL syntax", error.Errors[0].Message);
    }
}
