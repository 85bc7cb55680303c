/*
 * Builds ARTYKUL_BLOB rows, one per article image, from a single SQL query and copies each result
 * row into a TableData. SelectSql links each article through a media link table and a media
 * element to its thumbnail data. It keeps an article only if it had documents in the chosen date
 * window or sits on an open order. MapRow turns the reader's current row into one inserted
 * TableData row, so its column names must match the query aliases.
 */
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Magazyn.Artykul;

public class ArtykulBlob : ISqlTableDefinition
{
    public string Name => "ARTYKUL_BLOB";

    /// <summary>
    /// The '$ArticlesTransactionsFromDate' text is read as a date; if it does not parse, TRY_CAST
    /// gives NULL and ISNULL falls back to 1900-01-01, whose year makes the first WHERE branch true
    /// for every article, so no date filter applies. Otherwise an article passes if any of its
    /// documents was entered between that date and today, or if it is on a ZD or ZK order below 100
    /// percent realised (a missing realisation row counts as 0) whose status is not 7. An article
    /// with several thumbnails yields one row per thumbnail.
    /// </summary>
    public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
    
                SELECT
                    CAST(MediaDokumentElementy_MediaDokumentElement_Asortyment.Id AS NUMERIC(18,0)) AS ID_BLOBA,
                    CAST(MediaDokumentElementy_MediaDokumentElement_Asortyment.Obiekt_Id AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST(Miniatury.Dane AS VARBINARY(MAX)) AS ZDJECIE,
                    CAST(CAST(ROW_NUMBER() OVER (ORDER BY MediaDokumentElementy_MediaDokumentElement_Asortyment.Id) AS VARCHAR) + '_' + Asortymenty.Symbol AS VARCHAR(100)) AS NAZWA,
                    CAST(MediaDokumentElementy.ZdjecieGlowne AS TINYINT) AS DOMYSLNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL_BLOB,
                    CAST(NULL AS IMAGE) AS ZDJECIE_TMP,
                    CAST(0 AS TINYINT) AS DOMYSLNE_AUKCJE,
                    CAST(0 AS TINYINT) AS DOMYSLNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_AUKCJE
                FROM [ModelDanychContainer].[Asortymenty] 
                JOIN [ModelDanychContainer].[MediaDokumentElementy_MediaDokumentElement_Asortyment] ON Asortymenty.Id = MediaDokumentElementy_MediaDokumentElement_Asortyment.Obiekt_Id
                JOIN [ModelDanychContainer].[MediaDokumentElementy] ON MediaDokumentElementy_MediaDokumentElement_Asortyment.Id = MediaDokumentElementy.Id
                JOIN [ModelDanychContainer].[Miniatury] ON Miniatury.MediaDokument_Id = MediaDokumentElementy.MediaDokument_Id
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
    /// Copies the reader's current row into a new row of tableData, reading each column by the
    /// alias SelectSql gives it, and returns the same tableData instance it was passed.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // NAZWA arrives already numbered by link Id after filtering, e.g. the third row overall,
        // for symbol ABC123, reads 3_ABC123, and GUID_ARTYKUL_BLOB is a fresh NEWID on each run.
        // Each AddColumn name repeats the SelectSql alias it reads from, so both must be renamed
        // together.
        tableData.CreateRow()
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

        // The same instance is returned, so the row just inserted stays in the caller's TableData.
        return tableData;
    }
}
