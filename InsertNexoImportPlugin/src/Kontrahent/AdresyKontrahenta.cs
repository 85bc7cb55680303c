/*
 * Supplies the source query and the row mapping for the ADRESY_KONTRAHENTA target table. SelectSql
 * returns one T-SQL batch that reads contractor addresses from the ModelDanychContainer schema and
 * gives one result row per qualifying address, with every column already cast to the type the
 * target expects. MapRow reads one record of that result by column alias and adds it as a new row
 * of the supplied TableData. The two members share nothing but those aliases, so an alias or cast
 * changed in the query must be matched by the name and the typed getter in MapRow.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Kontrahent;

/// <summary>
/// Holds no fields or state: Name and SelectSql return constant text, and MapRow touches only its
/// arguments. Besides the address fields, every row carries values set when the query runs. DATA_OD
/// and RODO_DATA are both the day count from 1800-12-28 to the server's current date.
/// GUID_RODO_ADRESY_KONTRAHENTA is a fresh NEWID for each row, so rerunning the query gives new
/// GUIDs for the same address. RODO_ZANONIMIZOWANY is always 0. NIP comes from the subject rather
/// than the address, so every address row of one contractor repeats it.
/// </summary>
public class AdresyKontrahenta : ISqlTableDefinition
{
    /// <summary>
    /// Nazwa tabeli - wymagana przez ITableDefinition.
    /// </summary>
    public string Name { get { return "ADRESY_KONTRAHENTA"; } }


    /// <summary>
    /// Pobranie danych z bazy źródłowej - wymagana przez ISqlTableDefinition.
    /// </summary>
    public string SelectSql
    {
        // Returns the same verbatim batch on every call, and nothing is built at run time. The
        // three settings enter only as quoted tokens such as '$SkipInactiveContractors', and this
        // getter does not replace them. A flag becomes 1 only when the text in that spot equals
        // 'true' in any letter case; any other text gives 0. The date text is cast to DATE, and
        // when that cast fails ISNULL falls back to 1900-01-01. A missing or unparsable date
        // therefore leaves year 1900, which switches on the first test in each WHERE clause below.
        get
        {
            // Three selects are joined with UNION ALL. They differ only in which link column of
            // Adresy_AdresPodmiotu must be non-null: PodmiotAdresuPodstawowego_Id,
            // PodmiotAdresuKorespondencyjnego_Id or PodmiotAdresuDostaw_Id. A contractor with all
            // three links therefore yields three rows, and no duplicates are removed. Each select
            // keeps only subjects with Podtyp 3, 7, 8 or 9 that are not the Osoby subject of any
            // Przedstawiciele row. A subject must then pass one of four tests. The first is that
            // the date is the 1900 default. The second is that a document tied to the subject was
            // entered between the date and today. The third is that a Rozrachunki row has a
            // nonzero KwotaPozostala. The fourth is that a ZD/ZK order is below 100 percent
            // realized and not in status 7. The two skip flags apply only to the first two tests.
            return @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(Adresy_Pod.Id AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(Podmioty.Id AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(Adresy_Pod.Nazwa)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(Panstwa_Pod.KodPanstwaUE AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(AdresySzczegoly_Pod.KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(AdresySzczegoly_Pod.Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(CONCAT(LTRIM(RTRIM(AdresySzczegoly_Pod.Ulica)), ' ', IIF(LTRIM(RTRIM(AdresySzczegoly_Pod.NrDomu)) <> '', LTRIM(RTRIM(AdresySzczegoly_Pod.NrDomu)),''), IIF(LTRIM(RTRIM(AdresySzczegoly_Pod.NrLokalu)) <> '', ', '+LTRIM(RTRIM(AdresySzczegoly_Pod.NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(ISNULL(Wojewodztwa_Pod.Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(Podmioty.NIPSformatowany AS VARCHAR(30)) AS NIP,
                    CAST(Powiaty_Pod.Nazwa AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM [ModelDanychContainer].[Podmioty] 
                JOIN [ModelDanychContainer].[Adresy_AdresPodmiotu] AS [Adresy_AdresPodmiotu_Pod] ON [Podmioty].[Id] = [Adresy_AdresPodmiotu_Pod].[Podmiot_Id] AND [Adresy_AdresPodmiotu_Pod].[PodmiotAdresuPodstawowego_Id] IS NOT NULL
                JOIN [ModelDanychContainer].[Adresy] AS [Adresy_Pod] ON [Adresy_Pod].Id = [Adresy_AdresPodmiotu_Pod].[Id]
                JOIN [ModelDanychContainer].[AdresySzczegoly] AS [AdresySzczegoly_Pod] ON [Adresy_Pod].[Id] = [AdresySzczegoly_Pod].[Adres_Id]
                LEFT JOIN [ModelDanychContainer].[Panstwa] AS [Panstwa_Pod] ON [Adresy_Pod].[Panstwo_Id] = [Panstwa_Pod].[Id] 
                LEFT JOIN [ModelDanychContainer].[Wojewodztwa] AS [Wojewodztwa_Pod] ON [AdresySzczegoly_Pod].[Wojewodztwo_Id] = [Wojewodztwa_Pod].[Id]
                LEFT JOIN [ModelDanychContainer].[Gminy] AS [Gminy_Pod] ON [AdresySzczegoly_Pod].[Gmina_Id] = [Gminy_Pod].[Id]
                LEFT JOIN [ModelDanychContainer].[Powiaty] AS [Powiaty_Pod] ON [Gminy_Pod].[Powiat_Id] = [Powiaty_Pod].[Id]
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [TEL] ON [TEL].[Podmiot_Id] = [Podmioty].[Id] AND [TEL].[Rodzaj_Id] = 1 AND [TEL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [EMAIL] ON [EMAIL].[Podmiot_Id] = [Podmioty].[Id] AND [EMAIL].[Rodzaj_Id] = 3 AND [EMAIL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [WWW] ON [WWW].[Podmiot_Id] = [Podmioty].[Id] AND [WWW].[Rodzaj_Id] = 4 AND [WWW].[Podstawowy] = 1       
                WHERE [Podmioty].[Podtyp] IN (3,7,8,9)
                AND
                Podmioty.Id NOT IN
                (
                    SELECT Osoby.Podmiot_Id
                    FROM [ModelDanychContainer].[Przedstawiciele]
                    JOIN [ModelDanychContainer].[Osoby] ON Przedstawiciele.Osoba_Id = Osoby.Id
                )
                AND
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany, '') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR
                    (
                        EXISTS
                        (
                            SELECT 1
                            FROM [ModelDanychContainer].[Dokumenty]
                            WHERE (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.PodmiotWybranyId = Podmioty.Id)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                        )
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany,'') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR  
                    EXISTS 
                    (
                        SELECT 1
                        FROM [ModelDanychContainer].[Rozrachunki]
                        WHERE Podmioty.Id = Rozrachunki.Podmiot_Id
                          AND Rozrachunki.KwotaPozostala <> 0
                    )  
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM [ModelDanychContainer].[Dokumenty]
                    LEFT JOIN [ModelDanychContainer].[StatusyDokumentow] ON Dokumenty.StatusDokumentuId = StatusyDokumentow.Id
                    LEFT JOIN [ModelDanychContainer].[StanyRealizacjiZamowien] ON StanyRealizacjiZamowien.DokumentZK_Id = Dokumenty.Id
                    WHERE Dokumenty.KlasaDokumentu IN ('DokumentZD', 'DokumentZK') 
                      AND ISNULL(StanyRealizacjiZamowien.ProcentowyStanRealizacji, 0) < 100
                      AND StatusDokumentuId NOT IN (7)
                      AND (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.OdbiorcaId = Podmioty.Id)
                )
                )

                UNION ALL

                SELECT
                    CAST(Adresy_Kor.Id AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(Podmioty.Id AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(Adresy_Kor.Nazwa)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(Panstwa_Kor.KodPanstwaUE AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(AdresySzczegoly_Kor.KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(AdresySzczegoly_Kor.Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(CONCAT(LTRIM(RTRIM(AdresySzczegoly_Kor.Ulica)), ' ', IIF(LTRIM(RTRIM(AdresySzczegoly_Kor.NrDomu)) <> '', LTRIM(RTRIM(AdresySzczegoly_Kor.NrDomu)),''), IIF(LTRIM(RTRIM(AdresySzczegoly_Kor.NrLokalu)) <> '', ', '+LTRIM(RTRIM(AdresySzczegoly_Kor.NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(ISNULL(Wojewodztwa_Kor.Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(Podmioty.NIPSformatowany AS VARCHAR(30)) AS NIP,
                    CAST(Powiaty_Kor.Nazwa AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM [ModelDanychContainer].[Podmioty] 
                JOIN [ModelDanychContainer].[Adresy_AdresPodmiotu] AS [Adresy_AdresPodmiotu_Kor] ON [Podmioty].[Id] = [Adresy_AdresPodmiotu_Kor].[Podmiot_Id] AND [Adresy_AdresPodmiotu_Kor].[PodmiotAdresuKorespondencyjnego_Id] IS NOT NULL
                JOIN [ModelDanychContainer].[Adresy] AS [Adresy_Kor] ON [Adresy_Kor].[Id] = [Adresy_AdresPodmiotu_Kor].[Id]
                JOIN [ModelDanychContainer].[AdresySzczegoly] AS [AdresySzczegoly_Kor] ON [Adresy_Kor].[Id] = [AdresySzczegoly_Kor].[Adres_Id]
                LEFT JOIN [ModelDanychContainer].[Panstwa] AS [Panstwa_Kor] ON [Adresy_Kor].[Panstwo_Id] = [Panstwa_Kor].[Id]
                LEFT JOIN [ModelDanychContainer].[Wojewodztwa] AS [Wojewodztwa_Kor] ON [AdresySzczegoly_Kor].[Wojewodztwo_Id] = [Wojewodztwa_Kor].[Id]
                LEFT JOIN [ModelDanychContainer].[Gminy] AS [Gminy_Kor] ON [AdresySzczegoly_Kor].[Gmina_Id] = [Gminy_Kor].[Id]
                LEFT JOIN [ModelDanychContainer].[Powiaty] AS [Powiaty_Kor] ON [Gminy_Kor].[Powiat_Id] = [Powiaty_Kor].[Id]
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [TEL] ON [TEL].[Podmiot_Id] = [Podmioty].[Id] AND [TEL].[Rodzaj_Id] = 1 AND [TEL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [EMAIL] ON [EMAIL].[Podmiot_Id] = [Podmioty].[Id] AND [EMAIL].[Rodzaj_Id] = 3 AND [EMAIL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [WWW] ON [WWW].[Podmiot_Id] = [Podmioty].[Id] AND [WWW].[Rodzaj_Id] = 4 AND [WWW].[Podstawowy] = 1       
                WHERE [Podmioty].[Podtyp] IN (3,7,8,9)
                AND
                Podmioty.Id NOT IN
                (
                    SELECT Osoby.Podmiot_Id
                    FROM [ModelDanychContainer].[Przedstawiciele]
                    JOIN [ModelDanychContainer].[Osoby] ON Przedstawiciele.Osoba_Id = Osoby.Id
                )
                AND
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany, '') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR
                    (
                        EXISTS
                        (
                            SELECT 1
                            FROM [ModelDanychContainer].[Dokumenty]
                            WHERE (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.PodmiotWybranyId = Podmioty.Id)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                        )
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany,'') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR  
                    EXISTS 
                    (
                        SELECT 1
                        FROM [ModelDanychContainer].[Rozrachunki]
                        WHERE Podmioty.Id = Rozrachunki.Podmiot_Id
                          AND Rozrachunki.KwotaPozostala <> 0
                    )  
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM [ModelDanychContainer].[Dokumenty]
                    LEFT JOIN [ModelDanychContainer].[StatusyDokumentow] ON Dokumenty.StatusDokumentuId = StatusyDokumentow.Id
                    LEFT JOIN [ModelDanychContainer].[StanyRealizacjiZamowien] ON StanyRealizacjiZamowien.DokumentZK_Id = Dokumenty.Id
                    WHERE Dokumenty.KlasaDokumentu IN ('DokumentZD', 'DokumentZK') 
                      AND ISNULL(StanyRealizacjiZamowien.ProcentowyStanRealizacji, 0) < 100
                      AND StatusDokumentuId NOT IN (7)
                      AND (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.OdbiorcaId = Podmioty.Id)
                )
                )

                UNION ALL

                SELECT
                    CAST(Adresy_Wys.Id AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(Podmioty.Id AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(Adresy_Wys.Nazwa)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(Panstwa_Wys.KodPanstwaUE AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(AdresySzczegoly_Wys.KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(AdresySzczegoly_Wys.Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(CONCAT(LTRIM(RTRIM(AdresySzczegoly_Wys.Ulica)), ' ', IIF(LTRIM(RTRIM(AdresySzczegoly_Wys.NrDomu)) <> '', LTRIM(RTRIM(AdresySzczegoly_Wys.NrDomu)),''), IIF(LTRIM(RTRIM(AdresySzczegoly_Wys.NrLokalu)) <> '', ', '+LTRIM(RTRIM(AdresySzczegoly_Wys.NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(ISNULL(Wojewodztwa_Wys.Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(Podmioty.NIPSformatowany AS VARCHAR(30)) AS NIP,
                    CAST(Powiaty_Wys.Nazwa AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM [ModelDanychContainer].[Podmioty] 
                JOIN [ModelDanychContainer].[Adresy_AdresPodmiotu] AS [Adresy_AdresPodmiotu_Wys] ON [Podmioty].[Id] = [Adresy_AdresPodmiotu_Wys].[Podmiot_Id] AND [Adresy_AdresPodmiotu_Wys].[PodmiotAdresuDostaw_Id] IS NOT NULL
                JOIN [ModelDanychContainer].[Adresy] AS [Adresy_Wys] ON [Adresy_Wys].[Id] = [Adresy_AdresPodmiotu_Wys].[Id]
                JOIN [ModelDanychContainer].[AdresySzczegoly] AS [AdresySzczegoly_Wys] ON [Adresy_Wys].[Id] = [AdresySzczegoly_Wys].[Adres_Id]
                LEFT JOIN [ModelDanychContainer].[Panstwa] AS [Panstwa_Wys] ON [Adresy_Wys].[Panstwo_Id] = [Panstwa_Wys].[Id]
                LEFT JOIN [ModelDanychContainer].[Wojewodztwa] AS [Wojewodztwa_Wys] ON [AdresySzczegoly_Wys].[Wojewodztwo_Id] = [Wojewodztwa_Wys].[Id]
                LEFT JOIN [ModelDanychContainer].[Gminy] AS [Gminy_Wys] ON [AdresySzczegoly_Wys].[Gmina_Id] = [Gminy_Wys].[Id]
                LEFT JOIN [ModelDanychContainer].[Powiaty] AS [Powiaty_Wys] ON [Gminy_Wys].[Powiat_Id] = [Powiaty_Wys].[Id]
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [TEL] ON [TEL].[Podmiot_Id] = [Podmioty].[Id] AND [TEL].[Rodzaj_Id] = 1 AND [TEL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [EMAIL] ON [EMAIL].[Podmiot_Id] = [Podmioty].[Id] AND [EMAIL].[Rodzaj_Id] = 3 AND [EMAIL].[Podstawowy] = 1
                LEFT JOIN [ModelDanychContainer].[Kontakty] AS [WWW] ON [WWW].[Podmiot_Id] = [Podmioty].[Id] AND [WWW].[Rodzaj_Id] = 4 AND [WWW].[Podstawowy] = 1       
                WHERE [Podmioty].[Podtyp] IN (3,7,8,9)
                AND
                Podmioty.Id NOT IN
                (
                    SELECT Osoby.Podmiot_Id
                    FROM [ModelDanychContainer].[Przedstawiciele]
                    JOIN [ModelDanychContainer].[Osoby] ON Przedstawiciele.Osoba_Id = Osoby.Id
                )
                AND 
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany, '') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR
                    (
                        EXISTS
                        (
                            SELECT 1
                            FROM [ModelDanychContainer].[Dokumenty]
                            WHERE (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.PodmiotWybranyId = Podmioty.Id)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, Dokumenty.DataWprowadzenia, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                        )
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Podmioty.NIPSformatowany,'') <> '')
                        AND (@SkipInactiveContractors = 0 OR Podmioty.Aktywny = 1)
                    )
                    OR  
                    EXISTS 
                    (
                        SELECT 1
                        FROM [ModelDanychContainer].[Rozrachunki]
                        WHERE Podmioty.Id = Rozrachunki.Podmiot_Id
                          AND Rozrachunki.KwotaPozostala <> 0
                    )  
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM [ModelDanychContainer].[Dokumenty]
                    LEFT JOIN [ModelDanychContainer].[StatusyDokumentow] ON Dokumenty.StatusDokumentuId = StatusyDokumentow.Id
                    LEFT JOIN [ModelDanychContainer].[StanyRealizacjiZamowien] ON StanyRealizacjiZamowien.DokumentZK_Id = Dokumenty.Id
                    WHERE Dokumenty.KlasaDokumentu IN ('DokumentZD', 'DokumentZK') 
                      AND ISNULL(StanyRealizacjiZamowien.ProcentowyStanRealizacji, 0) < 100
                      AND StatusDokumentuId NOT IN (7)
                      AND (Dokumenty.PodmiotId = Podmioty.Id OR Dokumenty.OdbiorcaId = Podmioty.Id)
                )
                )";
        }
    }


    /// <summary>
    /// Stworzenie wiersza do wstawienia do bazy danych.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Each getter matches the cast in SelectSql: NUMERIC(18,0) goes through GetDecimal, INT
        // through GetInt, TINYINT through GetByte and UNIQUEIDENTIFIER through GetGuid. Changing a
        // cast or an alias there means changing the matching line here. Values arrive already
        // shaped by the query. For example, ULICA_LOKAL built from street 'Polna', house '5' and
        // flat '3' reads 'Polna 5, 3'. An empty or NULL flat gives 'Polna 5', and the result is
        // cut to 50 characters. The row is started with CreateRow, filled column by column and
        // closed with Insert.
        tableData.CreateRow()
            .AddColumn("ID_ADRESY_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_ADRESY_KONTRAHENTA"))
            .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
            .AddColumn("DATA_OD", ReaderHelper.GetInt(reader, "DATA_OD"))
            .AddColumn("NAZWA_PELNA", ReaderHelper.GetString(reader, "NAZWA_PELNA"))
            .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
            .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
            .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
            .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
            .AddColumn("WOJEWODZTWO", ReaderHelper.GetString(reader, "WOJEWODZTWO"))
            .AddColumn("NIP", ReaderHelper.GetString(reader, "NIP"))
            .AddColumn("POWIAT", ReaderHelper.GetString(reader, "POWIAT"))
            .AddColumn("GUID_RODO_ADRESY_KONTRAHENTA", ReaderHelper.GetGuid(reader, "GUID_RODO_ADRESY_KONTRAHENTA"))
            .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
            .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
            .Insert();

        // Returns the same tableData reference it was given, so rows from successive records build
        // up in that one object.
        return tableData;
    }
}
