/*
 * Reads open customer and supplier orders from the source database and turns each result row into
 * one ZAMOWIENIE row. All derivation happens in the SQL: day counts, currency amounts, priority,
 * payment form and remark texts, plus constants for columns the source lacks. MapRow only converts
 * types; it reads the aliases back with typed ReaderHelper calls and appends one row per call. The
 * query's only outside input is the $SkipOrdersWithUndefinedContractor token, the id PluginMain
 * declares as a boolean parameter. POLE10 carries the full order number, and PluginMain's
 * post-export cleanup later blanks ZAMOWIENIE.POLE10 for the company.
 */
using Microsoft.Data.SqlClient;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using Shared.DataStructures;

namespace InsertGTImportPlugin.Definitions.Dokument.Zamowienie
{
    /// <summary>
    /// Table definition for ZAMOWIENIE. SelectSql produces one result row per open order, and
    /// MapRow copies that row into the target table data.
    /// </summary>
    public class Zamowienie : ISqlTableDefinition
    {
        /// <summary>
        /// The target table name. It must match the table that the columns in MapRow belong to.
        /// </summary>
        public string Name
        {
            // Returns a constant, so every instance targets the same table. ZAMOWIENIE is also the
            // table named in the UPDATE of PluginMain's cleanup, which blanks POLE10 for the
            // company's rows. PozycjaZamowienia is registered right after this definition in
            // PluginMain.
            get
            {
                return "ZAMOWIENIE";
            }
        }
        public string SelectSql
        {
            // PRIORYTET is 2 when completion falls after today, 1 when it falls today or earlier,
            // and 0 for a NULL date, which fails both tests. TYP is 1 for dok_typ 16 and 2
            // otherwise. Foreign amounts are divided by the rate, so netto 400 at rate 4 gives
            // 100. For '' or 'PLN', the _WAL amounts, DOK_WAL and DATA_KURS_WAL are 0 and SYM_WAL
            // is ''. FORMA_PLATNOSCI is 'Gotówka' when cash is at least card, so 0 and 0 also
            // gives it. FAKTURA_DO_ZAMOWIENIA is 2 only for an empty NIP. RABAT_NARZUT keeps only
            // a positive markup.
            get
            {
                // The day numbers count from 1800-12-28, so that date is 0 and 1801-01-01 is 4.
                // DATA, DATA_REALIZACJI, DATA_KURS_WAL and DNI_PLATNOSCI all rely on this same
                // origin. DNI_PLATNOSCI is the payment due day minus the issue day: issued on the
                // 10th and due on the 24th gives 14.
                return @"
                DECLARE @SkipOrdersWithUndefinedContractor BIT = TRY_CAST(CASE WHEN LOWER('$SkipOrdersWithUndefinedContractor') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot
              
                SELECT
                    CAST(dok_Id AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(dok_OdbiorcaId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(dok_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(dok_NrPelny AS VARCHAR(50)) AS NUMER,
                    CAST(DATEDIFF(DAY, '1800-12-28', dok_DataWyst) AS INT) AS DATA,
                    CAST(DATEDIFF(DAY, '1800-12-28', dok_TerminRealizacji) AS INT) AS DATA_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZALICZKA,
                    CAST(CASE 
                         WHEN CAST(dok_TerminRealizacji AS DATE) > CAST(GETDATE() AS DATE) THEN 2
                         WHEN CAST(dok_TerminRealizacji AS DATE) <= CAST(GETDATE() AS DATE) THEN 1
                         ELSE 0
                    END AS TINYINT) AS PRIORYTET,                    
                    CAST(0 AS TINYINT) AS AUTO_REZERWACJA,
                    CAST(dok_NrPelny AS VARCHAR(50)) AS NR_ZAMOWIENIA_KLIENTA,
                    CAST(IIF(dok_typ = 16, 1, 2) AS TINYINT) AS TYP,
                    CAST(dok_Nr AS NUMERIC(18,0)) AS AUTONUMER,
                    CAST(dok_WartBrutto AS NUMERIC(14,4)) AS WARTOSC_BRUTTO,
                    CAST(dok_WartNetto AS NUMERIC(14,4)) AS WARTOSC_NETTO,
                    CAST(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, dok_WartNetto / dok_WalutaKurs) AS NUMERIC(14,4)) AS WARTOSC_NETTO_WAL,
                    CAST(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, dok_WartBrutto / dok_WalutaKurs) AS NUMERIC(14,4)) AS WARTOSC_BRUTTO_WAL,
                    CAST(dok_WalutaKurs AS NUMERIC(14,8)) AS PRZELICZNIK_WAL,
                    CAST(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', '', dok_Waluta) AS VARCHAR(3)) AS SYM_WAL,
                    CAST(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, 1) AS TINYINT) AS DOK_WAL,
                    CAST(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, DATEDIFF(DAY, '1800-12-28', dok_WalutaDataKursu)) AS INT) AS DATA_KURS_WAL,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST('N' AS VARCHAR(1)) AS STAN_REALIZ,
                    CAST('' AS VARCHAR(1)) AS STATUS_ZAM,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(IIF(dok_Status = -10, 'Zamówienie zrealizowane częściowo w Subiekt GT - zamówienie zostało pomniejszone o zrealizowane pozycje. Numer zamówienia: ' + dok_NrPelny, 'Zamówienie niezrealizowane w Subiekt GT. Numer zamówienia: ' + dok_NrPelny) AS VARCHAR(1000)) AS UWAGI,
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
                    CAST(dok_NrPelny AS VARCHAR(100)) AS POLE10,
                    CAST(0 AS TINYINT) AS DOK_ZABLOKOWANY,
                    CAST(0 AS TINYINT) AS TRYBREJESTRACJI,
                    CAST(ISNULL(IIF(dok_CenyNarzut > 0, dok_CenyNarzut, 0), 0) AS DECIMAL(6, 2)) AS RABAT_NARZUT,
                    CAST(ISNULL(IIF(dok_CenyTyp = 1, 'Netto', 'Brutto'), 'Netto') AS CHAR(6)) AS OBLICZANIE_WG_CEN,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(dok_Uwagi AS VARCHAR(1000)) AS INFORMACJE_DODATKOWE,
                    CAST(0 AS TINYINT) AS ZAMOWIENIE_INTERNETOWE,
                    CAST('' AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(adr_Nazwa AS VARCHAR(50)) AS KONTRAHENT_NAZWA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST(0 AS VARCHAR(101)) AS OSOBA_ZAMAWIAJACA,
                    CAST(IIF(dok_KwGotowka >= dok_KwKarta, 'Gotówka', 'Przelew') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(DATEDIFF(DAY, '1800-12-28', dok_PlatTermin) - DATEDIFF(DAY, '1800-12-28', dok_DataWyst) AS INT) AS DNI_PLATNOSCI,
                    CAST(IIF(adr_NIP = '', 2, 1) AS TINYINT) AS FAKTURA_DO_ZAMOWIENIA, -- 1 - faktura; 2 - paragon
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
                FROM dbo.dok__Dokument
                JOIN kh__Kontrahent ON dok_OdbiorcaId = kh_Id
                JOIN dbo.adr__Ewid AS ADR_GLOWNY ON kh_Id = ADR_GLOWNY.adr_IdObiektu and adr_TypAdresu IN (1)
                LEFT JOIN sl_FormaPlatnosci ON fp_Id = dok_PlatId
                WHERE 
                (
                    dok_Typ IN (15, 16) 
                    AND
                    dok_Status IN (5,6) -- 5-zamówienie nie zrealizowane, 6-zamówienie nie zrealizowane bez rezerwacji, 7-zamówienienie zrealizowane z rezerwacją
                )
                AND
                (
                    @SkipOrdersWithUndefinedContractor = 0
                    OR
                    kh_Jednorazowy <> 1
                )";
            }
        }

        /// <summary>
        /// Each column name passed to ReaderHelper must match an alias in SelectSql, and the reader
        /// call must fit the CAST type there: NUMERIC to GetDecimal, TINYINT to GetByte, INT to
        /// GetInt. Renaming or retyping one side without the other breaks the mapping.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Every call adds exactly one row, and it is only inserted after all columns have been
            // added.
            tableData.CreateRow()
                .AddColumn("ID_ZAMOWIENIA", ReaderHelper.GetDecimal(reader, "ID_ZAMOWIENIA"))
                .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("NUMER", ReaderHelper.GetString(reader, "NUMER"))
                .AddColumn("DATA", ReaderHelper.GetInt(reader, "DATA"))
                .AddColumn("DATA_REALIZACJI", ReaderHelper.GetInt(reader, "DATA_REALIZACJI"))
                .AddColumn("ZALICZKA", ReaderHelper.GetDecimal(reader, "ZALICZKA"))
                .AddColumn("PRIORYTET", ReaderHelper.GetByte(reader, "PRIORYTET"))
                .AddColumn("AUTO_REZERWACJA", ReaderHelper.GetByte(reader, "AUTO_REZERWACJA"))
                .AddColumn("NR_ZAMOWIENIA_KLIENTA", ReaderHelper.GetString(reader, "NR_ZAMOWIENIA_KLIENTA"))
                .AddColumn("TYP", ReaderHelper.GetByte(reader, "TYP"))
                .AddColumn("AUTONUMER", ReaderHelper.GetDecimal(reader, "AUTONUMER"))
                .AddColumn("WARTOSC_BRUTTO", ReaderHelper.GetDecimal(reader, "WARTOSC_BRUTTO"))
                .AddColumn("WARTOSC_NETTO", ReaderHelper.GetDecimal(reader, "WARTOSC_NETTO"))
                .AddColumn("WARTOSC_NETTO_WAL", ReaderHelper.GetDecimal(reader, "WARTOSC_NETTO_WAL"))
                .AddColumn("WARTOSC_BRUTTO_WAL", ReaderHelper.GetDecimal(reader, "WARTOSC_BRUTTO_WAL"))
                .AddColumn("PRZELICZNIK_WAL", ReaderHelper.GetDecimal(reader, "PRZELICZNIK_WAL"))
                .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
                .AddColumn("DOK_WAL", ReaderHelper.GetByte(reader, "DOK_WAL"))
                .AddColumn("DATA_KURS_WAL", ReaderHelper.GetInt(reader, "DATA_KURS_WAL"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("STAN_REALIZ", ReaderHelper.GetString(reader, "STAN_REALIZ"))
                .AddColumn("STATUS_ZAM", ReaderHelper.GetString(reader, "STATUS_ZAM"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
                .AddColumn("ID_UZYTKOWNIKA", ReaderHelper.GetDecimal(reader, "ID_UZYTKOWNIKA"))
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
                .AddColumn("DOK_ZABLOKOWANY", ReaderHelper.GetByte(reader, "DOK_ZABLOKOWANY"))
                .AddColumn("TRYBREJESTRACJI", ReaderHelper.GetByte(reader, "TRYBREJESTRACJI"))
                .AddColumn("RABAT_NARZUT", ReaderHelper.GetDecimal(reader, "RABAT_NARZUT"))
                .AddColumn("OBLICZANIE_WG_CEN", ReaderHelper.GetString(reader, "OBLICZANIE_WG_CEN"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
                .AddColumn("INFORMACJE_DODATKOWE", ReaderHelper.GetString(reader, "INFORMACJE_DODATKOWE"))
                .AddColumn("ZAMOWIENIE_INTERNETOWE", ReaderHelper.GetByte(reader, "ZAMOWIENIE_INTERNETOWE"))
                .AddColumn("KOD_KRESKOWY", ReaderHelper.GetString(reader, "KOD_KRESKOWY"))
                .AddColumn("KONTRAHENT_NAZWA", ReaderHelper.GetString(reader, "KONTRAHENT_NAZWA"))
                .AddColumn("ID_KONTAKTU", ReaderHelper.GetDecimal(reader, "ID_KONTAKTU"))
                .AddColumn("OSOBA_ZAMAWIAJACA", ReaderHelper.GetString(reader, "OSOBA_ZAMAWIAJACA"))
                .AddColumn("FORMA_PLATNOSCI", ReaderHelper.GetString(reader, "FORMA_PLATNOSCI"))
                .AddColumn("DNI_PLATNOSCI", ReaderHelper.GetInt(reader, "DNI_PLATNOSCI"))
                .AddColumn("FAKTURA_DO_ZAMOWIENIA", ReaderHelper.GetByte(reader, "FAKTURA_DO_ZAMOWIENIA"))
                .AddColumn("NUMER_PRZESYLKI", ReaderHelper.GetString(reader, "NUMER_PRZESYLKI"))
                .AddColumn("ID_OPERATORA_PRZESYLKI", ReaderHelper.GetDecimal(reader, "ID_OPERATORA_PRZESYLKI"))
                .AddColumn("OPLACONE_INTERNETOWO", ReaderHelper.GetByte(reader, "OPLACONE_INTERNETOWO"))
                .AddColumn("TYP_SYS_INTERNETOWEGO", ReaderHelper.GetByte(reader, "TYP_SYS_INTERNETOWEGO"))
                .AddColumn("ZAMOWIENIE_INTERNETOWE_ID", ReaderHelper.GetString(reader, "ZAMOWIENIE_INTERNETOWE_ID"))
                .AddColumn("DOKUMENT_Z_BUFORA", ReaderHelper.GetByte(reader, "DOKUMENT_Z_BUFORA"))
                .AddColumn("DOK_ZWERYFIKOWANY", ReaderHelper.GetByte(reader, "DOK_ZWERYFIKOWANY"))
                .AddColumn("ID_TYPU_DH", ReaderHelper.GetInt(reader, "ID_TYPU_DH"))
                .AddColumn("ID_DOK_POWIELONEGO", ReaderHelper.GetDecimal(reader, "ID_DOK_POWIELONEGO"))
                .AddColumn("DATA_UTWORZENIA_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_UTWORZENIA_WIERSZA"))
                .AddColumn("DATA_BLOKADY_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_BLOKADY_WIERSZA"))
                .Insert();

            // The same TableData instance that was passed in is returned, now holding the added
            // row.
            return tableData;
        }
    }
}
