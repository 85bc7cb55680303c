using Microsoft.Data.Sqlite;

namespace SyvaNix.Services.Sqlite;

/// <summary>
/// Opens connections to the staging SQLite file; the caller disposes the connection.
/// </summary>
public static class SqliteConnectionService
{
    public static SqliteConnection OpenConnection(string connectionString)
    {
        var connection = new SqliteConnection(connectionString);
        connection.Open();
        return connection;
    }
}
