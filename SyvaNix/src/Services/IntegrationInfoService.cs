/*
 * Records which source application and version produced an integration by writing one row to
 * INTEGRATOR_ZRODLO in the target MS SQL database. Save first reads the NIP from the first row of
 * the local FIRMA table through the SQLite service. It then opens a connection and one
 * transaction, creates the table if it is absent, looks up ID_FIRMY in the target FIRMA table and
 * inserts the row. Every step runs inside one try block, so any exception, including one thrown
 * while reading the NIP, comes back as a failure result instead of propagating.
 */
using CSharpFunctionalExtensions;
using Shared.Connections.MsSql;
using Shared.DataStructures;
using SyvaNix.Context;
using SyvaNix.Properties;

namespace SyvaNix.Services;

public static class IntegrationInfoService
{
    public static Result Save(IntegrationContext integrationContext)
    {
        try
        {
            var nipResult = GetNIP(integrationContext);
            if (nipResult.IsFailure)
            {
                return Result.Failure(nipResult.Error);
            }
            var nip = nipResult.Value;

            // Połączenie z bazą docelową
            using var sqlConnection = MsSqlConnectionService.OpenConnection(integrationContext.ExportContext.MsSqlConnectionConfig);
            // All commands below share this transaction, so returning before Commit disposes it
            // uncommitted and rolls back the insert, along with a table created just above.
            using var transaction = sqlConnection.BeginTransaction();
            // Upewnij się że tabela INTEGRATOR_ZRODLO istnieje (defensywnie)
            using (var sqlCommand = sqlConnection.CreateCommand())
            {
                sqlCommand.Transaction = transaction;
                sqlCommand.CommandText = @"
IF OBJECT_ID(N'dbo.INTEGRATOR_ZRODLO', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[INTEGRATOR_ZRODLO](
        [DATA_UTWORZENIA] DATETIME NOT NULL,
        [ID_FIRMY] INT NOT NULL,
        [NIP] VARCHAR(20) NOT NULL,
        [APLIKACJA_ZRODLOWA] VARCHAR(255) NOT NULL,
        [WERSJA] VARCHAR(10) NOT NULL
    );
END;";
                sqlCommand.ExecuteNonQuery();
            }
            
            // Znajdź ID_FIRMY po NIP
            int idFirmy = GetIdFirmyFromExportDatabase(sqlConnection, transaction, nip);

            // The lookup yields 0 when no target FIRMA row has this NIP, so that case stops here
            // without inserting anything.
            if (idFirmy <= 0)
            {
                return Result.Failure($"nie znaleziono ID_FIRMY dla NIP: {nip}");
            }

            // Wstaw rekord do INTEGRATOR_ZRODLO
            using (var insertCommand = sqlConnection.CreateCommand())
            {
                insertCommand.Transaction = transaction;
                insertCommand.CommandText = @"
                    INSERT INTO [dbo].[INTEGRATOR_ZRODLO] ([DATA_UTWORZENIA], [ID_FIRMY], [NIP], [APLIKACJA_ZRODLOWA], [WERSJA])
                    VALUES (@dataUtworzenia, @idFirmy, @nip, @aplikacjaZrodlowa, @wersja);";
                insertCommand.Parameters.Clear();
                // Local time of the call, not UTC.
                insertCommand.Parameters.AddWithValue("@dataUtworzenia", DateTime.Now);
                insertCommand.Parameters.AddWithValue("@idFirmy", idFirmy);
                insertCommand.Parameters.AddWithValue("@nip", nip);
                insertCommand.Parameters.AddWithValue("@aplikacjaZrodlowa", integrationContext.ImportContext.Plugin.Name);
                insertCommand.Parameters.AddWithValue("@wersja", Resources.AppInfo_Constants_AppVersion);
    
                insertCommand.ExecuteNonQuery();
            }
            
            transaction.Commit();

            return Result.Success();
        }
        catch (Exception ex)
        {
            return Result.Failure($"błąd zapisu danych do INTEGRATOR_ZRODLO: {ex.Message}");
        }
    }

    private static Result<string> GetNIP(IntegrationContext integrationContext)
    {
        // The column position comes from an exact, case-sensitive match on the key "NIP", and a
        // missing FIRMA table or NIP column throws here, which Save turns into a failure.
        var firmaTable = integrationContext.Tables.Find(t => t.Name == "FIRMA");
        var nipColumnIndex = firmaTable.StructureColumns
            .Select((column, index) => new { Index = index, Name = column.Key })
            .Where(x => string.Equals(x.Name, "NIP", StringComparison.Ordinal))
            .Select(x => x.Index)
            .First();

        var rowsResult = integrationContext.SqliteService.LoadTableRows(firmaTable.Name);
        if (rowsResult.IsFailure)
        {
            return Result.Failure<string>(rowsResult.Error);
        }

        // Only the first stored FIRMA row is read, however many rows there are.
        var nip = rowsResult.Value[0][nipColumnIndex].ToString();
        
        return Result.Success(nip);
    }
    
    private static int GetIdFirmyFromExportDatabase(Microsoft.Data.SqlClient.SqlConnection connection, Microsoft.Data.SqlClient.SqlTransaction transaction, string nip)
    {
        using (var command = connection.CreateCommand())
        {
            command.Transaction = transaction;
            // MAX reduces several rows sharing one NIP to the highest ID_FIRMY, and ISNULL turns
            // the no-match NULL into 0; for example, IDs 4 and 9 for one NIP give 9, and no match
            // gives 0.
            command.CommandText = @"
SELECT ISNULL(MAX(ID_FIRMY), 0) AS idFirmy
FROM FIRMA 
WHERE NIP = @nip;";
            command.Parameters.AddWithValue("@nip", nip);
            var result = command.ExecuteScalar();
            // A null or DBNull scalar also maps to 0, the same value Save treats as not found.
            if (result == null || result == DBNull.Value)
            {
                return 0;
            }
            return Convert.ToInt32(result);
        }
    }
}
