/*
 * Reads contractor records from the source database with a single T-SQL query and turns each
 * result row into a KONTRAHENT row of a TableData. SelectSql reads three placeholder tokens: a
 * start date and two true/false switches. It joins each contractor to its main and correspondence
 * addresses, countries, provinces and payment form. Target columns with no source field get
 * constants of the right SQL type. MapRow then copies the reader's current row into a new row,
 * fetching each value by its alias, and inserts it. The query and the mapper are tied together
 * only by alias names and SQL types, so a column added, renamed or retyped in one must change in
 * the other too.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent;

public class Kontrahent : ISqlTableDefinition
{
    /// <summary>
    /// Fixed target table name exposed through ISqlTableDefinition; the column names added in
    /// MapRow are the ones this table receives.
    /// </summary>
    public string Name => "KONTRAHENT";


    /// <summary>
    /// The $ tokens are read as text. If the date token is not a valid date, the start date keeps
    /// its year-1900 default. Each switch is 1 only when its text is true in any letter case. A
    /// contractor needs an address of type 1, and it repeats once per extra type-1 or type-2
    /// address. It is kept if any of these holds: no start date is set and both switches pass; or
    /// it has a document issued between the start date and today and both switches pass; or its
    /// main address has a non-zero finance entry of the listed types; or it has a document of the
    /// listed types and statuses with linked item rows. The last two ignore both switches.
    /// </summary>
    public string SelectSql => @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

			    DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT
                    CAST(kh_Id AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TABELI_ODSETEK,
                    CAST(ISNULL((SELECT TOP 1 rb_Id FROM rb__RachBankowy WHERE rb_IdObiektu = kh_Id AND rb_TypObiektu = 1 AND  rb_Podstawowy = 1), 0) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(kh_IdGrupa AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(IIF(LTRIM(RTRIM(ADR_GLOWNY.adr_nazwa)) = '', LTRIM(RTRIM(kh_Symbol)), LTRIM(RTRIM(ADR_GLOWNY.adr_nazwa))) AS VARCHAR(50)) AS NAZWA,
                    CAST(ADR_PANSTWO_GLOWNY.pa_KodPanstwaISO AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(kh_Id AS NUMERIC(18,0)) AS ID_PLATNIKA,
                    CAST(ISNULL(ADR_WOJ_GLOWNY.woj_Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(LTRIM(RTRIM(LTRIM(RTRIM(ADR_GLOWNY.adr_Nazwa)) + ' ' + LTRIM(RTRIM(ADR_GLOWNY.adr_Kod)))) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(IIF(kh_Rodzaj IN (0, 2), 1 , 0) AS TINYINT) AS ODBIORCA,
                    CAST(IIF(kh_Rodzaj IN (0, 1), 1 , 0) AS TINYINT) AS DOSTAWCA,
                    CAST(ISNULL(ADR_GLOWNY.adr_NIP,'') AS VARCHAR(30)) AS NIP,
                    CAST(ISNULL(kh_REGON,'') AS VARCHAR(20)) AS REGON,
                    CAST(ISNULL(kh_CzynnyPodatnikVAT,0) AS TINYINT) AS PLATNIK_VAT,
                    CAST(ISNULL(kh_MaxWartKred,0) AS DECIMAL(14,4)) AS LIMIT_KUPIECKI,
                    CAST(ISNULL(CASE
                                WHEN kh_ProcKarta  > kh_ProcKredyt AND kh_ProcKarta  > kh_ProcGotowka THEN 'Przelew'
                                WHEN kh_ProcKredyt > kh_ProcKarta  AND kh_ProcKredyt > kh_ProcGotowka THEN 'Kredyt'
                                WHEN kh_ProcGotowka > kh_ProcKarta AND kh_ProcGotowka > kh_ProcKredyt THEN 'Gotówka'
                                ELSE 'Gotówka'
                    END, 'Gotówka') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(ISNULL(fp_Termin,0) AS INT) AS TERMIN_NALEZNOSCI,
                    CAST(ISNULL(fp_Termin,0) AS INT) AS TERMIN_ZOBOWIAZAN,
                    CAST(2 AS SMALLINT) AS PRIORYTET,
                    CAST(LTRIM(RTRIM('')) AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(0 AS TINYINT) AS DRUKUJ_OSTRZEZENIE,
                    CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                    CAST('' AS VARCHAR(1000)) AS OSTRZEZENIE,
                    CAST(kh_Uwagi AS VARCHAR(1000)) AS UWAGI,
                    CAST(NULL AS INT) AS KOD_KONTRAHENTA,
                    CAST(ISNULL(ADR_GLOWNY.adr_Kod,'') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(ADR_GLOWNY.adr_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(CONCAT(LTRIM(RTRIM(ADR_GLOWNY.adr_Ulica)), ' ', IIF(LTRIM(RTRIM(ADR_GLOWNY.adr_NrDomu)) <> '', LTRIM(RTRIM(ADR_GLOWNY.adr_NrDomu)),''), IIF(LTRIM(RTRIM(ADR_GLOWNY.adr_NrLokalu)) <> '', ', '+LTRIM(RTRIM(ADR_GLOWNY.adr_NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(kh_WWW AS VARCHAR(50)) AS ADRES_WWW,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(ADR_GLOWNY.adr_NIP AS VARCHAR(30)) AS NIPL,
                    CAST('' AS VARCHAR(5)) AS DOS_KOD,
                    CAST(0 AS TINYINT) AS ZGODA_NA_PRZETWARZANIE,
                    CAST(CONCAT('', ' ', CONVERT(VARCHAR, '', 120)) AS VARCHAR(50)) AS KTO_WPISAL,
                    CAST(CONCAT('', ' ', CONVERT(VARCHAR, '', 120)) AS VARCHAR(50)) AS KTO_POPRAWIL,
                    CAST(0 AS NUMERIC(6,2)) AS DOMYSLNY_RABAT,
                    CAST(LTRIM(RTRIM(kh_EMail)) AS VARCHAR(255)) AS ADRES_EMAIL,
                    CAST(kh_IdOpiekun AS NUMERIC(18,0)) AS ID_HANDLOWCA,
                    CAST(kh_Symbol AS VARCHAR(50)) AS WYROZNIK,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST(kh_Id AS VARCHAR(100)) AS POLE10,
                    CAST(
                        CASE 
                            WHEN ADR_GLOWNY.adr_IdPanstwo <> 1 THEN 1  
                            ELSE 0 
                        END AS TINYINT
                    ) AS KontrahentUE,
                    CAST(LTRIM(RTRIM(CONCAT(kh_Symbol, ' ', ADR_GLOWNY.adr_Nazwa, ' ', ADR_GLOWNY.adr_Miejscowosc, ' ', LTRIM(RTRIM(ADR_GLOWNY.adr_Ulica)), ' ', IIF(LTRIM(RTRIM(ADR_GLOWNY.adr_NrDomu)) <> '', LTRIM(RTRIM(ADR_GLOWNY.adr_NrDomu)),''), IIF(LTRIM(RTRIM(ADR_GLOWNY.adr_NrLokalu)) <> '', ', '+LTRIM(RTRIM(ADR_GLOWNY.adr_NrLokalu)),'')))) AS VARCHAR(200)) AS KLUCZ,
                    CAST(ADR_PANSTWO_KOR.pa_KodPanstwaISO AS VARCHAR(3)) AS SYM_KRAJU_KOR,
                    CAST(ADR_KOR.adr_Kod AS VARCHAR(20)) AS KOD_POCZTOWY_KOR,
                    CAST(ADR_KOR.adr_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC_KOR,
                    CAST(CONCAT(LTRIM(RTRIM(ADR_KOR.adr_Ulica)), ' ', IIF(LTRIM(RTRIM(ADR_KOR.adr_NrDomu)) <> '', LTRIM(RTRIM(ADR_KOR.adr_NrDomu)),''), IIF(LTRIM(RTRIM(ADR_KOR.adr_NrLokalu)) <> '', ', '+LTRIM(RTRIM(ADR_KOR.adr_NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL_KOR,                        
                    CAST(ISNULL(ADR_WOJ_KOR.woj_Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO_KOR,
                    CAST(kh_PESEL AS VARCHAR(20)) AS PESEL,
                    CAST('' AS VARCHAR(50)) AS DOKUMENT_TOZSAMOSCI_NAZWA,
                    CAST(kh_NrDowodu AS VARCHAR(30)) AS DOKUMENT_TOZSAMOSCI_NUMER,
                    CAST(kh_OrganWyd AS VARCHAR(100)) AS DOKUMENT_WYDANY_PRZEZ,
                    CAST('' AS VARCHAR(70)) AS RAKS_KOD_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS BLOKOWANIE,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_Zdarzenia,
                    CAST(0 AS TINYINT) AS Incydentalny,
                    CAST(kh_Zablokowany AS TINYINT) AS ZABLOKOWANY,
                    CAST(0 AS TINYINT) AS AUTOFISKALIZACJA,
                    CAST(0 AS TINYINT) AS ZBIORCZE_PLATNOSCI,
                    CAST(0 AS DECIMAL(16,2)) AS LOJAL_PKT,
                    CAST(0 AS DECIMAL(14,4)) AS LOJAL_WARTOSC,
                    CAST(0 AS TINYINT) AS MP,
                    CAST(0 AS TINYINT) AS PRG_LOJAL,
                    CAST(0 AS DECIMAL(16,2)) AS PRG_LOJAL_KWOTA,
                    CAST(kh_MaxDniSp AS INT) AS DNI_PO_TERMINIE,
                    CAST(0 AS TINYINT) AS PODLEGA_PROMOCJI,
                    CAST(0 AS TINYINT) AS WEWNETRZNY,
                    CAST(0 AS TINYINT) AS OPERATOR_PLATNOSCI,
                    CAST(kh_EFakturyZgoda AS TINYINT) AS ZGODA_NA_FAKTURY_ELEKTRONICZNE,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FORMY_DOSTAWY_DOM,
                    CAST(0 AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY_DOM,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST('' AS VARCHAR(30)) AS NR_AKCYZOWY,
                    CAST(IIF(kh_Akcyza = 2, 1, 0) AS TINYINT) AS AKCYZA_ZWOLNIONY,
                    CAST(kh_DomyslnaWaluta AS VARCHAR(3)) AS DOM_SYM_WAL,
                    CAST(kh_CzynnyPodatnikVAT AS TINYINT) AS VAT_CZYNNY,
                    CAST(0 AS TINYINT) AS UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM,
                    CAST(ADR_GLOWNY.adr_Telefon AS VARCHAR(20)) AS TELEFON_FIRMOWY,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_B2B,
                    CAST(0 AS TINYINT) AS KTORY_MAIL_DO_RAPORTOW,
                    CAST(ADR_GLOWNY.adr_Powiat AS VARCHAR(50)) AS POWIAT,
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
                    CAST(kh_PodatekCukrowyNaliczaj AS TINYINT) AS PLATNIK_CUKROWY,
                    CAST('' AS VARCHAR(20)) AS NR_EORI,
                    CAST(0 AS TINYINT) AS GRUPA_VAT,
                    CAST(0 AS TINYINT) AS KOSZTOWY,
                    CAST('' AS VARCHAR(50)) AS IDENTYFIKATOR_KSEF,
                    CAST(0 AS TINYINT) AS PRODUCENT,
                    CAST(0 AS TINYINT) AS IMPORTER
                FROM dbo.kh__Kontrahent
                JOIN dbo.adr__Ewid AS ADR_GLOWNY ON kh_Id = ADR_GLOWNY.adr_IdObiektu and adr_TypAdresu IN (1)
                LEFT JOIN dbo.sl_Panstwo AS ADR_PANSTWO_GLOWNY ON ADR_GLOWNY.adr_IdPanstwo = ADR_PANSTWO_GLOWNY.pa_Id
                LEFT JOIN dbo.sl_Wojewodztwo AS ADR_WOJ_GLOWNY ON ADR_GLOWNY.adr_IdWojewodztwo = ADR_WOJ_GLOWNY.woj_Id
                LEFT JOIN dbo.adr__Ewid AS ADR_KOR ON kh_Id = ADR_KOR.adr_IdObiektu and ADR_KOR.adr_TypAdresu IN (2)
                LEFT JOIN dbo.sl_Panstwo AS ADR_PANSTWO_KOR ON ADR_KOR.adr_IdPanstwo = ADR_PANSTWO_KOR.pa_Id
                LEFT JOIN dbo.sl_Wojewodztwo AS ADR_WOJ_KOR ON ADR_KOR.adr_IdWojewodztwo = ADR_WOJ_KOR.woj_Id
                LEFT JOIN dbo.sl_FormaPlatnosci ON kh_IdFormaP = fp_Id
                WHERE
                (
                    (
                        YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(ADR_GLOWNY.adr_NIP,'') <> '')
                        AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                    )
                    OR
                    (
                        EXISTS
                        (
                            SELECT 1
                            FROM dok__Dokument
                            WHERE (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
                                AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                        )
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(ADR_GLOWNY.adr_NIP,'') <> '')
                        AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                    )
                    OR  
                    EXISTS 
                    (
                        SELECT 1
                        FROM dbo.nz__Finanse
                        WHERE nzf_IdAdresu = ADR_GLOWNY.adr_Id AND nzf_TypObiektu = 1
                        AND nzf_Typ in (39, 40)
                        AND nzf_Wartosc <> 0
                        AND nzf_IdAdresu = ADR_GLOWNY.adr_Id
                    )  
                )
                OR
                EXISTS
                (
                    SELECT 1 
                    FROM dok__Dokument
                    JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                    WHERE dok_Typ IN (15, 16) 
                            AND
                            dok_Status IN (5,6)
                            AND 
                            (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
                )";

    /// <summary>
    /// Copies the reader's current row into a new row of tableData and returns that same instance.
    /// The reader is never advanced here, so moving to each record is left to the caller. Each
    /// value is fetched by its SELECT alias with the getter that matches that alias's SQL cast:
    /// NUMERIC uses GetDecimal, TINYINT uses GetByte, SMALLINT uses GetShort, INT uses GetInt,
    /// VARCHAR uses GetString and UNIQUEIDENTIFIER uses GetGuid. The VARCHAR casts already cut text
    /// to the stated length, for example NAZWA to 50 characters and KLUCZ to 200.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Values traced through the query. FORMA_PLATNOSCI is Przelew for card 50, credit 30, cash
        // 20, while a tie such as 40, 40, 20 falls to Gotówka. kh_Rodzaj 0 sets both ODBIORCA and
        // DOSTAWCA, 2 sets only ODBIORCA, 1 sets only DOSTAWCA, and any other value sets neither.
        // ULICA_LOKAL for street Main, house 5, flat 3 becomes Main 5, 3. NAZWA falls back to
        // kh_Symbol only when the trimmed address name is empty. KontrahentUE is 0 when the
        // country id is 1 or NULL. ID_RACHUNKU is 0 without a primary account. SEMAFOR and
        // KOD_KONTRAHENTA are always NULL. DOKUMENT_DATA_WYDANIA is added last; its place in the
        // SELECT does not matter because values are requested by name.
        tableData.CreateRow()
.AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
.AddColumn("ID_GRUPY", ReaderHelper.GetDecimal(reader, "ID_GRUPY"))
.AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
.AddColumn("ID_TABELI_ODSETEK", ReaderHelper.GetDecimal(reader, "ID_TABELI_ODSETEK"))
.AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
.AddColumn("ID_KLASYFIKACJI", ReaderHelper.GetDecimal(reader, "ID_KLASYFIKACJI"))
.AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
.AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
.AddColumn("ID_PLATNIKA", ReaderHelper.GetDecimal(reader, "ID_PLATNIKA"))
.AddColumn("WOJEWODZTWO", ReaderHelper.GetString(reader, "WOJEWODZTWO"))
.AddColumn("NAZWA_PELNA", ReaderHelper.GetString(reader, "NAZWA_PELNA"))
.AddColumn("ODBIORCA", ReaderHelper.GetByte(reader, "ODBIORCA"))
.AddColumn("DOSTAWCA", ReaderHelper.GetByte(reader, "DOSTAWCA"))
.AddColumn("NIP", ReaderHelper.GetString(reader, "NIP"))
.AddColumn("REGON", ReaderHelper.GetString(reader, "REGON"))
.AddColumn("PLATNIK_VAT", ReaderHelper.GetByte(reader, "PLATNIK_VAT"))
.AddColumn("LIMIT_KUPIECKI", ReaderHelper.GetDecimal(reader, "LIMIT_KUPIECKI"))
.AddColumn("FORMA_PLATNOSCI", ReaderHelper.GetString(reader, "FORMA_PLATNOSCI"))
.AddColumn("TERMIN_NALEZNOSCI", ReaderHelper.GetInt(reader, "TERMIN_NALEZNOSCI"))
.AddColumn("TERMIN_ZOBOWIAZAN", ReaderHelper.GetInt(reader, "TERMIN_ZOBOWIAZAN"))
.AddColumn("PRIORYTET", ReaderHelper.GetShort(reader, "PRIORYTET"))
.AddColumn("KOD_KRESKOWY", ReaderHelper.GetString(reader, "KOD_KRESKOWY"))
.AddColumn("DRUKUJ_OSTRZEZENIE", ReaderHelper.GetByte(reader, "DRUKUJ_OSTRZEZENIE"))
.AddColumn("POKAZUJ_OSTRZEZENIE", ReaderHelper.GetByte(reader, "POKAZUJ_OSTRZEZENIE"))
.AddColumn("OSTRZEZENIE", ReaderHelper.GetString(reader, "OSTRZEZENIE"))
.AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
.AddColumn("KOD_KONTRAHENTA", ReaderHelper.GetInt(reader, "KOD_KONTRAHENTA"))
.AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
.AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
.AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
.AddColumn("ADRES_WWW", ReaderHelper.GetString(reader, "ADRES_WWW"))
.AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
.AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
.AddColumn("NIPL", ReaderHelper.GetString(reader, "NIPL"))
.AddColumn("DOS_KOD", ReaderHelper.GetString(reader, "DOS_KOD"))
.AddColumn("ZGODA_NA_PRZETWARZANIE", ReaderHelper.GetByte(reader, "ZGODA_NA_PRZETWARZANIE"))
.AddColumn("KTO_WPISAL", ReaderHelper.GetString(reader, "KTO_WPISAL"))
.AddColumn("KTO_POPRAWIL", ReaderHelper.GetString(reader, "KTO_POPRAWIL"))
.AddColumn("DOMYSLNY_RABAT", ReaderHelper.GetDecimal(reader, "DOMYSLNY_RABAT"))
.AddColumn("ADRES_EMAIL", ReaderHelper.GetString(reader, "ADRES_EMAIL"))
.AddColumn("ID_HANDLOWCA", ReaderHelper.GetDecimal(reader, "ID_HANDLOWCA"))
.AddColumn("WYROZNIK", ReaderHelper.GetString(reader, "WYROZNIK"))
.AddColumn("POLE1", ReaderHelper.GetString(reader, "POLE1"))
.AddColumn("POLE2", ReaderHelper.GetString(reader, "POLE2"))
.AddColumn("POLE3", ReaderHelper.GetString(reader, "POLE3"))
.AddColumn("POLE4", ReaderHelper.GetString(reader, "POLE4"))
.AddColumn("POLE5", ReaderHelper.GetString(reader, "POLE5"))
.AddColumn("POLE6", ReaderHelper.GetString(reader, "POLE6"))
.AddColumn("POLE7", ReaderHelper.GetString(reader, "POLE7"))
.AddColumn("POLE8", ReaderHelper.GetString(reader, "POLE8"))
.AddColumn("POLE9", ReaderHelper.GetString(reader, "POLE9"))
.AddColumn("POLE10", ReaderHelper.GetString(reader, "POLE10"))
.AddColumn("KontrahentUE", ReaderHelper.GetByte(reader, "KontrahentUE"))
.AddColumn("KLUCZ", ReaderHelper.GetString(reader, "KLUCZ"))
.AddColumn("SYM_KRAJU_KOR", ReaderHelper.GetString(reader, "SYM_KRAJU_KOR"))
.AddColumn("KOD_POCZTOWY_KOR", ReaderHelper.GetString(reader, "KOD_POCZTOWY_KOR"))
.AddColumn("MIEJSCOWOSC_KOR", ReaderHelper.GetString(reader, "MIEJSCOWOSC_KOR"))
.AddColumn("ULICA_LOKAL_KOR", ReaderHelper.GetString(reader, "ULICA_LOKAL_KOR"))
.AddColumn("WOJEWODZTWO_KOR", ReaderHelper.GetString(reader, "WOJEWODZTWO_KOR"))
.AddColumn("PESEL", ReaderHelper.GetString(reader, "PESEL"))
.AddColumn("DOKUMENT_TOZSAMOSCI_NAZWA", ReaderHelper.GetString(reader, "DOKUMENT_TOZSAMOSCI_NAZWA"))
.AddColumn("DOKUMENT_TOZSAMOSCI_NUMER", ReaderHelper.GetString(reader, "DOKUMENT_TOZSAMOSCI_NUMER"))
.AddColumn("DOKUMENT_WYDANY_PRZEZ", ReaderHelper.GetString(reader, "DOKUMENT_WYDANY_PRZEZ"))
.AddColumn("RAKS_KOD_KONTRAHENTA", ReaderHelper.GetString(reader, "RAKS_KOD_KONTRAHENTA"))
.AddColumn("BLOKOWANIE", ReaderHelper.GetByte(reader, "BLOKOWANIE"))
.AddColumn("KP_ID_Zdarzenia", ReaderHelper.GetDecimal(reader, "KP_ID_Zdarzenia"))
.AddColumn("Incydentalny", ReaderHelper.GetByte(reader, "Incydentalny"))
.AddColumn("ZABLOKOWANY", ReaderHelper.GetByte(reader, "ZABLOKOWANY"))
.AddColumn("AUTOFISKALIZACJA", ReaderHelper.GetByte(reader, "AUTOFISKALIZACJA"))
.AddColumn("ZBIORCZE_PLATNOSCI", ReaderHelper.GetByte(reader, "ZBIORCZE_PLATNOSCI"))
.AddColumn("LOJAL_PKT", ReaderHelper.GetDecimal(reader, "LOJAL_PKT"))
.AddColumn("LOJAL_WARTOSC", ReaderHelper.GetDecimal(reader, "LOJAL_WARTOSC"))
.AddColumn("MP", ReaderHelper.GetByte(reader, "MP"))
.AddColumn("PRG_LOJAL", ReaderHelper.GetByte(reader, "PRG_LOJAL"))
.AddColumn("PRG_LOJAL_KWOTA", ReaderHelper.GetDecimal(reader, "PRG_LOJAL_KWOTA"))
.AddColumn("DNI_PO_TERMINIE", ReaderHelper.GetInt(reader, "DNI_PO_TERMINIE"))
.AddColumn("PODLEGA_PROMOCJI", ReaderHelper.GetByte(reader, "PODLEGA_PROMOCJI"))
.AddColumn("WEWNETRZNY", ReaderHelper.GetByte(reader, "WEWNETRZNY"))
.AddColumn("OPERATOR_PLATNOSCI", ReaderHelper.GetByte(reader, "OPERATOR_PLATNOSCI"))
.AddColumn("ZGODA_NA_FAKTURY_ELEKTRONICZNE", ReaderHelper.GetByte(reader, "ZGODA_NA_FAKTURY_ELEKTRONICZNE"))
.AddColumn("ID_FORMY_DOSTAWY_DOM", ReaderHelper.GetDecimal(reader, "ID_FORMY_DOSTAWY_DOM"))
.AddColumn("ID_MIEJSCA_DOSTAWY_DOM", ReaderHelper.GetDecimal(reader, "ID_MIEJSCA_DOSTAWY_DOM"))
.AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
.AddColumn("NR_AKCYZOWY", ReaderHelper.GetString(reader, "NR_AKCYZOWY"))
.AddColumn("AKCYZA_ZWOLNIONY", ReaderHelper.GetByte(reader, "AKCYZA_ZWOLNIONY"))
.AddColumn("DOM_SYM_WAL", ReaderHelper.GetString(reader, "DOM_SYM_WAL"))
.AddColumn("VAT_CZYNNY", ReaderHelper.GetByte(reader, "VAT_CZYNNY"))
.AddColumn("UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM", ReaderHelper.GetByte(reader, "UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM"))
.AddColumn("TELEFON_FIRMOWY", ReaderHelper.GetString(reader, "TELEFON_FIRMOWY"))
.AddColumn("DOSTEPNY_W_B2B", ReaderHelper.GetByte(reader, "DOSTEPNY_W_B2B"))
.AddColumn("KTORY_MAIL_DO_RAPORTOW", ReaderHelper.GetByte(reader, "KTORY_MAIL_DO_RAPORTOW"))
.AddColumn("POWIAT", ReaderHelper.GetString(reader, "POWIAT"))
.AddColumn("POWIAT_KOR", ReaderHelper.GetString(reader, "POWIAT_KOR"))
.AddColumn("ID_ALLEGRO", ReaderHelper.GetString(reader, "ID_ALLEGRO"))
.AddColumn("LOGIN_ALLEGRO", ReaderHelper.GetString(reader, "LOGIN_ALLEGRO"))
.AddColumn("ID_KONTRAHENTA_JST", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA_JST"))
.AddColumn("ID_RACHUNKU_FIRMY", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU_FIRMY"))
.AddColumn("GUID_RODO_KONTRAHENT", ReaderHelper.GetGuid(reader, "GUID_RODO_KONTRAHENT"))
.AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
.AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
.AddColumn("PP_PREFEROWANA", ReaderHelper.GetByte(reader, "PP_PREFEROWANA"))
.AddColumn("ZAKUP_WG_CEN", ReaderHelper.GetString(reader, "ZAKUP_WG_CEN"))
.AddColumn("RODZAJ_TRANSAKCJI_HANDLOWEJ", ReaderHelper.GetString(reader, "RODZAJ_TRANSAKCJI_HANDLOWEJ"))
.AddColumn("PLATNIK_CUKROWY", ReaderHelper.GetByte(reader, "PLATNIK_CUKROWY"))
.AddColumn("NR_EORI", ReaderHelper.GetString(reader, "NR_EORI"))
.AddColumn("GRUPA_VAT", ReaderHelper.GetByte(reader, "GRUPA_VAT"))
.AddColumn("KOSZTOWY", ReaderHelper.GetByte(reader, "KOSZTOWY"))
.AddColumn("IDENTYFIKATOR_KSEF", ReaderHelper.GetString(reader, "IDENTYFIKATOR_KSEF"))
.AddColumn("PRODUCENT", ReaderHelper.GetByte(reader, "PRODUCENT"))
.AddColumn("IMPORTER", ReaderHelper.GetByte(reader, "IMPORTER"))
.AddColumn("DOKUMENT_DATA_WYDANIA", ReaderHelper.GetInt(reader, "DOKUMENT_DATA_WYDANIA"))
.Insert();

        // The same TableData object passed in is handed back after Insert, so repeated calls over
        // a result set keep filling one table.
        return tableData;
    }
}
