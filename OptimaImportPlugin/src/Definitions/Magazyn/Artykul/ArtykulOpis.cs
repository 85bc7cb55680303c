/*
 * Produces one description row per selected article. SelectSql picks the CDN.Towary cards and
 * joins code, name and description into one labelled text, and MapRow copies each result row into
 * TableData. The placeholders are handled as in ARTYKUL_BLOB: text that is not a date yields
 * 1900-01-01 and disables the date window, and only 'true', in any letter case, skips inactive
 * cards. A card kept by the unfulfilled-order test is included even when it is inactive or outside
 * the window.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Builds one ARTYKUL_OPIS row per article that ARTYKUL keeps, with the code, name and
    /// description of the CDN.Towary card. ID_ARTYKULU is Twr_TwrId, the id ARTYKUL carries in
    /// POLE10.
    /// </summary>
    public class ArtykulOpis : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name, reported through ISqlTableDefinition.
        /// </summary>
        public string Name => "ARTYKUL_OPIS";

        /// <summary>
        /// The articles are picked by the same $SkipInactiveArticles, $ArticlesTransactionsFromDate
        /// and unfulfilled-order test as in ARTYKUL. CONCAT turns a NULL part into an empty one.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(Twr_TwrId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(CONCAT('Kod towaru: ', Twr_Kod, ' | Nazwa towaru: ', Twr_Nazwa, ' | Opis: ', Twr_Opis) AS NVARCHAR(MAX)) AS OPIS
                FROM 
                    CDN.Towary
                WHERE
                    (
                        (@SkipInactiveArticles = 0 OR Twr_NieAktywny = 0)
                        AND
                        (
                            YEAR(@ArticlesTransactionsFromDate) = 1900
                            OR
                            EXISTS
                            (
                                SELECT 1
                                FROM CDN.TraElem
                                JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                                WHERE TrE_TwrId = Twr_TwrId
                                      AND TrN_DataDok >= @ArticlesTransactionsFromDate
                                      AND TrN_DataDok <= CAST(GETDATE() AS DATE)
                            )
                        )
                    )
                    OR
                    EXISTS
                    (
                        SELECT 1
                        FROM CDN.TraElem
                        JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                        WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                              AND TrN_Anulowany = 0
                              AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                              AND TrE_TwrId = Twr_TwrId
                    )
                ORDER BY Twr_TwrId;";

        /// <summary>
        /// ID_ARTYKULU is read as decimal because the SQL casts it to NUMERIC(18,0). OPIS is never
        /// NULL, since the labels are literals that CONCAT always keeps. With NULL name and
        /// description, code X gives 'Kod towaru: X | Nazwa towaru:  | Opis: '.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Column names here must match the aliases in SelectSql.
            tableData.CreateRow()
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("OPIS",                       reader.GetString("OPIS"))
                .Insert();

            // Returns the same TableData it was given, with the row added.
            return tableData;
        }
    }
}
