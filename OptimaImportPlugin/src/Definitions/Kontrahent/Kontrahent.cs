/*
 * Turns Optima contractors into KONTAKTRAHENT rows is wrong wording to avoid; instead: Turns
 * Optima contractors into KONTRAHENT rows. The SelectSql batch first sets @FirmaID from CDN.Bazy
 * in the configuration database by database name, then returns one row per contractor kept by the
 * filter; MapRow turns each result row into one TableData row. The group subquery must keep the
 * WHERE, GROUP BY and ORDER BY Knt_Grupa used in GrupaKontrahenta and KlasyfikacjaKontrahenta, or
 * ID_KLASYFIKACJI will number groups differently from those tables. Kontakt repeats this WHERE
 * filter so that its persons name only contractors sent here, so a change to the filter belongs in
 * both. NAZWA falls back to the trimmed Knt_Kod when Knt_Nazwa1 is blank.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Maps the contractors of CDN.Kontrahenci into KONTRAHENT. A contractor is kept in any of
    /// three cases: it passes the date, tax-id and inactive filters; it has an unsettled payment
    /// or receivable in CDN.BnkZdarzenia; or it stands on an open customer or supplier order. The
    /// tax-id and inactive filters apply only to the first case.
    /// </summary>
    public class Kontrahent : ISqlTableDefinition
    {
        public string Name => "KONTRAHENT";

        /// <summary>
        /// The $ tokens are replaced as text before the batch runs. A date that fails to parse
        /// falls back to 1900-01-01, which means no date filter; any other date keeps only the
        /// contractors with a document dated between it and today. Only the text 'true', in any
        /// letter case, turns a skip filter on. ID_KLASYFIKACJI is the number of the contractor's
        /// group (Knt_Grupa) in name order, the id KLASYFIKACJA_KONTRAHENTA gives the group.
        /// ID_RACHUNKU is the contractor id when the card holds an account number, the id
        /// RACHUNEK_KONTRAHENTA gives that account. POLE10 carries the Optima id, which the
        /// post-export cleanup clears. GUID_RODO_KONTRAHENT is new on every run.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName'

                SELECT
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TABELI_ODSETEK,
                    CAST(IIF(REPLACE(REPLACE(REPLACE(ISNULL(Knt_RachunekNr, ''), 'PL', ''), '-', ''), ' ', '') LIKE '[0-9][0-9]%', Knt_KntId, 0) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(GRUPY.ID_GRUPY AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(IIF(LTRIM(RTRIM(ISNULL(Knt_Nazwa1, ''))) = '', LTRIM(RTRIM(Knt_Kod)), LTRIM(RTRIM(Knt_Nazwa1))) AS VARCHAR(50)) AS NAZWA,
                    CAST(ISNULL(NULLIF(Knt_KrajISO, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_PLATNIKA,
                    CAST(ISNULL(Knt_Wojewodztwo, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Nazwa1, ' ', Knt_Nazwa2, ' ', Knt_Nazwa3))) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(IIF(Knt_Rodzaj_Odbiorca = 1, 1, 0) AS TINYINT) AS ODBIORCA,
                    CAST(IIF(Knt_Rodzaj_Dostawca = 1, 1, 0) AS TINYINT) AS DOSTAWCA,
                    CAST(ISNULL(Knt_Nip, '') AS VARCHAR(30)) AS NIP,
                    CAST(ISNULL(Knt_Regon, '') AS VARCHAR(20)) AS REGON,
                    CAST(IIF(Knt_Finalny = 1, 0, 1) AS TINYINT) AS PLATNIK_VAT,
                    CAST(ISNULL(Knt_LimitKredytu, 0) AS DECIMAL(14,4)) AS LIMIT_KUPIECKI,
                    CAST(ISNULL(FPl_Nazwa, 'Gotówka') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(ISNULL(FPl_Termin, 0) AS INT) AS TERMIN_NALEZNOSCI,
                    CAST(ISNULL(FPl_Termin, 0) AS INT) AS TERMIN_ZOBOWIAZAN,
                    CAST(2 AS SMALLINT) AS PRIORYTET,
                    CAST('' AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(0 AS TINYINT) AS DRUKUJ_OSTRZEZENIE,
                    CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                    CAST('' AS VARCHAR(1000)) AS OSTRZEZENIE,
                    CAST(Knt_Opis AS VARCHAR(1000)) AS UWAGI,
                    CAST(NULL AS INT) AS KOD_KONTRAHENTA,
                    CAST(ISNULL(Knt_KodPocztowy, '') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(Knt_Miasto AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Ulica, ' ', Knt_NrDomu, IIF(ISNULL(Knt_NrLokalu, '') <> '', '/' + Knt_NrLokalu, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(Knt_URL AS VARCHAR(50)) AS ADRES_WWW,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(Knt_Nip AS VARCHAR(30)) AS NIPL,
                    CAST('' AS VARCHAR(5)) AS DOS_KOD,
                    CAST(0 AS TINYINT) AS ZGODA_NA_PRZETWARZANIE,
                    CAST('' AS VARCHAR(50)) AS KTO_WPISAL,
                    CAST('' AS VARCHAR(50)) AS KTO_POPRAWIL,
                    CAST(ISNULL(Knt_Rabat, 0) AS NUMERIC(6,2)) AS DOMYSLNY_RABAT,
                    CAST(LTRIM(RTRIM(Knt_Email)) AS VARCHAR(255)) AS ADRES_EMAIL,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_HANDLOWCA,
                    CAST(Knt_Kod AS VARCHAR(50)) AS WYROZNIK,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST(Knt_KntId AS VARCHAR(100)) AS POLE10,
                    CAST(IIF(ISNULL(NULLIF(Knt_KrajISO, ''), 'PL') <> 'PL', 1, 0) AS TINYINT) AS KontrahentUE,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Kod, ' ', Knt_Nazwa1, ' ', Knt_Miasto, ' ', Knt_Ulica, ' ', Knt_NrDomu, IIF(ISNULL(Knt_NrLokalu, '') <> '', '/' + Knt_NrLokalu, '')))) AS VARCHAR(200)) AS KLUCZ,
                    CAST(NULL AS VARCHAR(3)) AS SYM_KRAJU_KOR,
                    CAST(NULL AS VARCHAR(20)) AS KOD_POCZTOWY_KOR,
                    CAST(NULL AS VARCHAR(50)) AS MIEJSCOWOSC_KOR,
                    CAST(NULL AS VARCHAR(50)) AS ULICA_LOKAL_KOR,
                    CAST('' AS VARCHAR(30)) AS WOJEWODZTWO_KOR,
                    CAST(Knt_Pesel AS VARCHAR(20)) AS PESEL,
                    CAST('' AS VARCHAR(50)) AS DOKUMENT_TOZSAMOSCI_NAZWA,
                    CAST(NULL AS VARCHAR(30)) AS DOKUMENT_TOZSAMOSCI_NUMER,
                    CAST(NULL AS VARCHAR(100)) AS DOKUMENT_WYDANY_PRZEZ,
                    CAST('' AS VARCHAR(70)) AS RAKS_KOD_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS BLOKOWANIE,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_Zdarzenia,
                    CAST(0 AS TINYINT) AS Incydentalny,
                    CAST(IIF(Knt_Nieaktywny = 1, 1, 0) AS TINYINT) AS ZABLOKOWANY,
                    CAST(0 AS TINYINT) AS AUTOFISKALIZACJA,
                    CAST(0 AS TINYINT) AS ZBIORCZE_PLATNOSCI,
                    CAST(0 AS DECIMAL(16,2)) AS LOJAL_PKT,
                    CAST(0 AS DECIMAL(14,4)) AS LOJAL_WARTOSC,
                    CAST(0 AS TINYINT) AS MP,
                    CAST(0 AS TINYINT) AS PRG_LOJAL,
                    CAST(0 AS DECIMAL(16,2)) AS PRG_LOJAL_KWOTA,
                    CAST(0 AS INT) AS DNI_PO_TERMINIE,
                    CAST(0 AS TINYINT) AS PODLEGA_PROMOCJI,
                    CAST(0 AS TINYINT) AS WEWNETRZNY,
                    CAST(0 AS TINYINT) AS OPERATOR_PLATNOSCI,
                    CAST(0 AS TINYINT) AS ZGODA_NA_FAKTURY_ELEKTRONICZNE,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FORMY_DOSTAWY_DOM,
                    CAST(0 AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY_DOM,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST('' AS VARCHAR(30)) AS NR_AKCYZOWY,
                    CAST(0 AS TINYINT) AS AKCYZA_ZWOLNIONY,
                    CAST(ISNULL(NULLIF(Knt_Waluta, ''), 'PLN') AS VARCHAR(3)) AS DOM_SYM_WAL,
                    CAST(IIF(Knt_Finalny = 1, 0, 1) AS TINYINT) AS VAT_CZYNNY,
                    CAST(0 AS TINYINT) AS UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM,
                    CAST(Knt_Telefon1 AS VARCHAR(20)) AS TELEFON_FIRMOWY,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_B2B,
                    CAST(0 AS TINYINT) AS KTORY_MAIL_DO_RAPORTOW,
                    CAST(Knt_Powiat AS VARCHAR(50)) AS POWIAT,
                    CAST('' AS VARCHAR(50)) AS POWIAT_KOR,
                    CAST(0 AS INT) AS DOKUMENT_DATA_WYDANIA,
                    CAST('' AS VARCHAR(30)) AS ID_ALLEGRO,
                    CAST('' AS VARCHAR(50)) AS LOGIN_ALLEGRO,
                    CAST(0 AS NUMERIC(18,0)) AS ID_KONTRAHENTA_JST,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU_FIRMY,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_KONTRAHENT,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(GETDATE() AS DATE)) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS PP_PREFEROWANA,
                    CAST('' AS VARCHAR(6)) AS ZAKUP_WG_CEN,
                    CAST('' AS VARCHAR(255)) AS RODZAJ_TRANSAKCJI_HANDLOWEJ,
                    CAST(0 AS TINYINT) AS PLATNIK_CUKROWY,
                    CAST('' AS VARCHAR(20)) AS NR_EORI,
                    CAST(0 AS TINYINT) AS GRUPA_VAT,
                    CAST(0 AS TINYINT) AS KOSZTOWY,
                    CAST('' AS VARCHAR(50)) AS IDENTYFIKATOR_KSEF,
                    CAST(0 AS TINYINT) AS PRODUCENT,
                    CAST(0 AS TINYINT) AS IMPORTER
                FROM 
                    CDN.Kontrahenci
                LEFT JOIN CDN.FormyPlatnosci ON FPl_FPlId = Knt_FplID
                LEFT JOIN 
                (
                    SELECT Knt_Grupa AS GRUPA, ROW_NUMBER() OVER (ORDER BY Knt_Grupa) AS ID_GRUPY
                    FROM CDN.Kontrahenci
                    WHERE ISNULL(Knt_Grupa, '') <> ''
                    GROUP BY Knt_Grupa
                ) AS GRUPY ON GRUPY.GRUPA = Knt_Grupa
                WHERE 
                    (
                        (
                            (
                                YEAR(@CustomersTransactionsFromlDate) = 1900
                                OR EXISTS
                                (
                                    SELECT 1
                                    FROM CDN.TraNag
                                    WHERE TrN_PodmiotTyp = 1 AND TrN_PodID = Knt_KntId
                                        AND TrN_DataDok BETWEEN @CustomersTransactionsFromlDate AND GETDATE()
                                )
                            )
                            AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Knt_Nip, '') <> '')
                            AND (@SkipInactiveContractors = 0 OR Knt_Nieaktywny = 0)
                        )
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.BnkZdarzenia
                            WHERE BZd_PodmiotTyp = 1 AND BZd_PodmiotID = Knt_KntId
                                AND BZd_Rozliczono < 2
                        )
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraNag
                            WHERE TrN_TypDokumentu IN (308, 309) AND TrN_PodmiotTyp = 1 AND TrN_PodID = Knt_KntId
                                AND TrN_Anulowany = 0 AND TrN_Stan < 2
                        )
                    );";

        /// <summary>
        /// Columns are read by alias, so their order here need not follow the SELECT list. Each
        /// getter must still suit the type the query casts to: GetDecimal for NUMERIC and DECIMAL,
        /// GetByte for TINYINT, GetInt for INT, GetGuid for UNIQUEIDENTIFIER and GetString for
        /// VARCHAR, so a changed CAST needs the matching getter. NIP and REGON pass through ISNULL
        /// and become '' when NULL, while NIPL, UWAGI, MIEJSCOWOSC and PESEL do not. PLATNIK_VAT
        /// and VAT_CZYNNY are 0 only when Knt_Finalny is 1. KontrahentUE is 1 for any country code
        /// other than PL, and a blank code counts as PL.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // PRIORYTET is a SMALLINT, which has no extension getter, so it is read through
            // ReaderHelper directly.
            tableData.CreateRow()
                .AddColumn("ID_KONTRAHENTA",                   reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("ID_GRUPY",                         reader.GetDecimal("ID_GRUPY"))
                .AddColumn("ID_FIRMY",                         reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_TABELI_ODSETEK",                reader.GetDecimal("ID_TABELI_ODSETEK"))
                .AddColumn("ID_RACHUNKU",                      reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_KLASYFIKACJI",                  reader.GetDecimal("ID_KLASYFIKACJI"))
                .AddColumn("NAZWA",                            reader.GetString("NAZWA"))
                .AddColumn("SYM_KRAJU",                        reader.GetString("SYM_KRAJU"))
                .AddColumn("ID_PLATNIKA",                      reader.GetDecimal("ID_PLATNIKA"))
                .AddColumn("WOJEWODZTWO",                      reader.GetString("WOJEWODZTWO"))
                .AddColumn("NAZWA_PELNA",                      reader.GetString("NAZWA_PELNA"))
                .AddColumn("ODBIORCA",                         reader.GetByte("ODBIORCA"))
                .AddColumn("DOSTAWCA",                         reader.GetByte("DOSTAWCA"))
                .AddColumn("NIP",                              reader.GetString("NIP"))
                .AddColumn("REGON",                            reader.GetString("REGON"))
                .AddColumn("PLATNIK_VAT",                      reader.GetByte("PLATNIK_VAT"))
                .AddColumn("LIMIT_KUPIECKI",                   reader.GetDecimal("LIMIT_KUPIECKI"))
                .AddColumn("FORMA_PLATNOSCI",                  reader.GetString("FORMA_PLATNOSCI"))
                .AddColumn("TERMIN_NALEZNOSCI",                reader.GetInt("TERMIN_NALEZNOSCI"))
                .AddColumn("TERMIN_ZOBOWIAZAN",                reader.GetInt("TERMIN_ZOBOWIAZAN"))
                .AddColumn("PRIORYTET",                        ReaderHelper.GetShort(reader, "PRIORYTET"))
                .AddColumn("KOD_KRESKOWY",                     reader.GetString("KOD_KRESKOWY"))
                .AddColumn("DRUKUJ_OSTRZEZENIE",               reader.GetByte("DRUKUJ_OSTRZEZENIE"))
                .AddColumn("POKAZUJ_OSTRZEZENIE",              reader.GetByte("POKAZUJ_OSTRZEZENIE"))
                .AddColumn("OSTRZEZENIE",                      reader.GetString("OSTRZEZENIE"))
                .AddColumn("UWAGI",                            reader.GetString("UWAGI"))
                .AddColumn("KOD_KONTRAHENTA",                  reader.GetInt("KOD_KONTRAHENTA"))
                .AddColumn("KOD_POCZTOWY",                     reader.GetString("KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC",                      reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL",                      reader.GetString("ULICA_LOKAL"))
                .AddColumn("ADRES_WWW",                        reader.GetString("ADRES_WWW"))
                .AddColumn("SEMAFOR",                          reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",                      reader.GetByte("FLAGA_STANU"))
                .AddColumn("NIPL",                             reader.GetString("NIPL"))
                .AddColumn("DOS_KOD",                          reader.GetString("DOS_KOD"))
                .AddColumn("ZGODA_NA_PRZETWARZANIE",           reader.GetByte("ZGODA_NA_PRZETWARZANIE"))
                .AddColumn("KTO_WPISAL",                       reader.GetString("KTO_WPISAL"))
                .AddColumn("KTO_POPRAWIL",                     reader.GetString("KTO_POPRAWIL"))
                .AddColumn("DOMYSLNY_RABAT",                   reader.GetDecimal("DOMYSLNY_RABAT"))
                .AddColumn("ADRES_EMAIL",                      reader.GetString("ADRES_EMAIL"))
                .AddColumn("ID_HANDLOWCA",                     reader.GetDecimal("ID_HANDLOWCA"))
                .AddColumn("WYROZNIK",                         reader.GetString("WYROZNIK"))
                .AddColumn("POLE1",                            reader.GetString("POLE1"))
                .AddColumn("POLE2",                            reader.GetString("POLE2"))
                .AddColumn("POLE3",                            reader.GetString("POLE3"))
                .AddColumn("POLE4",                            reader.GetString("POLE4"))
                .AddColumn("POLE5",                            reader.GetString("POLE5"))
                .AddColumn("POLE6",                            reader.GetString("POLE6"))
                .AddColumn("POLE7",                            reader.GetString("POLE7"))
                .AddColumn("POLE8",                            reader.GetString("POLE8"))
                .AddColumn("POLE9",                            reader.GetString("POLE9"))
                .AddColumn("POLE10",                           reader.GetString("POLE10"))
                .AddColumn("KontrahentUE",                     reader.GetByte("KontrahentUE"))
                .AddColumn("KLUCZ",                            reader.GetString("KLUCZ"))
                .AddColumn("SYM_KRAJU_KOR",                    reader.GetString("SYM_KRAJU_KOR"))
                .AddColumn("KOD_POCZTOWY_KOR",                 reader.GetString("KOD_POCZTOWY_KOR"))
                .AddColumn("MIEJSCOWOSC_KOR",                  reader.GetString("MIEJSCOWOSC_KOR"))
                .AddColumn("ULICA_LOKAL_KOR",                  reader.GetString("ULICA_LOKAL_KOR"))
                .AddColumn("WOJEWODZTWO_KOR",                  reader.GetString("WOJEWODZTWO_KOR"))
                .AddColumn("PESEL",                            reader.GetString("PESEL"))
                .AddColumn("DOKUMENT_TOZSAMOSCI_NAZWA",        reader.GetString("DOKUMENT_TOZSAMOSCI_NAZWA"))
                .AddColumn("DOKUMENT_TOZSAMOSCI_NUMER",        reader.GetString("DOKUMENT_TOZSAMOSCI_NUMER"))
                .AddColumn("DOKUMENT_WYDANY_PRZEZ",            reader.GetString("DOKUMENT_WYDANY_PRZEZ"))
                .AddColumn("RAKS_KOD_KONTRAHENTA",             reader.GetString("RAKS_KOD_KONTRAHENTA"))
                .AddColumn("BLOKOWANIE",                       reader.GetByte("BLOKOWANIE"))
                .AddColumn("KP_ID_Zdarzenia",                  reader.GetDecimal("KP_ID_Zdarzenia"))
                .AddColumn("Incydentalny",                     reader.GetByte("Incydentalny"))
                .AddColumn("ZABLOKOWANY",                      reader.GetByte("ZABLOKOWANY"))
                .AddColumn("AUTOFISKALIZACJA",                 reader.GetByte("AUTOFISKALIZACJA"))
                .AddColumn("ZBIORCZE_PLATNOSCI",               reader.GetByte("ZBIORCZE_PLATNOSCI"))
                .AddColumn("LOJAL_PKT",                        reader.GetDecimal("LOJAL_PKT"))
                .AddColumn("LOJAL_WARTOSC",                    reader.GetDecimal("LOJAL_WARTOSC"))
                .AddColumn("MP",                               reader.GetByte("MP"))
                .AddColumn("PRG_LOJAL",                        reader.GetByte("PRG_LOJAL"))
                .AddColumn("PRG_LOJAL_KWOTA",                  reader.GetDecimal("PRG_LOJAL_KWOTA"))
                .AddColumn("DNI_PO_TERMINIE",                  reader.GetInt("DNI_PO_TERMINIE"))
                .AddColumn("PODLEGA_PROMOCJI",                 reader.GetByte("PODLEGA_PROMOCJI"))
                .AddColumn("WEWNETRZNY",                       reader.GetByte("WEWNETRZNY"))
                .AddColumn("OPERATOR_PLATNOSCI",               reader.GetByte("OPERATOR_PLATNOSCI"))
                .AddColumn("ZGODA_NA_FAKTURY_ELEKTRONICZNE",   reader.GetByte("ZGODA_NA_FAKTURY_ELEKTRONICZNE"))
                .AddColumn("ID_FORMY_DOSTAWY_DOM",             reader.GetDecimal("ID_FORMY_DOSTAWY_DOM"))
                .AddColumn("ID_MIEJSCA_DOSTAWY_DOM",           reader.GetDecimal("ID_MIEJSCA_DOSTAWY_DOM"))
                .AddColumn("ID_ETYKIETY",                      reader.GetDecimal("ID_ETYKIETY"))
                .AddColumn("NR_AKCYZOWY",                      reader.GetString("NR_AKCYZOWY"))
                .AddColumn("AKCYZA_ZWOLNIONY",                 reader.GetByte("AKCYZA_ZWOLNIONY"))
                .AddColumn("DOM_SYM_WAL",                      reader.GetString("DOM_SYM_WAL"))
                .AddColumn("VAT_CZYNNY",                       reader.GetByte("VAT_CZYNNY"))
                .AddColumn("UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM", reader.GetByte("UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM"))
                .AddColumn("TELEFON_FIRMOWY",                  reader.GetString("TELEFON_FIRMOWY"))
                .AddColumn("DOSTEPNY_W_B2B",                   reader.GetByte("DOSTEPNY_W_B2B"))
                .AddColumn("KTORY_MAIL_DO_RAPORTOW",           reader.GetByte("KTORY_MAIL_DO_RAPORTOW"))
                .AddColumn("POWIAT",                           reader.GetString("POWIAT"))
                .AddColumn("POWIAT_KOR",                       reader.GetString("POWIAT_KOR"))
                .AddColumn("ID_ALLEGRO",                       reader.GetString("ID_ALLEGRO"))
                .AddColumn("LOGIN_ALLEGRO",                    reader.GetString("LOGIN_ALLEGRO"))
                .AddColumn("ID_KONTRAHENTA_JST",               reader.GetDecimal("ID_KONTRAHENTA_JST"))
                .AddColumn("ID_RACHUNKU_FIRMY",                reader.GetDecimal("ID_RACHUNKU_FIRMY"))
                .AddColumn("GUID_RODO_KONTRAHENT",             reader.GetGuid("GUID_RODO_KONTRAHENT"))
                .AddColumn("RODO_DATA",                        reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",              reader.GetByte("RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_PREFEROWANA",                   reader.GetByte("PP_PREFEROWANA"))
                .AddColumn("ZAKUP_WG_CEN",                     reader.GetString("ZAKUP_WG_CEN"))
                .AddColumn("RODZAJ_TRANSAKCJI_HANDLOWEJ",      reader.GetString("RODZAJ_TRANSAKCJI_HANDLOWEJ"))
                .AddColumn("PLATNIK_CUKROWY",                  reader.GetByte("PLATNIK_CUKROWY"))
                .AddColumn("NR_EORI",                          reader.GetString("NR_EORI"))
                .AddColumn("GRUPA_VAT",                        reader.GetByte("GRUPA_VAT"))
                .AddColumn("KOSZTOWY",                         reader.GetByte("KOSZTOWY"))
                .AddColumn("IDENTYFIKATOR_KSEF",               reader.GetString("IDENTYFIKATOR_KSEF"))
                .AddColumn("PRODUCENT",                        reader.GetByte("PRODUCENT"))
                .AddColumn("IMPORTER",                         reader.GetByte("IMPORTER"))
                .AddColumn("DOKUMENT_DATA_WYDANIA",            reader.GetInt("DOKUMENT_DATA_WYDANIA"))
                .Insert();

            // Returns the TableData it received rather than a new object, so whatever this call
            // added stays with the caller's instance.
            return tableData;
        }
    }
}
