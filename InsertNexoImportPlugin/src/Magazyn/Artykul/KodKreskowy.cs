/*
 * Produces KOD_KRESKOWY barcode rows by joining each article's units of measure to their barcodes
 * and repeating every barcode for each warehouse. Rows are restricted to non-empty codes of
 * articles that pass the same date-or-open-order filter used by the other article queries. MapRow
 * then copies each result row into tableData under the query's aliases.
 */
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Magazyn.Artykul;

public class KodKreskowy : ISqlTableDefinition
{
    public string Name => "KOD_KRESKOWY";

    /// <summary>
    /// The CROSS JOIN with Magazyny multiplies rows: 3 barcodes and 2 warehouses give 6 rows.
    /// ID_KODU_KRESKOWEGO is a ROW_NUMBER over the filtered result ordered by KodyKreskowe.Id, so
    /// each copy gets its own number, but the order among copies of one barcode is not fixed
    /// between runs. Empty and NULL codes are dropped, and the outer parentheses make that rule
    /// hold for both filter branches. VARCHAR(20) cuts longer codes, and an unparsable date falls
    /// back to 1900-01-01, which lets every article through the first branch.
    /// </summary>
    public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                
                SELECT
                    CAST(Magazyny.Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(KodyKreskowe.Kod AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(JednostkiMiarAsortymentow.Asortyment_Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(ISNULL(JednostkiMiar.Id, 0) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST(1 AS DECIMAL(16,4)) AS DOM_ILOSC,
                    CAST('' AS VARCHAR(1000)) AS OPIS,
                    CAST(0 AS TINYINT) AS PRZENOS_OPIS,
                    CAST(ROW_NUMBER() OVER (ORDER BY KodyKreskowe.Id) AS NUMERIC(18,0)) AS ID_KODU_KRESKOWEGO,
                    CAST(NULL AS VARCHAR(1000)) AS OPIS_CD
                FROM [ModelDanychContainer].[Asortymenty]
                CROSS JOIN [ModelDanychContainer].[Magazyny]
                JOIN [ModelDanychContainer].[JednostkiMiarAsortymentow] ON Asortymenty.Id = JednostkiMiarAsortymentow.Asortyment_Id
                JOIN [ModelDanychContainer].[JednostkiMiar] ON JednostkiMiarAsortymentow.JednostkaMiary_Id = JednostkiMiar.Id
                JOIN [ModelDanychContainer].[KodyKreskowe] ON JednostkiMiarAsortymentow.Id = KodyKreskowe.JednostkaMiaryAsortymentu_Id
                WHERE KodyKreskowe.Kod <> '' AND KodyKreskowe.Kod IS NOT NULL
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
                );";

    /// <summary>
    /// Reads the current reader row by the SelectSql aliases into one new row and returns the
    /// tableData it received.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Column names repeat the query aliases, so renaming either side requires the other to
        // follow.
        tableData.CreateRow()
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

        // Returned as the same reference, so the inserted row stays in the caller's TableData.
        return tableData;
    }
}
