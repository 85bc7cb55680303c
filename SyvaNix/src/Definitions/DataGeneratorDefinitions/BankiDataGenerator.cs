/*
 * Copies bank rows from the SQLite export into the SQL Server BANKI table, then writes the
 * resulting SQL Server ids back into SQLite. Execute opens one SQL Server connection and reads the
 * current highest ID_BANKU before anything is inserted. It then loads every SQLite bank row. If
 * there are rows, InsertBanki adds each bank whose NUMER_BANKU is not yet present, shifting its
 * SQLite id by that maximum. UpdateSqliteIdExport then looks up each number's SQL Server id and
 * stores it in SQLite idExport.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;

using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions;

public class BankiDataGenerator : IDataGenerator
{
    public void Execute(ExportContext context)
    {
        using SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig);
        // This is read before any insert, so it is the highest id already in SQL Server. ISNULL
        // makes an empty table give 0, so ids are then copied unchanged.
        decimal maxIdBanku = GetMaxIdBanku(msSqlConnection);
        var bankiRows = GetBankiFromSqlite(context);
        if (bankiRows.Count > 0)
        {
            // The write-back must follow the insert: InsertBanki commits before returning, so the
            // later lookups see the new rows.
            InsertBanki(msSqlConnection, bankiRows, maxIdBanku);
            UpdateSqliteIdExport(context, msSqlConnection, bankiRows);
        }
    }

    /// <summary>
    /// Returns 0 when the query yields no row or no MaxIdBanku column. Otherwise it returns the
    /// stored maximum as a decimal.
    /// </summary>
    private decimal GetMaxIdBanku(SqlConnection msSqlConnection)
    {
        const string query = "SELECT ISNULL(MAX(ID_BANKU), 0) AS MaxIdBanku FROM BANKI;";
        var rows = QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query).Value;

        if (rows.Count > 0 && rows[0].ContainsKey("MaxIdBanku"))
        {
            return Convert.ToDecimal(rows[0]["MaxIdBanku"]);
        }

        return 0m;
    }

    private List<Dictionary<string, object>> GetBankiFromSqlite(ExportContext context)
    {
        const string query = "SELECT * FROM BANKI;";
        return QueryExecutor.ExecuteSqliteQuery(context, query).Value;
    }
    /// <summary>
    /// All checks and inserts share one transaction on the connection. A second SQLite row with the
    /// same bank number therefore sees the first one's uncommitted insert and is not added again.
    /// </summary>
    private void InsertBanki(SqlConnection msSqlConnection,
                           List<Dictionary<string, object>> rows,
                           decimal maxIdBanku)
    {
        using var transaction = msSqlConnection.BeginTransaction();

        const string checkQuery = @"
                SELECT COUNT(1)
                FROM BANKI
                WHERE NUMER_BANKU = @NUMER_BANKU;";

        const string insertQuery = @"
                INSERT INTO BANKI
                (
                    ID_BANKU, SYMBOL, NAZWA, NUMER_BANKU, MIEJSCOWOSC, ULICA_LOKAL,
                    KOD_POCZTOWY, TEL, E_MAIL, SEMAFOR, FLAGA_STANU, ADRES_WWW, SWIFT
                )
                VALUES
                (
                    @ID_BANKU, @SYMBOL, @NAZWA, @NUMER_BANKU, @MIEJSCOWOSC, @ULICA_LOKAL,
                    @KOD_POCZTOWY, @TEL, @E_MAIL, @SEMAFOR, @FLAGA_STANU, @ADRES_WWW, @SWIFT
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
            
            // MapDbNull turns a missing, null or whitespace-only number into DBNull, and such rows
            // are skipped entirely: no check, no insert.
            var ewNumerBankuVal =  MapDbNull(row, "NUMER_BANKU");
            if(ewNumerBankuVal!= DBNull.Value)
            {
                string NumerBankuVal = Convert.ToString(ewNumerBankuVal);
                checkCmd.Parameters.Clear();
                checkCmd.Parameters.AddWithValue("@NUMER_BANKU", NumerBankuVal);

                int checkResult = 0;
                // If the existence check throws a SqlException, the row is skipped and the loop
                // moves to the next one.
                try
                {
                    var check = checkCmd.ExecuteScalar();
                    if (check != null && check != DBNull.Value)
                        checkResult = Convert.ToInt32(check);
                }
                catch (SqlException) { continue; }

                // A count of 0 means no SQL Server bank has this number yet, so only then is the
                // row inserted.
                if (checkResult <= 0)
                {
                    insertCmd.Parameters.Clear();
                    // The new id is the SQLite id plus the maximum read earlier, for example
                    // SQLite id 3 with maximum 120 gives 123. Every row needs an ID_BANKU key
                    // here; a missing key throws out of the loop before the commit.
                    insertCmd.Parameters.AddWithValue("@ID_BANKU",(Convert.ToDecimal(row["ID_BANKU"]) + maxIdBanku));
                    // Every column except the number goes through MapDbNull, so blank strings and
                    // missing keys are stored as NULL.
                    insertCmd.Parameters.AddWithValue("@SYMBOL", MapDbNull(row, "SYMBOL"));
                    insertCmd.Parameters.AddWithValue("@NAZWA", MapDbNull(row, "NAZWA"));
                    insertCmd.Parameters.AddWithValue("@NUMER_BANKU", NumerBankuVal);
                    insertCmd.Parameters.AddWithValue("@MIEJSCOWOSC", MapDbNull(row, "MIEJSCOWOSC"));
                    insertCmd.Parameters.AddWithValue("@ULICA_LOKAL", MapDbNull(row, "ULICA_LOKAL"));
                    insertCmd.Parameters.AddWithValue("@KOD_POCZTOWY", MapDbNull(row, "KOD_POCZTOWY"));
                    insertCmd.Parameters.AddWithValue("@TEL", MapDbNull(row, "TEL"));
                    insertCmd.Parameters.AddWithValue("@E_MAIL", MapDbNull(row, "E_MAIL"));
                    insertCmd.Parameters.AddWithValue("@SEMAFOR", MapDbNull(row, "SEMAFOR"));
                    insertCmd.Parameters.AddWithValue("@FLAGA_STANU", MapDbNull(row, "FLAGA_STANU"));
                    insertCmd.Parameters.AddWithValue("@ADRES_WWW", MapDbNull(row, "ADRES_WWW"));
                    insertCmd.Parameters.AddWithValue("@SWIFT", MapDbNull(row, "SWIFT"));

                    // A SqlException from the insert is swallowed; that bank is simply absent, and
                    // the other rows still commit.
                    try
                    {
                        insertCmd.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                    }
                }
            }
        }

        // The commit happens only after the whole loop. An exception escaping the loop leaves the
        // transaction uncommitted when it is disposed.
        transaction.Commit();
    }

    /// <summary>
    /// For each SQLite row with a non-blank string number, this fetches the SQL Server id for that
    /// number and sets SQLite idExport to it. Rows whose number is not found are left unchanged.
    /// </summary>
    private void UpdateSqliteIdExport(ExportContext context,SqlConnection msSqlConnection,List<Dictionary<string, object>> sqliteRows)
    {
        if (sqliteRows == null || sqliteRows.Count == 0)
            return;
        var strQuery = string.Empty;

        foreach (var sqliteRow in sqliteRows)
        {
            if (!sqliteRow.ContainsKey("NUMER_BANKU") || sqliteRow["NUMER_BANKU"] == null)
                continue;

            // The `as string` cast means a number stored as a non-string value gives null, so that
            // row is skipped.
            var NUMER_BANKU = sqliteRow["NUMER_BANKU"] as string;
            if (NUMER_BANKU == null || string.IsNullOrWhiteSpace(NUMER_BANKU))
                continue;

           
           // Doubling single quotes keeps a number containing one inside the string literal of
           // both statements.
           string NUMER_BANKU_REPLACED = NUMER_BANKU.Replace("'", "''");
            // TOP 1 with ORDER BY picks the lowest id when several SQL Server banks share the
            // number.
            string selectMssql = "SELECT TOP 1 ID_BANKU FROM BANKI WHERE NUMER_BANKU = '" + NUMER_BANKU_REPLACED   + "' ORDER BY ID_BANKU;";
            var mssqlResult = QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, selectMssql).Value;

            if (mssqlResult.Count > 0 && mssqlResult[0].ContainsKey("ID_BANKU") && mssqlResult[0]["ID_BANKU"] != null)
            {
                int id = Convert.ToInt32(mssqlResult[0]["ID_BANKU"]);
                // The update matches on the number, so every SQLite row with that number receives
                // the same id.
                string strUpdate = $"UPDATE BANKI SET idExport = {id} WHERE NUMER_BANKU = '{NUMER_BANKU_REPLACED}';";
                strQuery += strUpdate + "\n";
                QueryExecutor.ExecuteSqliteQuery(context, strUpdate);
            }
        }
    }

    /// <summary>
    /// Returns DBNull for a missing key, a null value or a whitespace-only string, for example ""
    /// or "  ". Any other value, including 0, is returned unchanged.
    /// </summary>
    private object MapDbNull(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null
            ? (row[key] as string is string s && string.IsNullOrWhiteSpace(s) ? (object)DBNull.Value : row[key])
            : DBNull.Value;
    }

}
