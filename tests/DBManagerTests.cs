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
        var parameters = new List<SqlParameter> { new SqlParameter { DbType = DbType.String, Value = "1", ParameterName = "@Clave" } };
        var record = DBManager.ExecuteQuery(Database.Connection, "SELECT Nombre, Activo FROM Prueba WHERE Clave = @Clave", parameters);
        Assert.Equal(new object[] { "Ana O'Neil", true }, record.Tables[0].Rows[0].ItemArray);
    }

    [Fact]
    public void RegresaDatoGivesTheFirstValueOrEmpty()
    {
        Assert.Equal("Dos", DBManager.RegresaDato(Database.Connection, "SELECT Concepto FROM Prueba_Detalle WHERE Id = 2"));
        Assert.Equal("", DBManager.RegresaDato(Database.Connection, "SELECT Concepto FROM Prueba_Detalle WHERE Id = 0"));
    }

    [Fact]
    public void BadSqlThrowsSqlExceptionWithMariaDbsMessage()
    {
        var error = Assert.Throws<SqlException>(() => DBManager.ExecuteQuery(Database.Connection, "SELECT FROM"));
        Assert.Contains("You have an error in your SQL syntax", error.Errors[0].Message);
    }
}
