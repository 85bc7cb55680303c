/*
 * Turns the barcodes of the CDN article tables into KOD_KRESKOWY rows. SelectSql collects the
 * codes, ties each one to its article's base unit and to every kept warehouse, and numbers the
 * result. MapRow turns the current reader row into one row of the TableData it is given, looking
 * each value up by its alias. The filters come from three text tokens: only the word 'true', in
 * any letter case, switches a skip flag on. A date that does not cast to DATE becomes 1900-01-01,
 * and the year 1900 turns the transaction-date test off.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Emits one KOD_KRESKOWY row per barcode of an article ARTYKUL keeps and per transferred
    /// warehouse, because ARTYKUL holds the article once per warehouse. The barcodes are the card's
    /// Twr_EAN and the further codes of CDN.TwrKody; UNION drops a code given twice for the same
    /// article.
    /// </summary>
    public class KodKreskowy : ISqlTableDefinition
    {
        /// <summary>
        /// In the query below, CTE_JM repeats the base-unit numbering of JEDNOSTKA, whose base
        /// units sort first, by name, with a NULL article. Distinct units 'kg' and 'szt' therefore
        /// get 1 and 2 in both queries, and an article whose Twr_JM finds no SKROT there gets
        /// ID_JEDNOSTKI 0. CTE_KODY skips empty codes. Its UNION keeps a code that is both the
        /// Twr_EAN and a CDN.TwrKody entry of the same article only once, while the same code on
        /// two articles stays twice.
        /// </summary>
        public string Name => "KOD_KRESKOWY";

        /// <summary>
        /// ID_ARTYKULU is Twr_TwrId, the id ARTYKUL carries in POLE10. ID_JEDNOSTKI is the base
        /// unit's id, numbered as in JEDNOSTKA. The articles are picked by the same
        /// $SkipInactiveArticles, $ArticlesTransactionsFromDate and unfulfilled-order test as in
        /// ARTYKUL, the warehouses by the same $SkipInactiveWarehouses test as in MAGAZYN.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                WITH CTE_JM AS
                (
                    SELECT
                        CAST(ROW_NUMBER() OVER (ORDER BY NAZWA) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                        SKROT
                    FROM 
                    (
                        SELECT DISTINCT
                            CAST(Twr_JM AS VARCHAR(20)) AS NAZWA,
                            CAST(Twr_JM AS VARCHAR(10)) AS SKROT
                        FROM CDN.Towary
                    ) AS JM
                ),
                CTE_KODY AS
                (
                    SELECT Twr_TwrId AS ID_TOWARU, Twr_EAN AS KOD
                    FROM CDN.Towary
                    WHERE Twr_EAN <> ''

                    UNION

                    SELECT TwK_TwrID AS ID_TOWARU, TwK_Kod AS KOD
                    FROM CDN.TwrKody
                    WHERE TwK_Kod <> ''
                )

                SELECT
                    CAST(Mag_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(KOD AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(Twr_TwrId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(ISNULL(ID_JEDNOSTKI, 0) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(1 AS DECIMAL(16,4)) AS DOM_ILOSC,
                    CAST('' AS VARCHAR(1000)) AS OPIS,
                    CAST(0 AS TINYINT) AS PRZENOS_OPIS,
                    CAST(ROW_NUMBER() OVER (ORDER BY Mag_MagId, Twr_TwrId, KOD) AS NUMERIC(18,0)) AS ID_KODU_KRESKOWEGO,
                    CAST(NULL AS VARCHAR(1000)) AS OPIS_CD
                FROM CTE_KODY
                JOIN CDN.Towary ON Twr_TwrId = ID_TOWARU
                CROSS JOIN CDN.Magazyny
                LEFT JOIN CTE_JM ON SKROT = Twr_JM
                WHERE
                    (
                        @SkipInactiveWarehouses = 0
                        OR Mag_Nieaktywny = 0
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraNag
                            WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                                  AND TrN_Anulowany = 0
                                  AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                                  AND TrN_MagZrdId = Mag_MagId
                        )
                    )
                    AND
                    (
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
                    )
                ORDER BY Mag_MagId, Twr_TwrId, KOD;";

        /// <summary>
        /// Each code row repeats for every warehouse that passes the filter, so 2 codes of one
        /// article and 3 kept warehouses give 6 rows. With $SkipInactiveWarehouses on, an inactive
        /// warehouse still stays when it is the source warehouse TrN_MagZrdId of an uncancelled 308
        /// or 309 document with TrN_Stan below 2. An article with such an open document stays even
        /// when it is inactive or outside the date range. ID_KODU_KRESKOWEGO is a ROW_NUMBER in the
        /// order of the final ORDER BY, so rows arrive numbered 1, 2, 3, and the numbers move
        /// whenever the kept set changes.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The column names must match the query's aliases, and each getter must fit the type
            // cast there: NUMERIC and DECIMAL use GetDecimal, VARCHAR uses GetString and TINYINT
            // uses GetByte. OPIS_CD is NULL in every row.
            tableData.CreateRow()
                .AddColumn("ID_MAGAZYNU",                reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("KOD_KRESKOWY",               reader.GetString("KOD_KRESKOWY"))
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_JEDNOSTKI",               reader.GetDecimal("ID_JEDNOSTKI"))
                .AddColumn("DOM_ILOSC",                  reader.GetDecimal("DOM_ILOSC"))
                .AddColumn("OPIS",                       reader.GetString("OPIS"))
                .AddColumn("PRZENOS_OPIS",               reader.GetByte("PRZENOS_OPIS"))
                .AddColumn("ID_KODU_KRESKOWEGO",         reader.GetDecimal("ID_KODU_KRESKOWEGO"))
                .AddColumn("OPIS_CD",                    reader.GetString("OPIS_CD"))
                .Insert();

            // Hands back the TableData it was given, now holding this row.
            return tableData;
        }
    }
}
