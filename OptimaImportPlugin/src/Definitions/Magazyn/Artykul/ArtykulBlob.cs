/*
 * Selects the pictures attached to article cards, computing their numbers, file names and default
 * flags in SQL, and MapRow copies each result row into TableData. SelectSql holds
 * $ArticlesTransactionsFromDate and $SkipInactiveArticles as quoted text. Any text that does not
 * cast to a date becomes 1900-01-01, which turns the date window off. Any value other than 'true',
 * in any letter case, becomes 0. Extensions are compared lowercased with dots removed, so '.PNG'
 * and 'png' both pass. MapRow reads the column aliases and SQL types of SelectSql, so the two must
 * change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Maps the pictures attached to the article cards into ARTYKUL_BLOB. Optima keeps attachments
    /// in CDN.DaneBinarne and ties them to their object in CDN.DaneObiekty; an article card is
    /// object type 16. Only files with a picture extension are taken, because ARTYKUL_BLOB holds
    /// pictures.
    /// </summary>
    public class ArtykulBlob : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name, reported through ISqlTableDefinition.
        /// </summary>
        public string Name => "ARTYKUL_BLOB";

        /// <summary>
        /// INDEKS_KATALOGOWY carries Twr_TwrId, which ARTYKUL keeps in POLE10; the export swaps it
        /// for the article's index. The first picture of an article is its default one. The
        /// articles are picked by the same $SkipInactiveArticles, $ArticlesTransactionsFromDate and
        /// unfulfilled-order test as in ARTYKUL.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY Twr_TwrId, DAB_DABID) AS NUMERIC(18,0)) AS ID_BLOBA,
                    CAST(Twr_TwrId AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST(DAB_Wartosc AS VARBINARY(MAX)) AS ZDJECIE,
                    CAST(CONCAT(ROW_NUMBER() OVER (ORDER BY Twr_TwrId, DAB_DABID), '_', Twr_Kod, '.', REPLACE(LOWER(DAB_Rozszerzenie), '.', '')) AS VARCHAR(100)) AS NAZWA,
                    CAST(IIF(ROW_NUMBER() OVER (PARTITION BY Twr_TwrId ORDER BY DAB_DABID) = 1, 1, 0) AS TINYINT) AS DOMYSLNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL_BLOB,
                    CAST(NULL AS IMAGE) AS ZDJECIE_TMP,
                    CAST(0 AS TINYINT) AS DOMYSLNE_AUKCJE,
                    CAST(0 AS TINYINT) AS DOMYSLNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_AUKCJE
                FROM 
                    CDN.DaneObiekty
                JOIN CDN.DaneBinarne ON DAB_DABID = DAO_DABID
                JOIN CDN.Towary ON Twr_TwrId = DAO_ObiID
                WHERE 
                    DAO_ObiTyp = 16 -- karta towaru
                    AND REPLACE(LOWER(DAB_Rozszerzenie), '.', '') IN ('jpg', 'jpeg', 'png', 'bmp', 'gif')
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
                ORDER BY Twr_TwrId, DAB_DABID;";

        /// <summary>
        /// Reads the current reader row by alias, with each getter matched to the SQL cast.
        /// NUMERIC(18,0) comes back as decimal, TINYINT as byte and UNIQUEIDENTIFIER as Guid, so
        /// changing a CAST without its getter makes the read fail.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_BLOBA and the number in NAZWA use the same ROW_NUMBER order as the final ORDER
            // BY, so they agree. If the second row overall is a '.JPG' on an article coded ABC, it
            // gets ID 2 and name 2_ABC.jpg. DOMYSLNE restarts for each article, so an article with
            // three pictures gets 1, 0, 0. GUID_ARTYKUL_BLOB is a fresh NEWID on every run, and
            // ZDJECIE_TMP is always NULL.
            tableData.CreateRow()
                .AddColumn("ID_BLOBA",                   reader.GetDecimal("ID_BLOBA"))
                .AddColumn("INDEKS_KATALOGOWY",          reader.GetString("INDEKS_KATALOGOWY"))
                .AddColumn("ZDJECIE",                    ReaderHelper.GetBinary(reader, "ZDJECIE"))
                .AddColumn("NAZWA",                      reader.GetString("NAZWA"))
                .AddColumn("DOMYSLNE",                   reader.GetByte("DOMYSLNE"))
                .AddColumn("GUID_ARTYKUL_BLOB",          reader.GetGuid("GUID_ARTYKUL_BLOB"))
                .AddColumn("ZDJECIE_TMP",                ReaderHelper.GetBinary(reader, "ZDJECIE_TMP"))
                .AddColumn("DOMYSLNE_AUKCJE",            reader.GetByte("DOMYSLNE_AUKCJE"))
                .AddColumn("DOMYSLNE_ABSTORE",           reader.GetByte("DOMYSLNE_ABSTORE"))
                .AddColumn("DOSTEPNE_ABSTORE",           reader.GetByte("DOSTEPNE_ABSTORE"))
                .AddColumn("DOSTEPNE_AUKCJE",            reader.GetByte("DOSTEPNE_AUKCJE"))
                .Insert();

            // Returns the same TableData it was given, now holding the added row.
            return tableData;
        }
    }
}
