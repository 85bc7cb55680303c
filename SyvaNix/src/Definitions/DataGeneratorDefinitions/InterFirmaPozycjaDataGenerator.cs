/*
 * Copies WARTOSC values of INTERFIRMAPOZYCJA rows from the SQLite store into the SQL Server table
 * of the same name, matching rows by ID_POZYCJI. Execute opens the SQL Server connection, reads
 * every SQLite row and passes the list to the update step. That step checks and updates each row
 * inside one transaction, and then marks each updated row in SQLite by writing its ID_POZYCJI into
 * idExport.
 */
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using System;
using System.Collections.Generic;
using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;


namespace SyvaNix.Definitions.DataGeneratorDefinitions
{
    public class InterFirmaPozycjaDataGenerator : IDataGenerator
    {
        public void Execute(ExportContext context)
        {
            using (SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig))
            {
                List<Dictionary<string, object?>> interFirmaPozycja = GetInterFirmaPozycjaFromSqlite(context);

                // With no SQLite rows, no transaction is started.
                if (interFirmaPozycja.Count > 0)
                {
                    UpdateMssqlInterFirmaPozycja(context, msSqlConnection, interFirmaPozycja);                 
                }
            }
        }

        //pobieramy dane z sqlite
        private List<Dictionary<string, object?>> GetInterFirmaPozycjaFromSqlite(ExportContext context)
        {
            string query = @"SELECT * FROM INTERFIRMAPOZYCJA;";
            var result = QueryExecutor.ExecuteSqliteQuery(context, query);

            return result.Value;
        }

        //wysyłamy dane do sqlserver
        private void UpdateMssqlInterFirmaPozycja(
            ExportContext context,
            SqlConnection msSqlConnection,
            List<Dictionary<string, object?>> rows)
        {
            // Checks and updates share this transaction, which is committed once after the loop.
            // An uncaught exception leaves before Commit, and disposing the transaction then rolls
            // back the server changes. SQLite rows that were already marked stay marked.
            using (var transaction = msSqlConnection.BeginTransaction())
            {
                string checkQuery = @"
                SELECT COUNT(1)
                FROM INTERFIRMAPOZYCJA
                WHERE ID_POZYCJI = @ID_POZYCJI;";


                string updateQuery = @"UPDATE INTERFIRMAPOZYCJA
                  SET WARTOSC = @WARTOSC
                  WHERE ID_POZYCJI = @ID_POZYCJI;";

                using (SqlCommand checkCmd = msSqlConnection.CreateCommand())
                using (SqlCommand updateCmd = msSqlConnection.CreateCommand())
                {
                    checkCmd.Transaction = transaction;
                    checkCmd.CommandType = System.Data.CommandType.Text;
                    checkCmd.CommandText = checkQuery;

                    updateCmd.Transaction = transaction;
                    updateCmd.CommandType = System.Data.CommandType.Text;
                    updateCmd.CommandText = updateQuery;

                    foreach (var row in rows)
                    {
                        var id_pozycji = MapDbNull(row, "ID_POZYCJI");
                        var wartosc = MapDbNull(row, "WARTOSC");

                        // Rows with a missing, null or blank id or value are skipped. For example,
                        // a WARTOSC of "   " maps to DBNull, so that row is neither sent nor
                        // marked.
                        if (id_pozycji != DBNull.Value && wartosc != DBNull.Value)
                        {
                            var strId_pozycji = Convert.ToString(id_pozycji);
                            var strWartosc = Convert.ToString(wartosc);

                            checkCmd.Parameters.Clear();
                            // The check binds the id as text, while the update binds it as
                            // decimal. Convert.ToDecimal throws on non-numeric text, and only
                            // SqlException is caught here.
                            checkCmd.Parameters.AddWithValue("@ID_POZYCJI", strId_pozycji);

                            int count = 0;
                            try
                            {
                                var scalar = checkCmd.ExecuteScalar();
                                if (scalar != null && scalar != DBNull.Value) count = Convert.ToInt32(scalar);
                            }
                            catch (SqlException)
                            {                                
                                // A failed check skips only this row, and the transaction
                                // continues.
                                continue;
                            }

                            // Ids absent on the server are not inserted, and their SQLite rows
                            // stay unmarked.
                            if (count != 0)
                            {
                                updateCmd.Parameters.Clear();
                                updateCmd.Parameters.AddWithValue("@ID_POZYCJI", Convert.ToDecimal(strId_pozycji));
                                updateCmd.Parameters.AddWithValue("@WARTOSC", Convert.ToString(strWartosc));

                                try
                                {
                                    updateCmd.ExecuteNonQuery();

                                    // SQLite is marked only after the server update succeeds. A
                                    // SqlException from the update is swallowed, so that row stays
                                    // unmarked.
                                    UpdateSqliteIdExport(context, Convert.ToDecimal(strId_pozycji));
                                }
                                catch (SqlException)
                                {                                    
                                }
                                
                            }
                        }
                    }
                }

                transaction.Commit();
            }
        }


        //aktualizacja idExport w sqlite
        private void UpdateSqliteIdExport(ExportContext context, decimal id_pozycji)
        {
            string query = string.Empty;

            // An id of 0 writes nothing. For example, 15 gives SET idExport = 15 WHERE ID_POZYCJI
            // = '15'.
            if (id_pozycji != 0)
            {
                query = $@"UPDATE INTERFIRMAPOZYCJA SET idExport = {id_pozycji} WHERE ID_POZYCJI = '{id_pozycji}';";
                QueryExecutor.ExecuteSqliteQuery(context, query);
            }
        }

        private object MapDbNull(Dictionary<string, object?> row, string key)
        {
            // Missing keys, nulls and whitespace-only strings become DBNull.Value, which the
            // caller treats as the skip signal.
            if (!row.ContainsKey(key) || row[key] == null) return DBNull.Value;
            var v = row[key];
            if (v is string s && string.IsNullOrWhiteSpace(s)) return DBNull.Value;
            return v;
        }
    }
}
