using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the ARTYKUL_BLOB table: the picture of every article that ARTYKUL
    /// picks and that has one. INDEKS_KATALOGOWY carries the source article id until the export
    /// swaps it for the catalogue index of the article whose POLE10 holds that id.
    /// </summary>
    public class ArtykulBlob : ISqlTableDefinition
    {
        public string Name => "ARTYKUL_BLOB";

        /// <summary>
        /// The articles are picked as in ARTYKUL and JEDNOSTKA. An article keeps one picture, so
        /// that picture is its default one; the name is the row number and the article code.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY TW.ID) AS NUMERIC(18,0)) AS ID_BLOBA,
                    CAST(TW.ID AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST(TW.ZDJECIE AS VARBINARY(MAX)) AS ZDJECIE,
                    CAST(CONCAT(ROW_NUMBER() OVER (ORDER BY TW.ID), '_', TW.KOD) AS VARCHAR(100)) AS NAZWA,
                    CAST(1 AS TINYINT) AS DOMYSLNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL_BLOB,
                    CAST(NULL AS IMAGE) AS ZDJECIE_TMP,
                    CAST(0 AS TINYINT) AS DOMYSLNE_AUKCJE,
                    CAST(0 AS TINYINT) AS DOMYSLNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_AUKCJE
                FROM HM.TW AS TW
                WHERE TW.TYP = 0 AND TW.ZDJECIE IS NOT NULL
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
        /// Column names passed to the reader must match the aliases in SelectSql. ZDJECIE_TMP is
        /// always NULL in the query, so it is read as a null value on every row.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_BLOBA", ReaderHelper.GetDecimal(reader, "ID_BLOBA"))
                .AddColumn("INDEKS_KATALOGOWY", ReaderHelper.GetString(reader, "INDEKS_KATALOGOWY"))
                .AddColumn("ZDJECIE", ReaderHelper.GetBinary(reader, "ZDJECIE"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("DOMYSLNE", ReaderHelper.GetByte(reader, "DOMYSLNE"))
                .AddColumn("GUID_ARTYKUL_BLOB", ReaderHelper.GetGuid(reader, "GUID_ARTYKUL_BLOB"))
                .AddColumn("ZDJECIE_TMP", ReaderHelper.GetBinary(reader, "ZDJECIE_TMP"))
                .AddColumn("DOMYSLNE_AUKCJE", ReaderHelper.GetByte(reader, "DOMYSLNE_AUKCJE"))
                .AddColumn("DOMYSLNE_ABSTORE", ReaderHelper.GetByte(reader, "DOMYSLNE_ABSTORE"))
                .AddColumn("DOSTEPNE_ABSTORE", ReaderHelper.GetByte(reader, "DOSTEPNE_ABSTORE"))
                .AddColumn("DOSTEPNE_AUKCJE", ReaderHelper.GetByte(reader, "DOSTEPNE_AUKCJE"))
                .Insert();

            return tableData;
        }
    }
}
