/*
 * Builds one KONTRAHENT row for each contractor in the KONTRAHENCI set. SelectSql first resolves
 * the $ settings and the company ID into variables, then filters HM.KH. It joins the payment form
 * from HM.FP with a LEFT JOIN and takes at most one correspondence address through OUTER APPLY, so
 * neither a missing payment form nor a missing TYP 1 address drops a contractor. MapRow copies the
 * reader's current record into the given TableData by alias. Most columns are constants; the rest
 * come from the contractor row, the payment form, that address, or the company row whose ENDDATE
 * is 9999-12-31.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the KONTRAHENT table: the contractors of HM.KH that pass the import
    /// settings, with the main address from the contractor row and the correspondence address from
    /// HM.KHAD (TYP 1).
    /// </summary>
    public class Kontrahent : ISqlTableDefinition
    {
        /// <summary>
        /// In KONTRAHENCI the three setting tests are ANDed inside one parenthesis and the two
        /// EXISTS tests are ORed outside it, which is what lets them override the settings. DK.DATA
        /// is converted with style 104 (dd.mm.yyyy); a value that does not convert is NULL, fails
        /// both date bounds and does not count. Settlement: RAZEM -500 with 200 settled gives 500 -
        /// 200 = 300 &gt; 0, so the contractor is kept; with 500 settled the difference is 0 and
        /// that document does not keep it. Order line: ILOSC 10 with 4 realised gives 6 &gt; 0, so
        /// the contractor is kept.
        /// </summary>
        public string Name => "KONTRAHENT";

        /// <summary>
        /// KONTRAHENCI keeps a contractor that passes $SkipInactiveContractors and
        /// $SkipContractorsWithoutTaxId and, when $CustomersTransactionsFromlDate is set, has a
        /// trade document (HM.DK) dated from that day to today. A contractor with an open
        /// settlement (a posted sale or purchase document not paid in full) or an order line left
        /// to realise is kept whatever the settings say. The $ tokens are pasted as text; a date
        /// that does not parse counts as no date, and only 'true' turns a switch on. A contractor
        /// with a NIP counts as an active VAT payer; the source does not split contractors into
        /// buyers and suppliers, so both flags are 1. POLE10 keeps the source ID for the export.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                WITH KONTRAHENCI AS
                (
                    SELECT KH.*
                    FROM HM.KH AS KH
                    WHERE
                    (
                        (@SkipInactiveContractors = 0 OR KH.AKTYWNY = 1)
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(KH.NIP, '') <> '')
                        AND
                        (
                            YEAR(@CustomersTransactionsFromlDate) = 1900
                            OR EXISTS
                            (
                                SELECT 1
                                FROM HM.DK
                                WHERE DK.KHID = KH.ID
                                  AND TRY_CAST(TRY_CONVERT(DATE, DK.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                  AND TRY_CAST(TRY_CONVERT(DATE, DK.DATA, 104) AS DATE) >= @CustomersTransactionsFromlDate
                            )
                        )
                    )
                    OR EXISTS
                    (
                        SELECT 1
                        FROM HM.DK
                        JOIN HM.TR ON TR.OWNER_ID = DK.ID AND TR.TYP = 1
                        WHERE DK.KHID = KH.ID AND DK.BUFOR <> 1 AND DK.TYP IN (203, 1)
                          AND ABS(DK.RAZEM) - ISNULL((SELECT SUM(OP.ILOSC_ROZL) FROM HM.OP WHERE OP.ID_TRANSAKCJI = TR.ID), 0) > 0
                    )
                    OR EXISTS
                    (
                        SELECT 1
                        FROM HM.ZP
                        JOIN HM.ZO ON ZO.ID = ZP.SUPER
                        JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                        JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                        WHERE ZO.KHID = KH.ID AND ZP.IDPOZKORYG IS NULL
                          AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                          AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                    )
                )

                SELECT
                    CAST(KH.ID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TABELI_ODSETEK,
                    CAST(IIF(ISNULL(KH.NRRACHUNKU, '') <> '', KH.ID, 0) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(KH.GRUPA AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(IIF(LTRIM(RTRIM(ISNULL(KH.NAZWA, ''))) = '', LTRIM(RTRIM(KH.KOD)), LTRIM(RTRIM(KH.NAZWA))) AS VARCHAR(50)) AS NAZWA,
                    CAST(ISNULL(NULLIF(KH.KRAJ, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(KH.ID AS NUMERIC(18,0)) AS ID_PLATNIKA,
                    CAST('' AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(LTRIM(RTRIM(KH.NAZWA)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(1 AS TINYINT) AS ODBIORCA,
                    CAST(1 AS TINYINT) AS DOSTAWCA,
                    CAST(ISNULL(KH.NIP, '') AS VARCHAR(30)) AS NIP,
                    CAST(ISNULL(KH.REGON, '') AS VARCHAR(20)) AS REGON,
                    CAST(IIF(ISNULL(KH.NIP, '') <> '', 1, 0) AS TINYINT) AS PLATNIK_VAT,
                    CAST(0 AS DECIMAL(14,4)) AS LIMIT_KUPIECKI,
                    CAST(ISNULL(FP.NAZWA, 'Gotówka') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(ISNULL(FP.TERMIN, 0) AS INT) AS TERMIN_NALEZNOSCI,
                    CAST(ISNULL(FP.TERMIN, 0) AS INT) AS TERMIN_ZOBOWIAZAN,
                    CAST(2 AS SMALLINT) AS PRIORYTET,
                    CAST('' AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(0 AS TINYINT) AS DRUKUJ_OSTRZEZENIE,
                    CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                    CAST('' AS VARCHAR(1000)) AS OSTRZEZENIE,
                    CAST(NULL AS VARCHAR(1000)) AS UWAGI,
                    CAST(NULL AS INT) AS KOD_KONTRAHENTA,
                    CAST(ISNULL(KH.KODPOCZ, '') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(KH.MIEJSCOWOSC AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(KH.ULICA, ' ', KH.NRDOMU, IIF(ISNULL(KH.NRLOKALU, '') <> '', '/' + KH.NRLOKALU, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(KH.WWW AS VARCHAR(50)) AS ADRES_WWW,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(KH.NIP AS VARCHAR(30)) AS NIPL,
                    CAST('' AS VARCHAR(5)) AS DOS_KOD,
                    CAST(0 AS TINYINT) AS ZGODA_NA_PRZETWARZANIE,
                    CAST('' AS VARCHAR(50)) AS KTO_WPISAL,
                    CAST('' AS VARCHAR(50)) AS KTO_POPRAWIL,
                    CAST(0 AS NUMERIC(6,2)) AS DOMYSLNY_RABAT,
                    CAST(LTRIM(RTRIM(KH.EMAIL)) AS VARCHAR(255)) AS ADRES_EMAIL,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_HANDLOWCA,
                    CAST(KH.KOD AS VARCHAR(50)) AS WYROZNIK,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST(KH.ID AS VARCHAR(100)) AS POLE10,
                    CAST(IIF(ISNULL(NULLIF(KH.KRAJ, ''), 'PL') <> 'PL', 1, 0) AS TINYINT) AS KontrahentUE,
                    CAST(LTRIM(RTRIM(CONCAT(KH.KOD, ' ', KH.NAZWA, ' ', KH.MIEJSCOWOSC, ' ', KH.ULICA, ' ', KH.NRDOMU))) AS VARCHAR(200)) AS KLUCZ,
                    CAST(NULLIF(KOR.KRAJ, '') AS VARCHAR(3)) AS SYM_KRAJU_KOR,
                    CAST(KOR.KODPOCZ AS VARCHAR(20)) AS KOD_POCZTOWY_KOR,
                    CAST(KOR.MIEJSCOWOSC AS VARCHAR(50)) AS MIEJSCOWOSC_KOR,
                    CAST(LTRIM(RTRIM(CONCAT(KOR.ULICA, ' ', KOR.NRDOMU, IIF(ISNULL(KOR.NRLOKALU, '') <> '', '/' + KOR.NRLOKALU, '')))) AS VARCHAR(50)) AS ULICA_LOKAL_KOR,
                    CAST('' AS VARCHAR(30)) AS WOJEWODZTWO_KOR,
                    CAST(KH.PESEL AS VARCHAR(20)) AS PESEL,
                    CAST('' AS VARCHAR(50)) AS DOKUMENT_TOZSAMOSCI_NAZWA,
                    CAST(NULL AS VARCHAR(30)) AS DOKUMENT_TOZSAMOSCI_NUMER,
                    CAST(NULL AS VARCHAR(100)) AS DOKUMENT_WYDANY_PRZEZ,
                    CAST('' AS VARCHAR(70)) AS RAKS_KOD_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS BLOKOWANIE,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_Zdarzenia,
                    CAST(0 AS TINYINT) AS Incydentalny,
                    CAST(IIF(KH.AKTYWNY = 1, 0, 1) AS TINYINT) AS ZABLOKOWANY,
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
                    CAST('PLN' AS VARCHAR(3)) AS DOM_SYM_WAL,
                    CAST(IIF(ISNULL(KH.NIP, '') <> '', 1, 0) AS TINYINT) AS VAT_CZYNNY,
                    CAST(0 AS TINYINT) AS UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM,
                    CAST(KH.TELEFON AS VARCHAR(20)) AS TELEFON_FIRMOWY,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_B2B,
                    CAST(0 AS TINYINT) AS KTORY_MAIL_DO_RAPORTOW,
                    CAST(NULL AS VARCHAR(50)) AS POWIAT,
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
                FROM KONTRAHENCI AS KH
                LEFT JOIN HM.FP AS FP ON FP.ID = KH.FPID
                OUTER APPLY
                (
                    SELECT TOP 1 AD.*
                    FROM HM.KHAD AS AD
                    WHERE AD.KHID = KH.ID AND AD.TYP = 1
                    ORDER BY AD.ID
                ) AS KOR;";

        /// <summary>
        /// Adds one target row per reader record. The column names must match the aliases in
        /// SelectSql exactly, since each value is read by name.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Reader calls follow the CAST types in SelectSql: NUMERIC and DECIMAL via GetDecimal,
            // VARCHAR via GetString, TINYINT via GetByte, INT via GetInt, SMALLINT (PRIORYTET) via
            // GetShort and UNIQUEIDENTIFIER via GetGuid. A blank NAZWA with KOD ' K01 ' gives
            // NAZWA 'K01'. ULICA 'Polna', NRDOMU '5' and NRLOKALU '3' give ULICA_LOKAL 'Polna
            // 5/3', or 'Polna 5' without NRLOKALU. An empty or NULL KRAJ becomes 'PL' with
            // KontrahentUE 0, while 'DE' gives 1. With no TYP 1 address, SYM_KRAJU_KOR,
            // KOD_POCZTOWY_KOR and MIEJSCOWOSC_KOR are NULL, and ULICA_LOKAL_KOR is '' after
            // CONCAT and trimming. An AKTYWNY other than 1, including NULL, gives ZABLOKOWANY 1.
            tableData
                .CreateRow()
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
                .AddColumn("DOKUMENT_DATA_WYDANIA", ReaderHelper.GetInt(reader, "DOKUMENT_DATA_WYDANIA"))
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
                .Insert();

            // Returns the same TableData object it received rather than a new one, so the caller
            // keeps using the instance it passed in.
            return tableData;
        }
    }
}
