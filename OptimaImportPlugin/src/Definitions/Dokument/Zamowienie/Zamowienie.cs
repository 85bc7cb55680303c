/*
 * Reads the unfulfilled customer reservations and supplier orders of CDN.TraNag, together with
 * their contractor and optional payment form, and turns each into one ZAMOWIENIE row. SelectSql
 * works in three steps: it parses the two configuration flags, looks up the company id in the
 * configuration database's CDN.Bazy, then selects one row per order ordered by TrN_TrNID. MapRow
 * copies every alias of one result row into the passed TableData. PozycjaZamowienia selects the
 * lines of the same orders with the same filter and links them here through ID_ZAMOWIENIA.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Dokument.Zamowienie
{
    /// <summary>
    /// Maps the unfulfilled orders of CDN.TraNag into ZAMOWIENIE: customer reservations (308 -
    /// rezerwacja odbiorcy, TYP 1) and orders to suppliers (309 - zamówienie u dostawcy, TYP 2)
    /// that are not cancelled and not fulfilled (TrN_Stan below 2), each issued to a
    /// contractor of CDN.Kontrahenci (TrN_PodmiotTyp = 1), because ZAMOWIENIE needs one.
    /// </summary>
    public class Zamowienie : ISqlTableDefinition
    {
        /// <summary>
        /// Name of the order-header table; its ID_ZAMOWIENIA is TrN_TrNID, the key that the
        /// POZYCJA_ZAMOWIENIA lines repeat, so this filter has to stay in step with theirs. NUMER
        /// and NR_ZAMOWIENIA_KLIENTA both hold TrN_NumerPelny, and AUTONUMER holds TrN_NumerNr.
        /// </summary>
        public string Name => "ZAMOWIENIE";

        /// <summary>
        /// With $SkipOrdersWithUndefinedContractor ticked, orders of the '!NIEOKREŚLONY!'
        /// contractor are left out. With $TransferOrdersDocumentsNumbering ticked, POLE10 carries
        /// the order's number, which the export writes back into NUMER; otherwise POLE10 is empty
        /// and the order is numbered anew. The day numbers count from 1800-12-28; DATA_REALIZACJI
        /// is the order's TrN_DataOpe and DNI_PLATNOSCI the days from the document date to the
        /// payment term. An empty currency or 'PLN' is the home currency, whose rate is 1.
        /// </summary>
        public string SelectSql => @"
                DECLARE @SkipOrdersWithUndefinedContractor BIT = TRY_CAST(CASE WHEN LOWER('$SkipOrdersWithUndefinedContractor') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferOrdersDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferOrdersDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                SELECT
                    CAST(TrN_TrNID AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(TrN_PodID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(TrN_MagZrdId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(TrN_NumerPelny AS VARCHAR(50)) AS NUMER,
                    CAST(DATEDIFF(DAY, '1800-12-28', TrN_DataDok) AS INT) AS DATA,
                    CAST(DATEDIFF(DAY, '1800-12-28', TrN_DataOpe) AS INT) AS DATA_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZALICZKA,
                    CAST(CASE 
                         WHEN CAST(TrN_DataOpe AS DATE) > CAST(GETDATE() AS DATE) THEN 2
                         WHEN CAST(TrN_DataOpe AS DATE) <= CAST(GETDATE() AS DATE) THEN 1
                         ELSE 0
                    END AS TINYINT) AS PRIORYTET,
                    CAST(0 AS TINYINT) AS AUTO_REZERWACJA,
                    CAST(TrN_NumerPelny AS VARCHAR(50)) AS NR_ZAMOWIENIA_KLIENTA,
                    CAST(IIF(TrN_TypDokumentu = 308, 1, 2) AS TINYINT) AS TYP,
                    CAST(TrN_NumerNr AS NUMERIC(18,0)) AS AUTONUMER,
                    CAST(TrN_RazemBrutto AS NUMERIC(14,4)) AS WARTOSC_BRUTTO,
                    CAST(TrN_RazemNetto AS NUMERIC(14,4)) AS WARTOSC_NETTO,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), 0, TrN_RazemNettoWal) AS NUMERIC(14,4)) AS WARTOSC_NETTO_WAL,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), 0, TrN_RazemBruttoWal) AS NUMERIC(14,4)) AS WARTOSC_BRUTTO_WAL,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), 1, TrN_KursL / NULLIF(TrN_KursM, 0)) AS NUMERIC(14,8)) AS PRZELICZNIK_WAL,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), '', TrN_Waluta) AS VARCHAR(3)) AS SYM_WAL,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), 0, 1) AS TINYINT) AS DOK_WAL,
                    CAST(IIF(TrN_Waluta IN ('', 'PLN'), 0, DATEDIFF(DAY, '1800-12-28', TrN_DataKur)) AS INT) AS DATA_KURS_WAL,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST('N' AS VARCHAR(1)) AS STAN_REALIZ,
                    CAST('' AS VARCHAR(1)) AS STATUS_ZAM,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(CONCAT('Zamówienie niezrealizowane w Optima. Numer zamówienia: ', TrN_NumerPelny) AS VARCHAR(1000)) AS UWAGI,
                    CAST(0 AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(300001 AS NUMERIC(18,0)) AS ID_UZYTKOWNIKA,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST(IIF(@TransferOrdersDocumentsNumbering = 1, TrN_NumerPelny, '') AS VARCHAR(100)) AS POLE10,
                    CAST(0 AS TINYINT) AS DOK_ZABLOKOWANY,
                    CAST(0 AS TINYINT) AS TRYBREJESTRACJI,
                    CAST(0 AS DECIMAL(6, 2)) AS RABAT_NARZUT,
                    CAST(IIF(TrN_TypNB = 2, 'Brutto', 'Netto') AS CHAR(6)) AS OBLICZANIE_WG_CEN,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(TrN_Opis AS VARCHAR(1000)) AS INFORMACJE_DODATKOWE,
                    CAST(0 AS TINYINT) AS ZAMOWIENIE_INTERNETOWE,
                    CAST('' AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(Knt_Nazwa1 AS VARCHAR(50)) AS KONTRAHENT_NAZWA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST('' AS VARCHAR(101)) AS OSOBA_ZAMAWIAJACA,
                    CAST(ISNULL(FPl_Nazwa, 'gotówka') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(DATEDIFF(DAY, TrN_DataDok, TrN_Termin) AS INT) AS DNI_PLATNOSCI,
                    CAST(IIF(Knt_Nip = '', 2, 1) AS TINYINT) AS FAKTURA_DO_ZAMOWIENIA, -- 1 - faktura; 2 - paragon
                    CAST('' AS VARCHAR(50)) AS NUMER_PRZESYLKI,
                    CAST(0 AS NUMERIC(18,0)) AS ID_OPERATORA_PRZESYLKI,
                    CAST(0 AS TINYINT) AS OPLACONE_INTERNETOWO,
                    CAST(0 AS TINYINT) AS TYP_SYS_INTERNETOWEGO,
                    CAST('' AS VARCHAR(50)) AS ZAMOWIENIE_INTERNETOWE_ID,
                    CAST(0 AS TINYINT) AS DOKUMENT_Z_BUFORA,
                    CAST(0 AS TINYINT) AS DOK_ZWERYFIKOWANY,
                    CAST(0 AS INT) AS ID_TYPU_DH,
                    CAST(0 AS NUMERIC(18,0)) AS ID_DOK_POWIELONEGO,
                    CAST(GETDATE() AS DATETIME) AS DATA_UTWORZENIA_WIERSZA,
                    CAST(GETDATE() AS DATETIME) AS DATA_BLOKADY_WIERSZA
                FROM CDN.TraNag
                JOIN CDN.Kontrahenci ON Knt_KntId = TrN_PodID AND TrN_PodmiotTyp = 1
                LEFT JOIN CDN.FormyPlatnosci ON FPl_FPlId = TrN_FPlId
                WHERE 
                    TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                    AND TrN_Anulowany = 0
                    AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                    AND
                    (
                        @SkipOrdersWithUndefinedContractor = 0
                        OR
                        Knt_Kod <> N'!NIEOKREŚLONY!'
                    )
                ORDER BY TrN_TrNID;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The derived values follow fixed cases. PRIORYTET is 2 when TrN_DataOpe is after
            // today, 1 when it is today or earlier, and 0 when it is NULL, because both tests are
            // then unknown. PRZELICZNIK_WAL is TrN_KursL / TrN_KursM, so 430 over 100 gives 4.3,
            // and a zero TrN_KursM gives NULL. An empty Knt_Nip gives FAKTURA_DO_ZAMOWIENIA 2,
            // while a NULL one fails the test and gives 1. An order with no payment form reads
            // 'gotówka', and a term 14 days after the document date gives DNI_PLATNOSCI 14.
            tableData.CreateRow()
                .AddColumn("ID_ZAMOWIENIA",              reader.GetDecimal("ID_ZAMOWIENIA"))
                .AddColumn("ID_KONTRAHENTA",             reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("ID_FIRMY",                   reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_MAGAZYNU",                reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("NUMER",                      reader.GetString("NUMER"))
                .AddColumn("DATA",                       reader.GetInt("DATA"))
                .AddColumn("DATA_REALIZACJI",            reader.GetInt("DATA_REALIZACJI"))
                .AddColumn("ZALICZKA",                   reader.GetDecimal("ZALICZKA"))
                .AddColumn("PRIORYTET",                  reader.GetByte("PRIORYTET"))
                .AddColumn("AUTO_REZERWACJA",            reader.GetByte("AUTO_REZERWACJA"))
                .AddColumn("NR_ZAMOWIENIA_KLIENTA",      reader.GetString("NR_ZAMOWIENIA_KLIENTA"))
                .AddColumn("TYP",                        reader.GetByte("TYP"))
                .AddColumn("AUTONUMER",                  reader.GetDecimal("AUTONUMER"))
                .AddColumn("WARTOSC_BRUTTO",             reader.GetDecimal("WARTOSC_BRUTTO"))
                .AddColumn("WARTOSC_NETTO",              reader.GetDecimal("WARTOSC_NETTO"))
                .AddColumn("WARTOSC_NETTO_WAL",          reader.GetDecimal("WARTOSC_NETTO_WAL"))
                .AddColumn("WARTOSC_BRUTTO_WAL",         reader.GetDecimal("WARTOSC_BRUTTO_WAL"))
                .AddColumn("PRZELICZNIK_WAL",            reader.GetDecimal("PRZELICZNIK_WAL"))
                .AddColumn("SYM_WAL",                    reader.GetString("SYM_WAL"))
                .AddColumn("DOK_WAL",                    reader.GetByte("DOK_WAL"))
                .AddColumn("DATA_KURS_WAL",              reader.GetInt("DATA_KURS_WAL"))
                .AddColumn("SEMAFOR",                    reader.GetDecimal("SEMAFOR"))
                .AddColumn("STAN_REALIZ",                reader.GetString("STAN_REALIZ"))
                .AddColumn("STATUS_ZAM",                 reader.GetString("STATUS_ZAM"))
                .AddColumn("FLAGA_STANU",                reader.GetByte("FLAGA_STANU"))
                .AddColumn("UWAGI",                      reader.GetString("UWAGI"))
                .AddColumn("ID_PRACOWNIKA",              reader.GetDecimal("ID_PRACOWNIKA"))
                .AddColumn("ID_UZYTKOWNIKA",             reader.GetDecimal("ID_UZYTKOWNIKA"))
                .AddColumn("POLE1",                      reader.GetString("POLE1"))
                .AddColumn("POLE2",                      reader.GetString("POLE2"))
                .AddColumn("POLE3",                      reader.GetString("POLE3"))
                .AddColumn("POLE4",                      reader.GetString("POLE4"))
                .AddColumn("POLE5",                      reader.GetString("POLE5"))
                .AddColumn("POLE6",                      reader.GetString("POLE6"))
                .AddColumn("POLE7",                      reader.GetString("POLE7"))
                .AddColumn("POLE8",                      reader.GetString("POLE8"))
                .AddColumn("POLE9",                      reader.GetString("POLE9"))
                .AddColumn("POLE10",                     reader.GetString("POLE10"))
                .AddColumn("DOK_ZABLOKOWANY",            reader.GetByte("DOK_ZABLOKOWANY"))
                .AddColumn("TRYBREJESTRACJI",            reader.GetByte("TRYBREJESTRACJI"))
                .AddColumn("RABAT_NARZUT",               reader.GetDecimal("RABAT_NARZUT"))
                .AddColumn("OBLICZANIE_WG_CEN",          reader.GetString("OBLICZANIE_WG_CEN"))
                .AddColumn("ID_RACHUNKU",                reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_ETYKIETY",                reader.GetDecimal("ID_ETYKIETY"))
                .AddColumn("INFORMACJE_DODATKOWE",       reader.GetString("INFORMACJE_DODATKOWE"))
                .AddColumn("ZAMOWIENIE_INTERNETOWE",     reader.GetByte("ZAMOWIENIE_INTERNETOWE"))
                .AddColumn("KOD_KRESKOWY",               reader.GetString("KOD_KRESKOWY"))
                .AddColumn("KONTRAHENT_NAZWA",           reader.GetString("KONTRAHENT_NAZWA"))
                .AddColumn("ID_KONTAKTU",                reader.GetDecimal("ID_KONTAKTU"))
                .AddColumn("OSOBA_ZAMAWIAJACA",          reader.GetString("OSOBA_ZAMAWIAJACA"))
                .AddColumn("FORMA_PLATNOSCI",            reader.GetString("FORMA_PLATNOSCI"))
                .AddColumn("DNI_PLATNOSCI",              reader.GetInt("DNI_PLATNOSCI"))
                .AddColumn("FAKTURA_DO_ZAMOWIENIA",      reader.GetByte("FAKTURA_DO_ZAMOWIENIA"))
                .AddColumn("NUMER_PRZESYLKI",            reader.GetString("NUMER_PRZESYLKI"))
                .AddColumn("ID_OPERATORA_PRZESYLKI",     reader.GetDecimal("ID_OPERATORA_PRZESYLKI"))
                .AddColumn("OPLACONE_INTERNETOWO",       reader.GetByte("OPLACONE_INTERNETOWO"))
                .AddColumn("TYP_SYS_INTERNETOWEGO",      reader.GetByte("TYP_SYS_INTERNETOWEGO"))
                .AddColumn("ZAMOWIENIE_INTERNETOWE_ID",  reader.GetString("ZAMOWIENIE_INTERNETOWE_ID"))
                .AddColumn("DOKUMENT_Z_BUFORA",          reader.GetByte("DOKUMENT_Z_BUFORA"))
                .AddColumn("DOK_ZWERYFIKOWANY",          reader.GetByte("DOK_ZWERYFIKOWANY"))
                .AddColumn("ID_TYPU_DH",                 reader.GetInt("ID_TYPU_DH"))
                .AddColumn("ID_DOK_POWIELONEGO",         reader.GetDecimal("ID_DOK_POWIELONEGO"))
                .AddColumn("DATA_UTWORZENIA_WIERSZA",    ReaderHelper.GetDateTime(reader, "DATA_UTWORZENIA_WIERSZA"))
                .AddColumn("DATA_BLOKADY_WIERSZA",       ReaderHelper.GetDateTime(reader, "DATA_BLOKADY_WIERSZA"))
                .Insert();

            // Returns the same TableData, now one row longer. Both row timestamps come from
            // GETDATE() on the server when the query runs, so they share one value across the run
            // instead of coming from CDN.TraNag.
            return tableData;
        }
    }
}
