/*
 * Selects one row per item of [ModelDanychContainer].[Asortymenty], holding its id and a composed
 * description text, and MapRow copies each result row into the passed TableData. An item is kept
 * when the start date resolves to the year of the first DECLARE's default, which happens when the
 * text is missing or is not a date. It is also kept when the item sits on a document entered
 * between that date and today, or on a DokumentZD or DokumentZK order whose realization is below
 * 100 percent (no realization record counts as 0) and whose status id is not 7. Each test is an
 * EXISTS, so an item that appears on many documents still yields a single row.
 */
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Magazyn.Artykul;

/// <summary>
/// Maps one description row per item that passes the same date and open-order filter used by the
/// other item tables.
/// </summary>
public class ArtykulOpis : ISqlTableDefinition
{
    /// <summary>
    /// Name of the target table; its two columns are exactly the aliases that SelectSql returns and
    /// MapRow reads.
    /// </summary>
    public string Name => "ARTYKUL_OPIS";

    /// <summary>
    /// OPIS joins symbol, name, description and remarks with '+'; a NULL description or remarks
    /// is treated as an empty string.
    /// </summary>
    public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT
                    CAST(Asortymenty.Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(LTRIM(RTRIM('Symbol: ' + Asortymenty.Symbol + ' | Nazwa towaru: ' + Asortymenty.Nazwa + ' | Opis: ' + ISNULL(Asortymenty.Opis, '') + ' | Uwagi: ' + ISNULL(Asortymenty.Uwagi, ''))) AS NVARCHAR(MAX)) AS OPIS
                FROM [ModelDanychContainer].[Asortymenty]
                WHERE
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
                )";

    /// <summary>
    /// Called with the reader already on a result row; it reads ID_ARTYKULU, which SelectSql casts
    /// to NUMERIC(18,0) so that it arrives as a decimal, together with the OPIS text, and adds them
    /// as one row.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // The column names passed to ReaderHelper must match the SelectSql aliases exactly; the
        // same names are reused for the target columns.
        tableData.CreateRow()
            .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .Insert();

        // Returns the TableData it was given, so successive calls keep adding rows to one table.
        return tableData;
    }
}
