/*
 * Reads barcodes for the KOD_KRESKOWY import. SelectSql returns a row for each pair of a picked
 * article and a kept warehouse, and MapRow copies the current SqlDataReader row into TableData. An
 * article needs TYP 0 and a KODPASKOWY that is neither NULL nor empty. It must then pass one of
 * three tests: both the active and the date option; a ZP line with quantity left over its
 * OP.ILOSC_ROZL; or an HM.MZ, TR, OP, PW and DW chain with DW.BUFOR not 1, DW.NUMER above 0 and
 * TR.SUBTYP 2. The last two tests ignore both options.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the KOD_KRESKOWY table: the barcode of every article that ARTYKUL
    /// picks and that has one, once for each warehouse, because ARTYKUL has a row per warehouse.
    /// </summary>
    public class KodKreskowy : ISqlTableDefinition
    {
        /// <summary>
        /// Target table of these rows. A flag option is on only when its text, lowercased, equals
        /// 'true', so 'True' counts but 'yes' or an empty text does not. A date text that TRY_CAST
        /// cannot turn into DATE gives NULL, and ISNULL turns that into 1900-01-01. The test then
        /// sees year 1900 and lets every article pass the date part, as a real date in 1900 would.
        /// Otherwise an article passes when a HM.ZP row with SUBTYP 1 or 203, or a HM.MZ row, names
        /// it with a DATA between that date and today.
        /// </summary>
        public string Name => "KOD_KRESKOWY";

        /// <summary>
        /// The articles are picked as in ARTYKUL and JEDNOSTKA and the warehouses as in MAGAZYN.
        /// The barcode belongs to the base unit, the global JEDNOSTKA row whose title is the
        /// article's unit; 0 stands for a unit missing from the dictionary.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                WITH MAGAZYNY AS
                (
                    SELECT EL.ELEMENTID AS ID_MAGAZYNU
                    FROM SSCOMMON.STELEMENTS AS EL
                    JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                    WHERE ELK.NAME = 'MAGAZYNY'
                      AND (
                            @SkipInactiveWarehouses = 0
                            OR EL.ACTIVE = 1
                            OR EXISTS (
                                SELECT 1
                                FROM HM.ZP
                                JOIN HM.ZO ON ZO.ID = ZP.SUPER
                                JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                                WHERE ZO.MAGAZYN = EL.ELEMENTID AND ZP.IDPOZKORYG IS NULL
                                  AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                                  AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                            )
                          )
                ),
                JEDNOSTKI AS
                (
                    SELECT EL.ELEMENTID AS ID_JEDNOSTKI, EL.TITLE
                    FROM SSCOMMON.STELEMENTS AS EL
                    JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                    WHERE ELK.NAME = 'JEDNOSTKI MIARY'
                )

                SELECT
                    CAST(MAG.ID_MAGAZYNU AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(TW.KODPASKOWY AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(TW.ID AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(ISNULL((SELECT TOP 1 ID_JEDNOSTKI FROM JEDNOSTKI WHERE TITLE = TW.JM), 0) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(1 AS DECIMAL(16,4)) AS DOM_ILOSC,
                    CAST('' AS VARCHAR(1000)) AS OPIS,
                    CAST(0 AS TINYINT) AS PRZENOS_OPIS,
                    CAST(ROW_NUMBER() OVER (ORDER BY MAG.ID_MAGAZYNU, TW.ID) AS NUMERIC(18,0)) AS ID_KODU_KRESKOWEGO,
                    CAST(NULL AS VARCHAR(1000)) AS OPIS_CD
                FROM HM.TW AS TW
                CROSS JOIN MAGAZYNY AS MAG
                WHERE ISNULL(TW.KODPASKOWY, '') <> '' AND TW.TYP = 0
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
        /// Copies one barcode row into the target table. OPIS_CD is always NULL in the query and is
        /// read as a null value.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each column is read under the alias SelectSql gives it, with the accessor chosen by
            // the SQL type: NUMERIC and DECIMAL as decimal, TINYINT as byte, VARCHAR as string.
            // ID_KODU_KRESKOWEGO comes from ROW_NUMBER ordered by warehouse id and then article
            // id, so it starts at 1 in every run and depends on which rows were picked. With
            // warehouses 5 and 7 and articles 10 and 12, the pairs (5,10), (5,12), (7,10) and
            // (7,12) get 1, 2, 3 and 4, so one article carries a different id in each warehouse.
            tableData
                .CreateRow()
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("KOD_KRESKOWY", ReaderHelper.GetString(reader, "KOD_KRESKOWY"))
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("ID_JEDNOSTKI", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI"))
                .AddColumn("DOM_ILOSC", ReaderHelper.GetDecimal(reader, "DOM_ILOSC"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("PRZENOS_OPIS", ReaderHelper.GetByte(reader, "PRZENOS_OPIS"))
                .AddColumn("ID_KODU_KRESKOWEGO", ReaderHelper.GetDecimal(reader, "ID_KODU_KRESKOWEGO"))
                .AddColumn("OPIS_CD", ReaderHelper.GetString(reader, "OPIS_CD"))
                .Insert();

            // The TableData received is returned after Insert, so the caller holds the same object
            // it passed in. DOM_ILOSC is always 1, PRZENOS_OPIS always 0 and OPIS an empty string,
            // since the query sets them as constants. ID_JEDNOSTKI is 0 whenever no 'JEDNOSTKI
            // MIARY' element has a TITLE equal to TW.JM.
            return tableData;
        }
    }
}
