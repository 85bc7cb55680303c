using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions
{
    /// <summary>
    /// Creates each staging measurement unit in the ERP, records the new ERP id back in staging,
    /// and repoints matching ERP articles to it, all in one ERP transaction.
    /// </summary>
    public class JednostkaDataGenerator : IDataGenerator
    {
        public void Execute(ExportContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            using (var msSqlConnection = Shared.Connections.MsSql.MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig))
            {
                using (var msTransaction = msSqlConnection.BeginTransaction())
                {
                    try
                    {
                        var unitRows = GetUnitRows(context);

                        // An empty staging set still commits, leaving the transaction closed
                        // cleanly.
                        if (unitRows.Count == 0)
                        {
                            msTransaction.Commit();
                            return;
                        }

                        using (var insertCmd = InsertCommand(msSqlConnection, msTransaction))
                        using (var updateArtCmd = UpdateArtykulCommand(msSqlConnection, msTransaction))
                        {
                            foreach (var row in unitRows)
                            {
                                SetInsertParameters(insertCmd, row);
                                // The new id comes from the highest ID_JEDNOSTKI in the table, not
                                // from the inserted row itself, so it is only correct while no
                                // other session inserts units at the same time.
                                int insertedIdJednostki = Convert.ToInt32(insertCmd.ExecuteScalar());

                                // The staging write happens before the ERP commit and is not
                                // undone by the rollback below, so a later failure leaves staging
                                // ids pointing at rolled-back ERP units.
                                UpdateUnitIdExport(context, insertedIdJednostki, Convert.ToInt32(row["ID_JEDNOSTKI"]));

                                // The article update must follow the insert because it needs the
                                // new ERP unit id.
                                SetUpdateArtykulParameters(updateArtCmd, row, insertedIdJednostki);
                                updateArtCmd.ExecuteNonQuery();
                            }

                            msTransaction.Commit();
                        }
                    }
                    catch
                    {
                        // Any failure rolls back every unit and article change of this run and
                        // rethrows.
                        msTransaction.Rollback();
                        throw;
                    }
                }
            }
        }

        private static List<Dictionary<string, object?>> GetUnitRows(ExportContext context)
        {
            string query = @"
            SELECT
                JEDNOSTKA.ID_JEDNOSTKI AS ID_JEDNOSTKI,
                ARTYKUL.idExport AS ID_ARTYKULU,
                FIRMA.idExport AS ID_FIRMY,
                JEDNOSTKA.NAZWA,
                JEDNOSTKA.SKROT,
                JEDNOSTKA.PRZELICZNIK,
                JEDNOSTKA.PODZIELNA,
                JEDNOSTKA.WZORZEC_INNEJ,
                JEDNOSTKA.ARCHIWALNA
            FROM JEDNOSTKA
            JOIN FIRMA ON JEDNOSTKA.ID_FIRMY = FIRMA.ID_FIRMY
            LEFT JOIN ARTYKUL ON JEDNOSTKA.ID_ARTYKULU = ARTYKUL.POLE10
            ORDER BY JEDNOSTKA.ID_JEDNOSTKI;";
            var result = QueryExecutor.ExecuteSqliteQuery(context, query);
            return result.Value;
        }

        private static void UpdateUnitIdExport(ExportContext context, int idExport, int key)
        {
            var query = $@"
        UPDATE JEDNOSTKA
        SET idExport = {idExport}
        WHERE ID_JEDNOSTKI = {key};";
            QueryExecutor.ExecuteSqliteQuery(context, query);
        }

        private static SqlCommand InsertCommand(SqlConnection connection, SqlTransaction transaction)
        {
            var insertCommand = new SqlCommand(@"
            INSERT INTO JEDNOSTKA (ID_ARTYKULU, ID_FIRMY, NAZWA, SKROT, PRZELICZNIK, PODZIELNA, WZORZEC_INNEJ, ARCHIWALNA)
            VALUES (@ID_ARTYKULU, @ID_FIRMY, @NAZWA, @SKROT, @PRZELICZNIK, @PODZIELNA, @WZORZEC_INNEJ, @ARCHIWALNA);
            SELECT TOP 1 ID_JEDNOSTKI FROM JEDNOSTKA ORDER BY ID_JEDNOSTKI DESC;", connection, transaction);
            // Parameters are created once with fixed types and sizes and only their values change
            // per row; NAZWA is cut to 20 and SKROT to 10 characters by the declared sizes.
            insertCommand.Parameters.Add("@ID_ARTYKULU", SqlDbType.Decimal);
            insertCommand.Parameters.Add("@ID_FIRMY", SqlDbType.Decimal);
            insertCommand.Parameters.Add("@NAZWA", SqlDbType.VarChar, 20);
            insertCommand.Parameters.Add("@SKROT", SqlDbType.VarChar, 10);

            var przelicznik = insertCommand.Parameters.Add("@PRZELICZNIK", SqlDbType.Decimal);
            przelicznik.Precision = 18;
            przelicznik.Scale = 6;

            insertCommand.Parameters.Add("@PODZIELNA", SqlDbType.Bit);
            insertCommand.Parameters.Add("@WZORZEC_INNEJ", SqlDbType.Bit);
            insertCommand.Parameters.Add("@ARCHIWALNA", SqlDbType.Bit);
            return insertCommand;
        }

        private static void SetInsertParameters(SqlCommand cmd, Dictionary<string, object?> row)
        {
            cmd.Parameters["@ID_ARTYKULU"].Value = row["ID_ARTYKULU"] == null ? DBNull.Value : Convert.ToDecimal(row["ID_ARTYKULU"]);
            cmd.Parameters["@ID_FIRMY"].Value = Convert.ToDecimal(row["ID_FIRMY"]);
            cmd.Parameters["@NAZWA"].Value = Convert.ToString(row["NAZWA"]) ?? string.Empty;
            // SKROT has no fallback: a null value becomes null rather than an empty string.
            cmd.Parameters["@SKROT"].Value = Convert.ToString(row["SKROT"])!;
            cmd.Parameters["@PRZELICZNIK"].Value = Convert.ToDecimal(row["PRZELICZNIK"]);
            cmd.Parameters["@PODZIELNA"].Value = ParseBool(row["PODZIELNA"]);
            cmd.Parameters["@WZORZEC_INNEJ"].Value = ParseBool(row["WZORZEC_INNEJ"]);
            cmd.Parameters["@ARCHIWALNA"].Value = ParseBool(row["ARCHIWALNA"]);
        }

        private static bool ParseBool(object? value)
        {
            // Null and DBNull read as false; any other value goes through Convert.ToBoolean and
            // throws if it cannot be converted.
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }

        private static SqlCommand UpdateArtykulCommand(SqlConnection connection, SqlTransaction transaction)
        {
            // Only articles whose POLE9 is still empty are touched, and POLE9 then stores the old
            // unit id, so a rerun does not repoint the same article twice.
            var cmd = new SqlCommand(@"
            UPDATE ARTYKUL
            SET ARTYKUL.ID_JEDNOSTKI = @NEW_ID_JEDNOSTKI,
                ARTYKUL.ID_JEDNOSTKI_ZAK = @NEW_ID_JEDNOSTKI,
                ARTYKUL.ID_JEDNOSTKI_SPRZ = @NEW_ID_JEDNOSTKI,
                ARTYKUL.POLE9 = @ID_JEDNOSTKI
            FROM ARTYKUL 
            JOIN MAGAZYN ON ARTYKUL.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU
            WHERE ARTYKUL.ID_JEDNOSTKI = @ID_JEDNOSTKI AND MAGAZYN.ID_FIRMY = @ID_FIRMY AND ARTYKUL.POLE9 = '';", connection, transaction);

            cmd.Parameters.Add("@NEW_ID_JEDNOSTKI", SqlDbType.Decimal);
            cmd.Parameters.Add("@ID_JEDNOSTKI", SqlDbType.Decimal);
            cmd.Parameters.Add("@ID_FIRMY", SqlDbType.Decimal);
            return cmd;
        }

        private static void SetUpdateArtykulParameters(SqlCommand cmd, Dictionary<string, object?> row, decimal newJednostkaId)
        {
            cmd.Parameters["@NEW_ID_JEDNOSTKI"].Value = newJednostkaId;
            cmd.Parameters["@ID_JEDNOSTKI"].Value = Convert.ToInt32(row["ID_JEDNOSTKI"]);
            cmd.Parameters["@ID_FIRMY"].Value = Convert.ToInt32(row["ID_FIRMY"]);
        }
    }
}
