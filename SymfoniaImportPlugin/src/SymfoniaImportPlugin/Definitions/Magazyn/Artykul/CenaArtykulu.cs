/*
 * Reads every HM.TC price that is neither NULL nor 0 for a HM.TW article of TYP 0. Each article
 * must pass the same activity, date and open-document filters that ARTYKUL_OPIS uses, and each
 * result row becomes one CENA_ARTYKULU row. The net price comes straight from TC.CENA. The gross
 * price, the fixed PLN currency with rate 1 and the flags are all computed in SelectSql, so MapRow
 * only copies typed values. Rows come out ordered by article id and then price kind, and
 * ID_CENA_ARTYKULU numbers them from 1 in that same order, so an id holds only while the filtered
 * set stays the same.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the CENA_ARTYKULU table: one row for every non-zero price (HM.TC) of
    /// an article that ARTYKUL picks, under the price level that CENA builds from its price kind.
    /// </summary>
    public class CenaArtykulu : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name. The column names in MapRow must stay in step with the aliases in
        /// SelectSql.
        /// </summary>
        public string Name => "CENA_ARTYKULU";

        /// <summary>
        /// The articles are picked as in ARTYKUL and JEDNOSTKA. The price is net; the gross price
        /// adds the article's sale VAT rate, read from HM.VATRATE as REM_ARTYKUL reads it.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT
                    CAST(TC.IDTW AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(TC.RODZAJ AS NUMERIC(18,0)) AS ID_CENY,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WAL,
                    CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                    CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                    CAST(TC.CENA AS DECIMAL(14,4)) AS CENA_NETTO,
                    CAST(ROUND(TC.CENA * (1 + CASE WHEN V.VALUE LIKE '%[A-Za-z]%' THEN 0 ELSE ISNULL(CAST(REPLACE(V.VALUE, ',', '.') AS DECIMAL(5,2)), 0) END), 2) AS DECIMAL(14,4)) AS CENA_BRUTTO,
                    CAST('' AS VARCHAR(50)) AS UWAGI,
                    CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST(ROW_NUMBER() OVER (ORDER BY TC.IDTW, TC.RODZAJ) AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                FROM HM.TC
                JOIN HM.TW AS TW ON TW.ID = TC.IDTW
                LEFT JOIN HM.VATRATE AS V ON V.ID = TW.VATSP
                WHERE TC.CENA IS NOT NULL AND TC.CENA <> 0 AND TW.TYP = 0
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
                      )
                ORDER BY TC.IDTW, TC.RODZAJ;";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql: NUMERIC and
        /// DECIMAL are read as decimal, TINYINT as byte and VARCHAR as string.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // CENA_BRUTTO arrives already rounded. For example, CENA 10.00 with a VAT VALUE of
            // '0,23' becomes '0.23' after REPLACE and casts to 0.23. That gives ROUND(10.00 *
            // 1.23, 2) = 12.30, stored as 12.3000. A VALUE holding any letter gives a rate of 0. A
            // missing VATRATE match from the LEFT JOIN also gives 0, because NULL LIKE is not
            // true, the CAST of NULL is NULL and ISNULL turns it into 0. With a rate of 0 the
            // gross price equals the net price. A letter-free VALUE that is not a number makes the
            // plain CAST raise an error, which stops the whole query.
            tableData
                .CreateRow()
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
                .AddColumn("PRZELICZNIK_WAL", ReaderHelper.GetDecimal(reader, "PRZELICZNIK_WAL"))
                .AddColumn("OBL_WG_CEN_ZAK", ReaderHelper.GetByte(reader, "OBL_WG_CEN_ZAK"))
                .AddColumn("CENA_NETTO", ReaderHelper.GetDecimal(reader, "CENA_NETTO"))
                .AddColumn("CENA_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO"))
                .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetByte(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("ID_CENA_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_CENA_ARTYKULU"))
                .Insert();

            // Returns the same instance with the new row added, so successive calls fill one
            // table.
            return tableData;
        }
    }
}
