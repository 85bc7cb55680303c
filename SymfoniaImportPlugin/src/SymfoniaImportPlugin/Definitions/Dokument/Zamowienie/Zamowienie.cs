/*
 * Builds the ZAMOWIENIE target rows from the source order headers. One SQL batch does it: the
 * POZYCJE CTE picks the open order lines and values what is left of each, net and gross, and
 * WARTOSCI sums those values per order. The final SELECT joins those sums to the order header and
 * its contractor and fills the remaining columns with fixed values. Because the join to WARTOSCI
 * is an inner join, an order appears only when some open line was grouped under its id. MapRow
 * copies one reader row into TableData under the same column names.
 */
using Shared.PluginCore.Helpers;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace SymfoniaImportPlugin.Definitions.Dokument.Zamowienie;

/// <summary>
/// Defines the ZAMOWIENIE rows: one per order from a customer or to a supplier that still has a
/// line with a quantity left to realise. Its values are summed over those lines only, so a partly
/// realised order moves as what is left of it.
/// </summary>
public class Zamowienie : ISqlTableDefinition
{
    public string Name => "ZAMOWIENIE";

    /// <summary>
    /// The open lines are found as JEDNOSTKA finds them: the quantity of the line less what the
    /// order's goods transaction has already settled. A correcting order adds its lines to the
    /// order it corrects. Days count from 1800-12-28. With $TransferOrdersDocumentsNumbering the
    /// source number goes to POLE10, which the export writes back into NUMER.
    /// </summary>
    public string SelectSql =>
        @"
                DECLARE @TransferOrdersDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferOrdersDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                WITH POZYCJE AS
                (
                    SELECT
                        ISNULL(ZO.IDDOKKORYG, ZO.ID) AS ID_ZAMOWIENIA,
                        (ABS(ZP.ILOSC) - OP.ILOSC_ROZL) * ZP.CENA AS NETTO,
                        (ABS(ZP.ILOSC) - OP.ILOSC_ROZL) * ZP.CENA * (1 + CASE WHEN V.VALUE LIKE '%[A-Za-z]%' THEN 0 ELSE ISNULL(CAST(REPLACE(V.VALUE, ',', '.') AS DECIMAL(5,2)), 0) END) AS BRUTTO
                    FROM HM.ZP
                    JOIN HM.ZO ON ZO.ID = ZP.SUPER
                    JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                    JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                    JOIN HM.TW ON TW.ID = ZP.IDTW
                    LEFT JOIN HM.VATRATE AS V ON V.ID = TW.VATSP
                    WHERE ZP.IDPOZKORYG IS NULL
                      AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                      AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                ),
                WARTOSCI AS
                (
                    SELECT ID_ZAMOWIENIA, SUM(NETTO) AS NETTO, SUM(BRUTTO) AS BRUTTO
                    FROM POZYCJE
                    GROUP BY ID_ZAMOWIENIA
                )

                SELECT
                    CAST(ZO.ID AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(ZO.KHID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(ZO.MAGAZYN AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(ZO.KOD AS VARCHAR(50)) AS NUMER,
                    CAST(DATEDIFF(DAY, '1800-12-28', ZO.DATA) AS INT) AS DATA,
                    CAST(DATEDIFF(DAY, '1800-12-28', ISNULL(ZO.TERMIN, ZO.DATA)) AS INT) AS DATA_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZALICZKA,
                    CAST(IIF(CAST(ISNULL(ZO.TERMIN, ZO.DATA) AS DATE) > CAST(GETDATE() AS DATE), 2, 1) AS TINYINT) AS PRIORYTET,
                    CAST(0 AS TINYINT) AS AUTO_REZERWACJA,
                    CAST(ZO.KOD AS VARCHAR(50)) AS NR_ZAMOWIENIA_KLIENTA,
                    CAST(IIF(ZO.TYP = 203, 1, 2) AS TINYINT) AS TYP,
                    CAST(ZO.NUMER AS NUMERIC(18,0)) AS AUTONUMER,
                    CAST(W.BRUTTO AS NUMERIC(14,4)) AS WARTOSC_BRUTTO,
                    CAST(W.NETTO AS NUMERIC(14,4)) AS WARTOSC_NETTO,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), 0, W.NETTO / NULLIF(ZO.KURS, 0)) AS NUMERIC(14,4)) AS WARTOSC_NETTO_WAL,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), 0, W.BRUTTO / NULLIF(ZO.KURS, 0)) AS NUMERIC(14,4)) AS WARTOSC_BRUTTO_WAL,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), 1, ZO.KURS) AS NUMERIC(14,8)) AS PRZELICZNIK_WAL,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), '', ZO.WALUTA) AS VARCHAR(3)) AS SYM_WAL,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), 0, 1) AS TINYINT) AS DOK_WAL,
                    CAST(IIF(ISNULL(ZO.WALUTA, '') IN ('', 'PLN'), 0, DATEDIFF(DAY, '1800-12-28', ZO.DATA)) AS INT) AS DATA_KURS_WAL,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST('N' AS VARCHAR(1)) AS STAN_REALIZ,
                    CAST('' AS VARCHAR(1)) AS STATUS_ZAM,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(CONCAT('Zamówienie niezrealizowane w Symfonia Handel, przeniesione w części pozostałej do realizacji. Numer zamówienia: ', ZO.KOD) AS VARCHAR(1000)) AS UWAGI,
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
                    CAST(IIF(@TransferOrdersDocumentsNumbering = 1, ZO.KOD, '') AS VARCHAR(100)) AS POLE10,
                    CAST(0 AS TINYINT) AS DOK_ZABLOKOWANY,
                    CAST(0 AS TINYINT) AS TRYBREJESTRACJI,
                    CAST(0 AS DECIMAL(6, 2)) AS RABAT_NARZUT,
                    CAST('Netto' AS CHAR(6)) AS OBLICZANIE_WG_CEN,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(ZO.OPIS AS VARCHAR(1000)) AS INFORMACJE_DODATKOWE,
                    CAST(0 AS TINYINT) AS ZAMOWIENIE_INTERNETOWE,
                    CAST('' AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(KH.NAZWA AS VARCHAR(50)) AS KONTRAHENT_NAZWA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST('' AS VARCHAR(101)) AS OSOBA_ZAMAWIAJACA,
                    CAST('Gotówka' AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(0 AS INT) AS DNI_PLATNOSCI,
                    CAST(IIF(ISNULL(KH.NIP, '') = '', 2, 1) AS TINYINT) AS FAKTURA_DO_ZAMOWIENIA,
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
                FROM HM.ZO
                JOIN WARTOSCI AS W ON W.ID_ZAMOWIENIA = ZO.ID
                LEFT JOIN HM.KH ON KH.ID = ZO.KHID
                ORDER BY ZO.ID;";

    /// <summary>
    /// Copies each column under the same name as the SELECT alias: NUMERIC is read as decimal,
    /// TINYINT as byte, INT as int and DATETIME as DateTime.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Values arrive already computed by the query. DATA counts days from 1800-12-28, so
        // 1801-01-01 becomes 4. PRIORYTET is 2 when the due date (TERMIN, otherwise DATA) is after
        // today, and 1 otherwise. For a WALUTA other than empty or PLN, the _WAL values are the
        // PLN totals divided by KURS, so 400.00 at 4.0 gives 100.00; a KURS of 0 yields NULL
        // instead of a division error. FAKTURA_DO_ZAMOWIENIA is 2 when the contractor has no NIP
        // or no KH row matched. Each column is read by alias, so renaming an alias in SelectSql
        // requires the same change here.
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
        // Returns the instance it was given, now holding the row that Insert added.
        return tableData;
    }
}
