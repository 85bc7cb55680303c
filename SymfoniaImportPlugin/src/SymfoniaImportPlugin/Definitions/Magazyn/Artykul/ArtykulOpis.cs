/*
 * Builds the SQL and the row mapping that turn each qualifying HM.TW article of TYP 0 into one
 * ARTYKUL_OPIS row, holding the article id and a labelled description text. The SQL text carries
 * $SkipInactiveArticles and $ArticlesTransactionsFromDate inside quoted literals. If they are left
 * unreplaced, the first compares unequal to 'true' and gives 0. The second fails TRY_CAST, so
 * ISNULL falls back to 1900-01-01 and the date filter is off. MapRow reads the current row of a
 * reader over SelectSql's result and appends it to the TableData it is given.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the ARTYKUL_OPIS table: one description row for every article that
    /// ARTYKUL picks, keyed by the source article id that ARTYKUL keeps in POLE10.
    /// </summary>
    public class ArtykulOpis : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name. The column names MapRow adds, ID_ARTYKULU and OPIS, are the aliases
        /// SelectSql produces, so the query and the mapping have to change together.
        /// </summary>
        public string Name => "ARTYKUL_OPIS";

        /// <summary>
        /// The articles are picked as in ARTYKUL and JEDNOSTKA. CONCAT turns a NULL code, name or
        /// description into empty text, so OPIS is never NULL.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT
                    CAST(TW.ID AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(CONCAT('Kod towaru: ', TW.KOD, ' | Nazwa towaru: ', TW.NAZWA, ' | Opis: ', TW.OPIS) AS NVARCHAR(MAX)) AS OPIS
                FROM HM.TW AS TW
                WHERE TW.TYP = 0
                  AND (
                        (
                            (@SkipInactiveArticles = 0 OR TW.AKTYWNY = 1)
                            AND
                            (
                                YEAR(@ArticlesTransactionsFromDate) = 1900
                                OR EXISTS (
                                    SELECT 1
                                    FROM HM.ZP AS D
                                    WHERE D.SUBTYP IN (1, 203) AND D.IDTW = TW.ID
                                      AND TRY_CONVERT(DATE, D.DATA, 104) BETWEEN @ArticlesTransactionsFromDate AND CAST(GETDATE() AS DATE)
                                )
                                OR EXISTS (
                                    SELECT 1
                                    FROM HM.MZ
                                    WHERE MZ.IDTW = TW.ID
                                      AND TRY_CONVERT(DATE, MZ.DATA, 104) BETWEEN @ArticlesTransactionsFromDate AND CAST(GETDATE() AS DATE)
                                )
                            )
                        )
                        OR EXISTS (
                            SELECT 1
                            FROM HM.ZP
                            JOIN HM.ZO ON ZO.ID = ZP.SUPER
                            JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                            JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                            WHERE ZP.IDTW = TW.ID AND ZP.IDPOZKORYG IS NULL
                              AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                              AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                        )
                        OR EXISTS (
                            SELECT 1
                            FROM HM.MZ
                            JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                            JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND MZ.IDTW = OP.ID_CO AND MZ.ID = OP.OWNER_ID
                            JOIN HM.PW ON PW.IDMG = MZ.ID
                            JOIN HM.DW ON PW.IDDW = DW.ID
                            WHERE DW.IDTW = TW.ID AND DW.BUFOR <> 1 AND DW.NUMER > 0 AND TR.SUBTYP = 2
                        )
                      );";

        /// <summary>
        /// ID_ARTYKULU is NUMERIC(18,0), so it is read as a decimal; OPIS is read as a string.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_ARTYKULU is TW.ID unchanged. OPIS is built entirely in SQL: for KOD 'A1', NAZWA
            // 'Bolt' and a NULL OPIS the value is 'Kod towaru: A1 | Nazwa towaru: Bolt | Opis: ',
            // and the labels stay even when their part is empty. CreateRow starts a row, each
            // AddColumn fills one column and Insert adds the row to tableData.
            tableData
                .CreateRow()
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .Insert();

            // The same tableData instance comes back holding one more row, so calls over
            // successive reader rows add up to one table.
            return tableData;
        }
    }
}
