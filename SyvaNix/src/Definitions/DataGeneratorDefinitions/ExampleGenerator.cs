/*
 * Runs a fixed series of demonstration statements against SQL Server and then SQLite. It calls the
 * Historia_Dodaj procedure with 1 and 2, then reads every Wpis from historia. For each value read,
 * it calls the procedure again with a "Test: " prefix. After the SQL Server connection is closed,
 * it sets IdExport to 1 on every Pracownicy row in SQLite.
 */
using CSharpFunctionalExtensions;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;

using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions;

/// <summary>
/// Generator przykładowy - wykonuje przykładowe zapytania MSSQL i SQLite
/// </summary>
public class ExampleGenerator : IDataGenerator
{
    public void Execute(ExportContext context)
    {
        using (SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig))
        {
            // Przykład wykonania zapytania MSSQL
            MethodExample1(msSqlConnection, 1);
            MethodExample1(msSqlConnection, 2);

            // The read follows the two procedure calls on the same connection, and each value read
            // is passed on to the next step.
            var numbers = MethodExample2(msSqlConnection);
            MethodExample3(msSqlConnection, numbers);
        }

        // The SQLite step runs after the using block has closed the SQL Server connection.
        MethodExample4(context);
    }

    private void MethodExample1(SqlConnection connection, int number)
    {
        string wpis = $"EXEC dbo.Historia_Dodaj '{number}';";
        QueryExecutor.ExecuteMsSqlQuery(connection, wpis);
    }

    private List<string> MethodExample2(SqlConnection connection)
    {

        Result<List<Dictionary<string, object>>> data = QueryExecutor.ExecuteMsSqlQuery(connection, "SELECT Wpis FROM historia;");
        var resultList = data.Value;

        var numbers = new List<string>();
        foreach (var row in resultList)
        {
            if (row.ContainsKey("Wpis"))
            {
                // Rows without a Wpis column are skipped. A null value is added as null and later
                // becomes "Test: " with nothing after it.
                numbers.Add(row["Wpis"]?.ToString());
            }
        }

        return numbers;
    }

    private void MethodExample3(SqlConnection connection, List<string> numbers)
    {

        foreach(var wpis in numbers)
        {
            string tekst = "Test: " + wpis;
            // Single quotes in the entry are doubled so the text stays one string literal in the
            // EXEC statement.
            string sql = "EXEC dbo.Historia_Dodaj '" + tekst.Replace("'", "''") + "';";

            QueryExecutor.ExecuteMsSqlQuery(connection, sql);
        }
    }

    private void MethodExample4(ExportContext context)
    {
        // The statement has no WHERE clause, so every Pracownicy row is changed.
        string sqliteQuery = "Update Pracownicy SET IdExport = 1";
        QueryExecutor.ExecuteSqliteQuery(context, sqliteQuery);
    }
}
