/*
 * Copies payment forms from the SQLite export into the SQL Server FORMA_PLATNOSCI table, adding
 * only names not already present. Execute opens the connection and reads the SQLite forms with
 * ID_FIRMY remapped through FIRMA.idExport. If any rows exist, it inserts them in one transaction.
 * The insert lists no id column, and nothing is written back to SQLite.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;

using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions;

public class FormaPlatnosciDataGenerator : IDataGenerator
{
    public void Execute(ExportContext context)
    {
        using SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig);
        
        var formyPlatnosciRows = GetFormyPlatnosciFromSqlite(context);
        if (formyPlatnosciRows.Count > 0)
        {
            InsertFormyPlatnosci(msSqlConnection, formyPlatnosciRows);
        }
    }

    private void InsertFormyPlatnosci(SqlConnection msSqlConnection,
                           List<Dictionary<string, object>> rows)
    {
        // Every check and insert shares this transaction. A name repeated in the SQLite rows is
        // therefore found by the check after its first insert and is added only once.
        using var transaction = msSqlConnection.BeginTransaction();

        const string checkQuery = @"
                SELECT COUNT(1)
                FROM FORMA_PLATNOSCI
                WHERE NAZWA = @NAZWA;";

        const string insertQuery = @"
                INSERT INTO FORMA_PLATNOSCI
                (
                    NAZWA, SYSTEMOWY, DNI_NALEZNOSCI, DNI_ZOBOWIAZAN, GEN_AUTO_ROZLICZ,
                    WLICZAJ_DO_LIMITU, TERMINAL, KOD, PROSTY_DETAL, LINKI_PLATNOSCI, MA_NR_TRANSAKCJI,
                    AKTYWNA, ID_FIRMY, ID_PLATNIKA
                )
                VALUES
                (
                    @NAZWA, @SYSTEMOWY, @DNI_NALEZNOSCI, @DNI_ZOBOWIAZAN, @GEN_AUTO_ROZLICZ,
                    @WLICZAJ_DO_LIMITU, @TERMINAL, @KOD, @PROSTY_DETAL, @LINKI_PLATNOSCI, @MA_NR_TRANSAKCJI,
                    @AKTYWNA, @ID_FIRMY, @ID_PLATNIKA
                );";

        using var checkCmd = msSqlConnection.CreateCommand();
        using var insertCmd = msSqlConnection.CreateCommand();

        checkCmd.Transaction = transaction;
        checkCmd.CommandType = CommandType.Text;
        checkCmd.CommandText = checkQuery;

        insertCmd.Transaction = transaction;
        insertCmd.CommandType = CommandType.Text;
        insertCmd.CommandText = insertQuery;

        foreach (var row in rows)
        {

            // A missing, null or whitespace-only name becomes DBNull, and that row is skipped
            // entirely.
            var ewNazwaVal = MapDbNull(row, "NAZWA");
            if (ewNazwaVal != DBNull.Value)
            {
                string Nazwa = Convert.ToString(ewNazwaVal);
                checkCmd.Parameters.Clear();
                checkCmd.Parameters.AddWithValue("@NAZWA", Nazwa);

                int checkResult = 0;
                // If the name check throws a SqlException, the row is skipped.
                try
                {
                    var check = checkCmd.ExecuteScalar();
                    if (check != null && check != DBNull.Value)
                        checkResult = Convert.ToInt32(check);
                }
                catch (SqlException) { continue; }

                // A count of 0 means no form with this name exists yet in SQL Server, including
                // forms of other companies.
                if (checkResult <= 0)
                {
                    insertCmd.Parameters.Clear();
                    insertCmd.Parameters.AddWithValue("@NAZWA", (object)Nazwa);
                    // The remaining columns go through MapDbNull, so blank strings and missing
                    // keys are stored as NULL.
                    insertCmd.Parameters.AddWithValue("@SYSTEMOWY", MapDbNull(row, "SYSTEMOWY"));
                    insertCmd.Parameters.AddWithValue("@DNI_NALEZNOSCI", MapDbNull(row, "DNI_NALEZNOSCI"));
                    insertCmd.Parameters.AddWithValue("@DNI_ZOBOWIAZAN", MapDbNull(row, "DNI_ZOBOWIAZAN"));
                    insertCmd.Parameters.AddWithValue("@GEN_AUTO_ROZLICZ", MapDbNull(row, "GEN_AUTO_ROZLICZ"));
                    insertCmd.Parameters.AddWithValue("@WLICZAJ_DO_LIMITU", MapDbNull(row, "WLICZAJ_DO_LIMITU"));
                    insertCmd.Parameters.AddWithValue("@TERMINAL", MapDbNull(row, "TERMINAL"));
                    insertCmd.Parameters.AddWithValue("@KOD", MapDbNull(row, "KOD"));
                    insertCmd.Parameters.AddWithValue("@PROSTY_DETAL", MapDbNull(row, "PROSTY_DETAL"));
                    insertCmd.Parameters.AddWithValue("@LINKI_PLATNOSCI", MapDbNull(row, "LINKI_PLATNOSCI"));
                    insertCmd.Parameters.AddWithValue("@MA_NR_TRANSAKCJI", MapDbNull(row, "MA_NR_TRANSAKCJI"));
                    insertCmd.Parameters.AddWithValue("@AKTYWNA", MapDbNull(row, "AKTYWNA"));
                    // This is the mapped company id from the query. A form whose company has no
                    // FIRMA row arrives as null and is stored as NULL.
                    insertCmd.Parameters.AddWithValue("@ID_FIRMY", MapDbNull(row, "ID_FIRMY"));
                    insertCmd.Parameters.AddWithValue("@ID_PLATNIKA", MapDbNull(row, "ID_PLATNIKA"));

                    try
                    {
                        // A SqlException from the insert is swallowed; that form is absent and the
                        // others still commit.
                        insertCmd.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                    }
                }
            }
        }

        // Commits all inserts together once the loop ends.
        transaction.Commit();
    }

    /// <summary>
    /// The LEFT JOIN keeps forms that have no matching FIRMA row instead of dropping them.
    /// </summary>
    private List<Dictionary<string, object>> GetFormyPlatnosciFromSqlite(ExportContext context)
    {
        // ID_FIRMY is taken from FIRMA.idExport, so the company id is the SQL Server one: the
        // mapped column comes last and overwrites the stored one in the row. A company id 0 marks
        // the forms shared by all companies and stays 0.
        const string query = @"SELECT FORMA_PLATNOSCI.*,
                CASE WHEN FORMA_PLATNOSCI.ID_FIRMY = 0 THEN 0 ELSE FIRMA.idExport END AS ID_FIRMY
            FROM FORMA_PLATNOSCI
            LEFT JOIN FIRMA ON FIRMA.ID_FIRMY = FORMA_PLATNOSCI.ID_FIRMY;";
        return QueryExecutor.ExecuteSqliteQuery(context, query).Value;

    }

    /// <summary>
    /// Returns DBNull for a missing key, a null value or a whitespace-only string; any other value,
    /// such as 0, passes through unchanged.
    /// </summary>
    private object MapDbNull(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null
            ? (row[key] as string is string s && string.IsNullOrWhiteSpace(s) ? (object)DBNull.Value : row[key])
            : DBNull.Value;
    }

}
