/*
 * Builds stock-taking documents in SQL Server from the REM_ARTYKUL rows held in SQLite, handling
 * one warehouse at a time. For each warehouse id, Execute looks up the firm, creates a document
 * through AP_WprowadzArtykulyDoRemanentu, and inserts the SQLite rows under that document. It then
 * aligns their indexes and category with ARTYKUL and approves the document. If the SQLite setting
 * ParamDef.$ApproveInventory.Value reads true, it also runs the consolidation batch. Every step
 * uses the one open SqlConnection, and the document id returned by the creation step is passed to
 * each later step.
 */
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions
{
    public class RemArtykulDataGenerator : IDataGenerator
    {
        public void Execute(ExportContext context)
        {
            using (SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig))
            {
                // These ids are the SQL Server warehouse ids stored in SQLite MAGAZYN.idExport,
                // not SQLite ids.
                List<int> magIds = GetMagIds(context);

                foreach (int magId in magIds)
                {
                    // This returns 0 when the warehouse is not found on the server, and that 0 is
                    // still passed to the procedure.
                    int firmID = GetFirmID(msSqlConnection, magId);
                    int idDocMag = InsertArticlesToInventory(msSqlConnection, magId, firmID);

                    // The setting is reread for every warehouse, even though its value does not
                    // change within the loop.
                    bool approveInventory = GetValueBoolParamFromSQLite(context, "ParamDef.$ApproveInventory.Value");

                    // A document id of 0 means the procedure returned no document, so nothing is
                    // inserted or approved for this warehouse.
                    if (idDocMag > 0)
                    {
                        InsertRemArtykul(context, msSqlConnection, idDocMag, magId);
                        UpdateCatalogNumber(msSqlConnection, idDocMag);
                        UpdateIdCategory(msSqlConnection, idDocMag);

                        // Approval always runs, and the order matters. Rows are inserted and
                        // corrected first, because approval sees the document as it stands at that
                        // point.
                        ApproveInventory(msSqlConnection, idDocMag, firmID, magId);

                        if (approveInventory)
                        {
                            MergeAndFinalizeInventory(msSqlConnection, Convert.ToInt32(idDocMag), firmID, magId);
                        }
                    }
                }
            }

        }

        private List<int> GetMagIds(ExportContext context)
        {
            // GROUP BY yields one row per server warehouse id, even when a warehouse has many
            // REM_ARTYKUL rows.
            string query = @"SELECT MAG.idExport AS ID_MAGAZYNU FROM REM_ARTYKUL AS REM JOIN MAGAZYN AS MAG ON MAG.ID_MAGAZYNU = REM.ID_MAGAZYNU GROUP BY MAG.idExport;";

            var result = QueryExecutor.ExecuteSqliteQuery(context, query);

            var dt = result.Value;

            List<int> magIds = new List<int>();
            foreach (var row in dt)
            {
                if (row.ContainsKey("ID_MAGAZYNU"))
                {
                    magIds.Add(Convert.ToInt32(row["ID_MAGAZYNU"]));
                }
            }
            return magIds;
        }

        private int GetFirmID(SqlConnection msSqlConnection, int magID)
        {
            string query = $"SELECT ID_FIRMY FROM MAGAZYN WHERE ID_MAGAZYNU = {magID};";
            var result = QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
            var dt = result.Value;

            int firmID = 0;

            // If several rows came back, the last one wins. With none, the result stays 0.
            foreach (var row in dt)
            {
                if (row.ContainsKey("ID_FIRMY"))
                {
                    firmID = Convert.ToInt32(row["ID_FIRMY"]);
                }
            }

            return firmID;
        }

        private int InsertArticlesToInventory(SqlConnection msSqlConnection, int magId, int firmID)
        {
            // The output variable starts at 0, and the trailing SELECT returns it as a one-row
            // result. The fifth argument is the Clarion day number of today.
            string query = $@"DECLARE @IdDokMagazynowego NUMERIC(18,0) = 0; " +
                           $"EXEC AP_WprowadzArtykulyDoRemanentu @IdDokMagazynowego OUTPUT, 'RT', {firmID}, {magId}, {DateTimeNowToClarionDate()}, 3000001, 0, 102, 1; " +
                           $"SELECT @IdDokMagazynowego AS IdDokMagazynowego;";

            var result = QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
            var dt = result.Value;

            if (dt.Count > 0)
            {
                // This reads the first column of the first row, which is the only column the
                // SELECT produces.
                return Convert.ToInt32(dt[0].Values.First());
            }

            return 0;
        }

        private void InsertRemArtykul(ExportContext context, SqlConnection msSqlConnection, int idDocMag, int magId)
        {
            // Articles are matched by ART.POLE10 holding the REM_ARTYKUL article id within the
            // same warehouse, and both ids sent are the server ids from idExport. REM rows without
            // a matching article are not sent.
            string query = $@"
            SELECT
                ART.idExport AS ID_ARTYKULU,
                MAG.idExport as ID_MAGAZYNU,
                IFNULL(ART.ID_KATEGORII, 0) AS ID_KATEGORII,
                REM.VAT_ZAKUPU,
                REM.NAZWA,
                REM.NAZWA2,
                ART.INDEKS_KATALOGOWY,
                ART.INDEKS_HANDLOWY,
                REM.RODZAJ,
                REM.CENA_ZAKUPU_NETTO,
                REM.CENA_ZAKUPU_BRUTTO,
                REM.STAN,
                REM.STAN_PO,
                REM.JEDNOSTKA,
                REM.PRZELICZNIK,
                REM.NR_SERII,
                REM.DATA_WAZNOSCI,
                REM.ID_POZ_DOK_MAG,
                REM.DATA,
                REM.NR_DOSTAWY,
                REM.WYKONANY
            FROM REM_ARTYKUL AS REM
            JOIN MAGAZYN AS MAG ON MAG.ID_MAGAZYNU = REM.ID_MAGAZYNU 
            JOIN ARTYKUL AS ART ON ART.POLE10 = REM.ID_ARTYKULU AND ART.ID_MAGAZYNU = MAG.ID_MAGAZYNU
            WHERE MAG.idExport = {magId};
            ";

            var result = QueryExecutor.ExecuteSqliteQuery(context, query);
            var rows = result.Value;

            // The early return comes before a transaction is begun, so an empty warehouse leaves
            // nothing open.
            if (rows.Count == 0)
                return;

            // If any insert throws, Commit is never reached, and disposing the transaction rolls
            // back every row for this document.
            using var transaction = msSqlConnection.BeginTransaction();

            string insertQuery = @"
                INSERT INTO REM_ARTYKUL
                (
                    ID_DOK_MAGAZYNOWEGO,
                    ID_ARTYKULU,
                    ID_MAGAZYNU,
                    ID_KATEGORII,
                    VAT_ZAKUPU,
                    NAZWA,
                    NAZWA2,
                    INDEKS_KATALOGOWY,
                    INDEKS_HANDLOWY,
                    RODZAJ,
                    CENA_ZAKUPU_NETTO,
                    CENA_ZAKUPU_BRUTTO,
                    STAN,
                    STAN_PO,
                    JEDNOSTKA,
                    PRZELICZNIK,
                    ID_DOK_MAG_OLD,
                    NR_SERII,
                    DATA_WAZNOSCI,
                    ID_POZ_DOK_MAG,
                    DATA,
                    NR_DOSTAWY,
                    WYKONANY
                )
                VALUES
                (
                    @ID_DOK_MAGAZYNOWEGO,
                    @ID_ARTYKULU,
                    @ID_MAGAZYNU,
                    @ID_KATEGORII,
                    @VAT_ZAKUPU,
                    @NAZWA,
                    @NAZWA2,
                    @INDEKS_KATALOGOWY,
                    @INDEKS_HANDLOWY,
                    @RODZAJ,
                    @CENA_ZAKUPU_NETTO,
                    @CENA_ZAKUPU_BRUTTO,
                    @STAN,
                    @STAN_PO,
                    @JEDNOSTKA,
                    @PRZELICZNIK,
                    @ID_DOK_MAG_OLD,
                    @NR_SERII,
                    @DATA_WAZNOSCI,
                    @ID_POZ_DOK_MAG,
                    @DATA,
                    @NR_DOSTAWY,
                    @WYKONANY
                );
                ";

            using var cmd = msSqlConnection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = insertQuery;

            foreach (var row in rows)
            {
                cmd.Parameters.Clear();

                // The new document id fills both ID_DOK_MAGAZYNOWEGO and ID_DOK_MAG_OLD.
                cmd.Parameters.AddWithValue("@ID_DOK_MAGAZYNOWEGO", idDocMag);
                cmd.Parameters.AddWithValue("@ID_ARTYKULU", MapDbNull(row, "ID_ARTYKULU"));
                cmd.Parameters.AddWithValue("@ID_MAGAZYNU", MapDbNull(row, "ID_MAGAZYNU"));
                cmd.Parameters.AddWithValue("@ID_KATEGORII", MapDbNull(row, "ID_KATEGORII"));
                // MapDbNull returns null for absent or blank values, and ?? picks the default.
                // Text and date columns get DBNull, while numeric columns get 0. For example, a
                // blank STAN becomes 0.
                cmd.Parameters.AddWithValue("@VAT_ZAKUPU", MapDbNull(row, "VAT_ZAKUPU") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@NAZWA", MapDbNull(row, "NAZWA") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@NAZWA2", MapDbNull(row, "NAZWA2") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@INDEKS_KATALOGOWY", MapDbNull(row, "INDEKS_KATALOGOWY") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@INDEKS_HANDLOWY", MapDbNull(row, "INDEKS_HANDLOWY") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@RODZAJ", MapDbNull(row, "RODZAJ") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CENA_ZAKUPU_NETTO", MapDbNull(row, "CENA_ZAKUPU_NETTO") ?? 0);
                cmd.Parameters.AddWithValue("@CENA_ZAKUPU_BRUTTO", MapDbNull(row, "CENA_ZAKUPU_BRUTTO") ?? 0);
                cmd.Parameters.AddWithValue("@STAN", MapDbNull(row, "STAN") ?? 0);
                cmd.Parameters.AddWithValue("@STAN_PO", MapDbNull(row, "STAN_PO") ?? 0);
                cmd.Parameters.AddWithValue("@JEDNOSTKA", MapDbNull(row, "JEDNOSTKA") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PRZELICZNIK", MapDbNull(row, "PRZELICZNIK") ?? 0);
                cmd.Parameters.AddWithValue("@ID_DOK_MAG_OLD", idDocMag);
                cmd.Parameters.AddWithValue("@NR_SERII", MapDbNull(row, "NR_SERII") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@DATA_WAZNOSCI", MapDbNull(row, "DATA_WAZNOSCI") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ID_POZ_DOK_MAG", MapDbNull(row, "ID_POZ_DOK_MAG") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@DATA", MapDbNull(row, "DATA") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@NR_DOSTAWY", MapDbNull(row, "NR_DOSTAWY") ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@WYKONANY", MapDbNull(row, "WYKONANY") ?? 0);

                // Rows are inserted one at a time, all within the same transaction.
                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }


        private object MapDbNull(Dictionary<string, object> row, string key)
        {
            // This returns null rather than DBNull, so each caller chooses its own default with
            // ??.
            if (!row.ContainsKey(key) || row[key] == null) return null;
            var v = row[key];
            if (v is string s && string.IsNullOrWhiteSpace(s)) return null;
            return v;
        }

        /// <summary>
        /// Zwraca liczbę dni w okresie od Daty Clarion, czyli 28.12.1800 r.
        /// </summary>
        private static int DateTimeNowToClarionDate()
        {
            // Subtracting the base date gives a TimeSpan, and Days keeps only whole days. For
            // example, 10 days and 23 hours yields 10.
            DateTime date2 = new DateTime(1800, 12, 28);
            TimeSpan ts = DateTime.Now - date2;
            return ts.Days;
        }

        private static string NumberDoc(int idDocMag)
        {
            // "D3" pads to at least three digits. For example, 7 gives "007", while 1234 stays
            // "1234".
            return idDocMag.ToString("D3");
        }

        private bool GetValueBoolParamFromSQLite(ExportContext context, string param)
        {
            // The key is inserted into the SQL text as written.
            string query =
            @"
                SELECT Value
                FROM Settings where key = '" + param + @"';
            ";

            var result = QueryExecutor.ExecuteSqliteQuery(context, query);
            var dt = result.Value;

            if (dt.Count > 0)
            {
                // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
                // spaces. For example, "1" or "yes" fails and ends as false.
                if(dt[0].TryGetValue("Value", out var value) && bool.TryParse(value.ToString(), out bool boolValue))
                {
                    return boolValue;
                }
            }
            
            // A missing key or an unparsable value both count as false.
            return false;
        }

        private void ApproveInventory(SqlConnection msSqlConnection, int idDocMag, int firmID, int magId)
        {
            string year = DateTime.Now.ToString("yy");

            // The number passed is built from the padded document id and a two-digit year. For
            // example, document 7 gives 'REM 007/' followed by the year's last two digits.
            string query = $"EXEC AP_ZatwierdzRemanent 1, 1, 'REM ###/$$', 1, {firmID}, {idDocMag}, {DateTimeNowToClarionDate()}, 3000001, 'REM {NumberDoc(idDocMag)}/{year}', 'Zatwierdź';";

            var result = QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
        }

        private void ClearArticleField(SqlConnection msSqlConnection, int magId, int fieldNumber)
        {
            // For example, fieldNumber 10 blanks POLE10 for every article in the warehouse.
            string query = $"UPDATE ARTYKUL SET POLE{fieldNumber} = '' WHERE ID_MAGAZYNU = {magId}";
        
            QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
        }

        private void UpdateCatalogNumber(SqlConnection msSqlConnection, int idDocMag)
        {
            // Rows are matched only when INDEKS_KATALOGOWY differs, and then both indexes are
            // copied. A row that differs only in INDEKS_HANDLOWY is not touched. Under ANSI_NULLS,
            // a NULL on either side also fails <>.
            string query =
                $@"UPDATE REM_ARTYKUL
                                SET REM_ARTYKUL.INDEKS_KATALOGOWY = ARTYKUL.INDEKS_KATALOGOWY,
                                    REM_ARTYKUL.INDEKS_HANDLOWY = ARTYKUL.INDEKS_HANDLOWY
                                FROM REM_ARTYKUL
                                JOIN ARTYKUL ON ARTYKUL.ID_ARTYKULU = REM_ARTYKUL.ID_ARTYKULU 
                                            AND ARTYKUL.ID_MAGAZYNU = REM_ARTYKUL.ID_MAGAZYNU 
                                            AND ARTYKUL.INDEKS_KATALOGOWY <> REM_ARTYKUL.INDEKS_KATALOGOWY
                                WHERE REM_ARTYKUL.ID_DOK_MAGAZYNOWEGO = {idDocMag}";

            QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
        }

        private void UpdateIdCategory(SqlConnection msSqlConnection, int idDocMag)
        {
            // Same pattern for ID_KATEGORII: only rows whose category differs from the article's
            // are rewritten, and a NULL on either side is not matched.
            string query =
                $@"UPDATE REM_ARTYKUL
                                SET REM_ARTYKUL.ID_KATEGORII = ARTYKUL.ID_KATEGORII
                                FROM REM_ARTYKUL
                                JOIN ARTYKUL ON ARTYKUL.ID_ARTYKULU = REM_ARTYKUL.ID_ARTYKULU 
                                            AND ARTYKUL.ID_MAGAZYNU = REM_ARTYKUL.ID_MAGAZYNU 
                                            AND ARTYKUL.ID_KATEGORII <> REM_ARTYKUL.ID_KATEGORII
                                WHERE REM_ARTYKUL.ID_DOK_MAGAZYNOWEGO = {idDocMag}";

            QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
        }

        private void MergeAndFinalizeInventory(SqlConnection msSqlConnection, int idDocMag, int firmID, int magId)
        {
            // The statements run in one batch in the order written. First the document gets
            // SEMAFOR and a fresh marking under 101. Then the consolidation procedures run, the
            // SEMAFOR of marked documents is cleared, the marking is cleared, and finally the
            // logout and the CZY_PRACA update run. @ID takes the pre-consolidation procedure's
            // return value, and SELECT overwrites it with the ID from @T. If @T is empty, the
            // return value stays.
            string query =
            $@"
            DECLARE @ID NUMERIC(18,0);
            DECLARE @T TABLE (ID NUMERIC(18,0));
            UPDATE DOKUMENT_MAGAZYNOWY SET SEMAFOR=3000001 WHERE ID_DOK_MAGAZYNOWEGO={idDocMag}
            EXEC JL_ODZNACZALL 3000001,101
            EXEC JL_ZAZNACZ 3000001,101,{idDocMag}
            EXEC AP_CZYWSZYSTKIEARTYKULYSAWBILANSIE {magId}
            INSERT INTO @T
            EXEC @ID =  AP_KONSOLIDUJPRETYMCZASOWEREMANENTY {firmID},{magId},{DateTimeNowToClarionDate()},3000001,'REM'
            SELECT @ID = ID FROM @T;
            EXEC AP_KONSOLIDUJTYMCZASOWEREMANENTY {firmID},{magId},3000001,'REM',@ID,0,0,0
            UPDATE DOKUMENT_MAGAZYNOWY SET SEMAFOR=NULL WHERE ID_DOK_MAGAZYNOWEGO IN (SELECT ID FROM ZAZNACZONE WHERE UZYCIE=101 AND ID_SESJI=3000001)
            EXEC JL_ODZNACZALL 3000001,101
            EXEC AP_WYLOGUJZREMANENTU {magId},'RT',3000001
            UPDATE STAN_UZYTKOWNIKA_W_MAG SET CZY_PRACA=1 WHERE ID_MAGAZYNU={magId} AND ID_UZYTKOWNIKA=3000001";

            // The whole batch is sent as one call, and nothing from its result is used.
            QueryExecutor.ExecuteMsSqlQuery(msSqlConnection, query);
        }
    }
}
