/*
 * Produces CENA_ARTYKULU price rows from the base price lists of the source data. SelectSql joins
 * each article's price list positions to price lists flagged Bazowy and to their currency. It
 * applies the same activity filter as the other article tables (recent documents or open orders)
 * and orders the result by article and then position. MapRow copies each result row into tableData
 * under the same column names.
 */
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Magazyn.Artykul;

public class CenaArtykulu : ISqlTableDefinition
{
    public string Name => "CENA_ARTYKULU";

    /// <summary>
    /// Only positions with a minimum quantity of 0 are kept, and the outer parentheses make that
    /// condition apply to both the date branch and the open-order branch. An empty currency symbol
    /// is written as PLN, and VARCHAR(3) cuts any longer symbol. The conversion rate is fixed at 1,
    /// and net and gross prices are copied from the position, rounded to four decimals by the cast.
    /// An unparsable date falls back to 1900-01-01, which lets every article through the first
    /// branch.
    /// </summary>
    public string SelectSql => @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT 
                    CAST(Asortymenty.Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(PozycjeCennika.Cennik_Id AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(IIF(Waluty.Symbol = '', 'PLN', Waluty.Symbol) AS VARCHAR(3)) AS SYM_WAL,
                    CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                    CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                    CAST(PozycjeCennika.CenaNetto AS DECIMAL(14,4)) AS CENA_NETTO,
                    CAST(PozycjeCennika.CenaBrutto AS DECIMAL(14,4)) AS CENA_BRUTTO,
                    CAST('' AS VARCHAR(50)) AS UWAGI,
                    CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST(PozycjeCennika.Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                FROM [ModelDanychContainer].[Asortymenty]
                JOIN [ModelDanychContainer].[PozycjeCennika] ON Asortymenty.Id = PozycjeCennika.Asortyment_Id
                JOIN [ModelDanychContainer].[Cenniki] ON Cenniki.Id = PozycjeCennika.Cennik_Id AND Cenniki.Bazowy = 1
                JOIN [ModelDanychContainer].[Waluty] ON Waluty.Id = Cenniki.Waluta_Id
                WHERE PozycjeCennika.IloscMinAsortymentu = 0
                AND
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                        OR 
                        EXISTS
                            (
                                SELECT 1
                                FROM [ModelDanychContainer].[Dokumenty]
                                JOIN [ModelDanychContainer].[PozycjeDokumentu] ON PozycjeDokumentu.Dokument_Id = Dokumenty.Id
                                WHERE Asortymenty.Id = PozycjeDokumentu.AsortymentAktualnyId
                                    AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                            )
                    )
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM [ModelDanychContainer].[Dokumenty]         
                    JOIN [ModelDanychContainer].[PozycjeDokumentu] ON PozycjeDokumentu.Dokument_Id = Dokumenty.Id
                    LEFT JOIN [ModelDanychContainer].[StanyRealizacjiZamowien] ON StanyRealizacjiZamowien.DokumentZK_Id = Dokumenty.Id
                    WHERE 
                    (
                        Dokumenty.KlasaDokumentu IN ('DokumentZD', 'DokumentZK') 
                        AND
                        ISNULL(StanyRealizacjiZamowien.ProcentowyStanRealizacji, 0) < 100
                        AND 
                        Dokumenty.StatusDokumentuId NOT IN (7)
                    )
                    AND Asortymenty.Id = PozycjeDokumentu.AsortymentAktualnyId
                )
                )
                ORDER BY Asortymenty.Id, PozycjeCennika.Id;";

    /// <summary>
    /// Reads the current reader row by the SelectSql aliases into one new row and returns the
    /// tableData it received. ID_CENY carries the price list id and ID_CENA_ARTYKULU the price list
    /// position id, so an article gets one row per base price list position.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Column names here must stay identical to the query aliases; the AddColumn calls follow
        // the query's column order.
        tableData.CreateRow()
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

        // Returned as the same reference, so the inserted row remains in the caller's instance.
        return tableData;
    }
}
