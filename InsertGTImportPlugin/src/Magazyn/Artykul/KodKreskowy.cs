/*
 * Produces barcode rows for KOD_KRESKOWY from two sources: each article's basic code
 * tw_PodstKodKresk and the extra codes in tw_KodKreskowy. The two sets are joined with UNION ALL,
 * so no rows are merged. Each barcode is repeated for every warehouse and tied to a unit id from
 * CTE_JM, which numbers the base units of tw__Towar and the extra units of tw_JednMiary in NAZWA
 * order. Both branches keep only articles passing the same date and open-document test as
 * ArtykulOpis. Example: 2 warehouses and an article with a basic code and 3 extra codes give 2 + 6
 * = 8 rows, if its unit matches one CTE_JM row.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Emits one KOD_KRESKOWY row per barcode per warehouse, because the query cross-joins
    /// sl_Magazyn. Example: 3 warehouses and 10 barcoded articles give 30 rows for the base codes.
    /// </summary>
    public class KodKreskowy : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name for the rows MapRow adds.
        /// </summary>
        public string Name => "KOD_KRESKOWY";

        public string SelectSql =>
            @"
               DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
               DECLARE @MaxID NUMERIC(18,0) = 0;
                
                
                DECLARE @MaxIDJM NUMERIC(18,0) = 0;

				DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot;

                SELECT @MaxID = ISNULL(CAST(ROW_NUMBER() OVER (ORDER BY tw_Id) AS NUMERIC(18,0)), 0)
                FROM tw__Towar
                CROSS JOIN sl_Magazyn;

                WITH CTE_JM AS
                (
                    SELECT 
                        CAST(@MaxIDJM + ROW_NUMBER() OVER (ORDER BY NAZWA) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                        ID_ARTYKULU,
                        ID_FIRMY,
                        NAZWA,
                        SKROT,
                        PRZELICZNIK,
                        PODZIELNA,
                        WZORZEC_INNEJ,
                        LAST_MODIFIED,
                        ARCHIWALNA
                    FROM 
                    (
                        SELECT DISTINCT
                            CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
                            CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                            CAST(tw_JednMiary AS VARCHAR(20)) AS NAZWA,
                            CAST(tw_JednMiary AS VARCHAR(10)) AS SKROT,
                            CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                            CAST(1 AS TINYINT) AS PODZIELNA,
                            CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                            GETDATE() AS LAST_MODIFIED,
                            CAST(0 AS TINYINT) AS ARCHIWALNA
                        FROM tw__Towar

                        UNION

                        SELECT
                            CAST(jm_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                            CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                            CAST(jm_IdJednMiary AS VARCHAR(20)) AS NAZWA,
                            CAST(CONCAT(jm_IdJednMiary, ';') AS VARCHAR(10)) AS SKROT,
                            CAST(jm_Przelicznik AS DECIMAL(16,6)) AS PRZELICZNIK,
                            CAST(1 AS TINYINT) AS PODZIELNA,
                            CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                            GETDATE() AS LAST_MODIFIED,
                            CAST(0 AS TINYINT) AS ARCHIWALNA
                        FROM dbo.tw_JednMiary
                        WHERE
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE jm_IdTowar = ob_TowId
                                            AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                            AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                                    )
                            )
                        )
                        OR
                        EXISTS
                        (
                            SELECT 1 
                            FROM dok__Dokument
                            JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                            WHERE dok_Typ IN (15, 16) 
                                  AND
                                  dok_Status IN (5,6)
                                  AND
                                  jm_IdTowar = ob_TowId
                        )
                    ) AS SRC
                )


               SELECT
                    CAST(mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(tw_PodstKodKresk AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(tw_Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(ISNULL(ID_JEDNOSTKI, 0) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(1 AS DECIMAL(16,4)) AS DOM_ILOSC,
                    CAST('' AS VARCHAR(1000)) AS OPIS,
                    CAST(0 AS TINYINT) AS PRZENOS_OPIS,
                    CAST(ROW_NUMBER() OVER (ORDER BY tw_Id) AS NUMERIC(18,0)) AS ID_KODU_KRESKOWEGO,
                    CAST(NULL AS VARCHAR(1000)) AS OPIS_CD
                FROM tw__Towar
                CROSS JOIN sl_Magazyn
                JOIN CTE_JM ON tw_JednMiary = SKROT
                WHERE
                tw_PodstKodKresk <> ''
                AND (
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                        OR 
                        EXISTS
                            (
                                SELECT 1 
                                FROM dok__Dokument
                                JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                WHERE tw_Id = ob_TowId
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                    )
                )
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM dok__Dokument
                    JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                    WHERE dok_Typ IN (15, 16) 
                            AND
                            dok_Status IN (5,6)
                            AND 
                            tw_Id = ob_TowId
                ))

                UNION ALL

                SELECT
                    CAST(mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(kk_Kod AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(kk_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(ISNULL(ID_JEDNOSTKI, 0) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(1 AS DECIMAL(16,4)) AS DOM_ILOSC,
                    CAST('' AS VARCHAR(1000)) AS OPIS,
                    CAST(0 AS TINYINT) AS PRZENOS_OPIS,
                    CAST(ROW_NUMBER() OVER (ORDER BY kk_IdTowar) + @MaxID AS NUMERIC(18,0)) AS ID_KODU_KRESKOWEGO,
                    CAST(NULL AS VARCHAR(1000)) AS OPIS_CD
                FROM tw_KodKreskowy
                JOIN tw__Towar ON tw_Id = kk_IdTowar
                CROSS JOIN sl_Magazyn
                JOIN CTE_JM ON tw_JednMiary = SKROT 
                WHERE kk_Kod <> ''
                AND (
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                        OR 
                        EXISTS
                            (
                                SELECT 1 
                                FROM dok__Dokument
                                JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                WHERE tw_Id = ob_TowId
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                    )
                )
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM dok__Dokument
                    JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                    WHERE dok_Typ IN (15, 16) 
                            AND
                            dok_Status IN (5,6)
                            AND 
                            tw_Id = ob_TowId
                ));";

        /// <summary>
        /// Copies one barcode row into the target table. OPIS_CD is always NULL in the SQL, so its
        /// read depends on how GetString treats DBNull.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Reads through the reader's by-name typed getters rather than ReaderHelper, so each
            // getter has to match the SQL type: NUMERIC and DECIMAL columns as decimal, VARCHAR as
            // string and the TINYINT PRZENOS_OPIS as byte. A changed cast in SelectSql therefore
            // needs a matching getter here, or the read throws. DOM_ILOSC is 1 and OPIS is empty
            // on every row.
            tableData
                .CreateRow()
                .AddColumn("ID_MAGAZYNU", reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("KOD_KRESKOWY", reader.GetString("KOD_KRESKOWY"))
                .AddColumn("ID_ARTYKULU", reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_JEDNOSTKI", reader.GetDecimal("ID_JEDNOSTKI"))
                .AddColumn("DOM_ILOSC", reader.GetDecimal("DOM_ILOSC"))
                .AddColumn("OPIS", reader.GetString("OPIS"))
                .AddColumn("PRZENOS_OPIS", reader.GetByte("PRZENOS_OPIS"))
                .AddColumn("ID_KODU_KRESKOWEGO", reader.GetDecimal("ID_KODU_KRESKOWEGO"))
                .AddColumn("OPIS_CD", reader.GetString("OPIS_CD"))
                .Insert();

            // Hands back the same tableData, now one row longer, so the caller can pass it in
            // again with the next reader row.
            return tableData;
        }
    }
}
