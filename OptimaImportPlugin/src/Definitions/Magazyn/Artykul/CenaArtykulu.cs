using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Maps the article prices of CDN.TwrCeny into CENA_ARTYKULU, one row per article and price
    /// kind with a non-zero price. ID_ARTYKULU is Twr_TwrId, the id ARTYKUL carries in POLE10, and
    /// ID_CENY the price number TwC_TwCNumer, the id of the price kind in CENA.
    /// </summary>
    public class CenaArtykulu : ISqlTableDefinition
    {
        public string Name => "CENA_ARTYKULU";

        /// <summary>
        /// TwC_Wartosc is a net price when TwC_Typ is 1 and a gross one when it is 2; the other
        /// price is worked out with the article's sales VAT rate, e.g. 100.00 net at 23 gives
        /// 123.00 gross. An empty currency is 'PLN'. The articles are picked by the same
        /// $SkipInactiveArticles, $ArticlesTransactionsFromDate and unfulfilled-order test as in
        /// ARTYKUL.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(TwC_TwrID AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(TwC_TwCNumer AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(IIF(TwC_Waluta = '', 'PLN', TwC_Waluta) AS VARCHAR(3)) AS SYM_WAL,
                    CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                    CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                    CAST(IIF(TwC_Typ = 2, TwC_Wartosc / (1 + Twr_Stawka / 100.0), TwC_Wartosc) AS DECIMAL(14,4)) AS CENA_NETTO,
                    CAST(IIF(TwC_Typ = 2, TwC_Wartosc, TwC_Wartosc * (1 + Twr_Stawka / 100.0)) AS DECIMAL(14,4)) AS CENA_BRUTTO,
                    CAST('' AS VARCHAR(50)) AS UWAGI,
                    CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST(TwC_TwCID AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                FROM 
                    CDN.TwrCeny
                JOIN CDN.Towary ON Twr_TwrId = TwC_TwrID
                WHERE 
                    TwC_Wartosc <> 0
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
                ORDER BY TwC_TwrID, TwC_TwCNumer;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_CENY",                    reader.GetDecimal("ID_CENY"))
                .AddColumn("SYM_WAL",                    reader.GetString("SYM_WAL"))
                .AddColumn("PRZELICZNIK_WAL",            reader.GetDecimal("PRZELICZNIK_WAL"))
                .AddColumn("OBL_WG_CEN_ZAK",             reader.GetByte("OBL_WG_CEN_ZAK"))
                .AddColumn("CENA_NETTO",                 reader.GetDecimal("CENA_NETTO"))
                .AddColumn("CENA_BRUTTO",                reader.GetDecimal("CENA_BRUTTO"))
                .AddColumn("UWAGI",                      reader.GetString("UWAGI"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE",      reader.GetByte("AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("ID_CENA_ARTYKULU",           reader.GetDecimal("ID_CENA_ARTYKULU"))
                .Insert();

            return tableData;
        }
    }
}
