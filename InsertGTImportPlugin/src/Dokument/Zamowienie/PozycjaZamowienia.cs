/*
 * Exports open sales order positions from the source database as rows of the POZYCJA_ZAMOWIENIA
 * table. SelectSql selects positions of documents with type 15 or 16 and status 5 or 6. Each
 * position is joined to its document's receiving contractor, that contractor's type-1 address, the
 * product and the product's sales VAT rate, and the inner joins drop a position that lacks any of
 * the first three matches. Every output column is cast to a fixed SQL type, and columns with no
 * source data get constants or NULL. MapRow then copies one reader record into tableData per call,
 * reading each column by the alias the query gives it.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Dokument.Zamowienie;

/// <summary>
/// The $SkipOrdersWithUndefinedContractor token is compared as literal text after lowercasing, so
/// only a value equal to 'true' in any letter case sets the flag. Any other text, including the
/// token itself left unreplaced, leaves the flag at 0, and then no contractor filter applies. With
/// the flag set, rows whose contractor has kh_Jednorazowy equal to 1 or NULL are excluded, since
/// NULL &lt;&gt; 1 is not true. TYP becomes 1 for document type 16 and 2 for type 15, the only
/// other type the WHERE clause admits.
/// </summary>
public class PozycjaZamowienia : ISqlTableDefinition
{
    public string Name => "POZYCJA_ZAMOWIENIA";
    /// <summary>
    /// KOD_VAT needs both rate and symbol to match: 23.00 with '23' gives '23', 0 with 'zw' gives
    /// 'ZW', and 0 with 'npo' gives 'NP'. Any other pair, or a product with no VAT row (NULLs from
    /// the LEFT JOIN), falls to '0'. Foreign-currency prices are 0 when dok_Waluta is '' or 'PLN'.
    /// Otherwise the gross price is the net price times (1 + ob_VatProc/100), so 10.00 at 23 gives
    /// 12.30, and a NULL percentage counts as 0. NARZUT is the negated ob_Rabat, so 5 becomes -5
    /// and -3 becomes 3, and a NULL value gives 0.
    /// </summary>
    public string SelectSql => @"
                DECLARE @SkipOrdersWithUndefinedContractor BIT = TRY_CAST(CASE WHEN LOWER('$SkipOrdersWithUndefinedContractor') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(ob_Id AS NUMERIC(18,0)) AS ID_POZYCJI_ZAMOWIENIA,
                    CAST(dok_Id AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(ob_TowId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_WARIANTU,
                    CAST(CASE 
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 0.00 AND VAT_SPRZEDARZY.vat_Symbol = '0' THEN '0'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 3.00 AND VAT_SPRZEDARZY.vat_Symbol = '3'  THEN '3'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 4.00 AND VAT_SPRZEDARZY.vat_Symbol = '4'  THEN '4'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 5.00 AND VAT_SPRZEDARZY.vat_Symbol = '5'  THEN '5'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 6.00 AND VAT_SPRZEDARZY.vat_Symbol = '6'  THEN '6'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 7.00 AND VAT_SPRZEDARZY.vat_Symbol = '7'  THEN '7'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 8.00 AND VAT_SPRZEDARZY.vat_Symbol = '8'  THEN '8'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 12.00 AND VAT_SPRZEDARZY.vat_Symbol = '12' THEN '12'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 17.00 AND VAT_SPRZEDARZY.vat_Symbol = '17' THEN '17'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 22.00 AND VAT_SPRZEDARZY.vat_Symbol = '22' THEN '22'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 23.00 AND VAT_SPRZEDARZY.vat_Symbol = '23' THEN '23'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 0 AND VAT_SPRZEDARZY.vat_Symbol = 'zw' THEN 'ZW'
                                WHEN VAT_SPRZEDARZY.vat_Stawka = 0 AND VAT_SPRZEDARZY.vat_Symbol = 'npo' THEN 'NP'
                                ELSE '0' END
                        AS CHAR(3)) AS KOD_VAT,
                    CAST(ob_Ilosc AS NUMERIC(14,4)) AS ZAMOWIONO,
                    CAST(0 AS NUMERIC(14,4)) AS ZREALIZOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZAREZERWOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REZERWACJI,
                    CAST(ROUND(ob_CenaNetto, 2) AS NUMERIC(14,4)) AS CENA_NETTO,
                    CAST(ROUND(ob_CenaBrutto, 2) AS NUMERIC(14,4)) AS CENA_BRUTTO,
                    CAST(ROUND(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, ob_CenaWaluta), 2) AS NUMERIC(14,4)) AS CENA_NETTO_WAL,
                    CAST(ROUND(IIF(dok_Waluta = '' OR dok_Waluta = 'PLN', 0, ob_CenaWaluta * (1 + ISNULL(ob_VatProc,0) / 100)), 2) AS NUMERIC(14,4)) AS CENA_BRUTTO_WAL,
                    CAST(ISNULL(1, 1) AS NUMERIC(14,4)) AS PRZELICZNIK,
                    CAST(ob_Jm AS VARCHAR(10)) AS JEDNOSTKA,
                    CAST(ISNULL(IIF(ob_Rabat < 0, ABS(ob_Rabat), -ob_Rabat), 0) AS NUMERIC(6,2)) AS NARZUT,
                    CAST(ob_Ilosc AS NUMERIC(14,4)) AS DO_REZ_USER,
                    CAST(NULL AS NUMERIC(14,4)) AS DO_REZ_POP,
                    CAST(0 AS NUMERIC(14,4)) AS STAN_ZREALIZOWANO,
                    CAST(IIF(dok_typ = 16, 1, 2) AS TINYINT) AS TYP,
                    CAST(ob_Opis AS VARCHAR(500)) AS OPIS,
                    CAST(0 AS TINYINT) AS TRYBREJESTRACJI,
                    CAST('k' AS CHAR(1)) AS ZNACZNIK_CENY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_POZYCJI_OFERTY,
                    CAST(NULL AS VARCHAR(50)) AS NR_SERII,
                    CAST(NULL AS INT) AS DATA_WAZNOSCI,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(NULL AS UNIQUEIDENTIFIER) AS GUID_POZYCJA_ZAMOWIENIA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_DOSTAWY_REZ,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST('' AS VARCHAR(100)) AS POLE10
                FROM dbo.dok__Dokument
                JOIN dbo.dok_Pozycja on dok_Id = ob_DokHanId
                JOIN kh__Kontrahent ON dok_OdbiorcaId = kh_Id
                JOIN dbo.adr__Ewid AS ADR_GLOWNY ON kh_Id = ADR_GLOWNY.adr_IdObiektu and adr_TypAdresu IN (1)
                JOIN tw__Towar ON ob_TowId = tw_Id
                LEFT JOIN sl_StawkaVAT AS VAT_SPRZEDARZY ON tw_IdVatSp = VAT_SPRZEDARZY.vat_Id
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
                );";
    /// <summary>
    /// Adds one row built from the reader's current record and returns the same tableData. The
    /// reader must already be positioned on a record before each call, and the returned object can
    /// be passed to the next call.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Each getter matches the cast in SelectSql: GetDecimal for NUMERIC, GetByte for TINYINT,
        // GetInt for INT, GetGuid for UNIQUEIDENTIFIER and GetString for CHAR/VARCHAR. Changing a
        // column's type or alias in the query needs the matching change here, and the name passed
        // to AddColumn is the target column name.
        tableData
            .CreateRow()
            .AddColumn("ID_POZYCJI_ZAMOWIENIA", reader.GetDecimal("ID_POZYCJI_ZAMOWIENIA"))
            .AddColumn("ID_ZAMOWIENIA", reader.GetDecimal("ID_ZAMOWIENIA"))
            .AddColumn("ID_ARTYKULU", reader.GetDecimal("ID_ARTYKULU"))
            .AddColumn("ID_WARIANTU", reader.GetDecimal("ID_WARIANTU"))
            .AddColumn("KOD_VAT", reader.GetString("KOD_VAT"))
            .AddColumn("ZAMOWIONO", reader.GetDecimal("ZAMOWIONO"))
            .AddColumn("ZREALIZOWANO", reader.GetDecimal("ZREALIZOWANO"))
            .AddColumn("DO_REALIZACJI", reader.GetDecimal("DO_REALIZACJI"))
            .AddColumn("ZAREZERWOWANO", reader.GetDecimal("ZAREZERWOWANO"))
            .AddColumn("DO_REZERWACJI", reader.GetDecimal("DO_REZERWACJI"))
            .AddColumn("CENA_NETTO", reader.GetDecimal("CENA_NETTO"))
            .AddColumn("CENA_BRUTTO", reader.GetDecimal("CENA_BRUTTO"))
            .AddColumn("CENA_NETTO_WAL", reader.GetDecimal("CENA_NETTO_WAL"))
            .AddColumn("CENA_BRUTTO_WAL", reader.GetDecimal("CENA_BRUTTO_WAL"))
            .AddColumn("PRZELICZNIK", reader.GetDecimal("PRZELICZNIK"))
            .AddColumn("JEDNOSTKA", reader.GetString("JEDNOSTKA"))
            .AddColumn("NARZUT", reader.GetDecimal("NARZUT"))
            .AddColumn("DO_REZ_USER", reader.GetDecimal("DO_REZ_USER"))
            .AddColumn("DO_REZ_POP", reader.GetDecimal("DO_REZ_POP"))
            .AddColumn("STAN_ZREALIZOWANO", reader.GetDecimal("STAN_ZREALIZOWANO"))
            .AddColumn("TYP", reader.GetByte("TYP"))
            .AddColumn("OPIS", reader.GetString("OPIS"))
            .AddColumn("TRYBREJESTRACJI", reader.GetByte("TRYBREJESTRACJI"))
            .AddColumn("ZNACZNIK_CENY", reader.GetString("ZNACZNIK_CENY"))
            .AddColumn("ID_POZYCJI_OFERTY", reader.GetDecimal("ID_POZYCJI_OFERTY"))
            .AddColumn("NR_SERII", reader.GetString("NR_SERII"))
            .AddColumn("DATA_WAZNOSCI", reader.GetInt("DATA_WAZNOSCI"))
            .AddColumn("ID_ETYKIETY", reader.GetDecimal("ID_ETYKIETY"))
            .AddColumn("GUID_POZYCJA_ZAMOWIENIA", reader.GetGuid("GUID_POZYCJA_ZAMOWIENIA"))
            .AddColumn("ID_DOSTAWY_REZ", reader.GetDecimal("ID_DOSTAWY_REZ"))
            .AddColumn("POLE1", reader.GetString("POLE1"))
            .AddColumn("POLE2", reader.GetString("POLE2"))
            .AddColumn("POLE3", reader.GetString("POLE3"))
            .AddColumn("POLE4", reader.GetString("POLE4"))
            .AddColumn("POLE5", reader.GetString("POLE5"))
            .AddColumn("POLE6", reader.GetString("POLE6"))
            .AddColumn("POLE7", reader.GetString("POLE7"))
            .AddColumn("POLE8", reader.GetString("POLE8"))
            .AddColumn("POLE9", reader.GetString("POLE9"))
            .AddColumn("POLE10", reader.GetString("POLE10"))
            .Insert();

        // Returning the argument lets the caller collect rows from many records in one TableData.
        return tableData;
    }
}
