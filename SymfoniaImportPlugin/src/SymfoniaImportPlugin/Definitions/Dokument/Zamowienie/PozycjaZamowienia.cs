/*
 * Builds the POZYCJA_ZAMOWIENIA target rows from the source order lines that still have a quantity
 * left to realise. SelectSql does all the work in one query: it joins each line to its order
 * header, to the transaction and settlement rows that give the settled quantity, to the article
 * for its extra units and name, and to the VAT rate. A CROSS APPLY works out the conversion factor
 * once so that several columns can reuse it. MapRow then copies one reader row into TableData
 * under the query's aliases. The line filter and the order-id expression match Zamowienie, so the
 * two queries must change together.
 */
using Shared.PluginCore.Helpers;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace SymfoniaImportPlugin.Definitions.Dokument.Zamowienie;

/// <summary>
/// Defines the POZYCJA_ZAMOWIENIA rows: one per line of an order from a customer or to a supplier
/// that still has a quantity left to realise, the same lines whose values ZAMOWIENIE sums.
/// </summary>
public class PozycjaZamowienia : ISqlTableDefinition
{
    /// <summary>
    /// This is the target table; every alias in SelectSql is one of its columns. As a worked line:
    /// 24 ordered in base units, 6 settled, entered in JMDOD1 "box" with PRZELJMDOD1 12, at a base
    /// price of 2.00. That gives ZAMOWIONO and DO_REZ_USER of (24 - 6) / 12 = 1.5, CENA_NETTO of
    /// 2.00 * 12 = 24.00 and JEDNOSTKA "box;". With a VATRATE VALUE of '0,08', CENA_BRUTTO rounds
    /// 24.00 * 1.08 to 25.92.
    /// </summary>
    public string Name => "POZYCJA_ZAMOWIENIA";

    /// <summary>
    /// The line quantity and the settled quantity are in the base unit. When the line is entered
    /// in an extra unit of the article, the quantity left is divided by its conversion factor and
    /// the base-unit price multiplied by it, and the unit gets the ';' suffix that marks the
    /// article's own units in JEDNOSTKA, as REM_ARTYKUL writes it. A correcting order's lines go to
    /// the order it corrects. The query ties no delivery to a line, so NR_SERII and DATA_WAZNOSCI
    /// stay empty and the delivery-name settings have nothing to split.
    /// </summary>
    public string SelectSql =>
        @"
                SELECT
                    CAST(ZP.ID AS NUMERIC(18,0)) AS ID_POZYCJI_ZAMOWIENIA,
                    CAST(ISNULL(ZO.IDDOKKORYG, ZO.ID) AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(ZP.IDTW AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_WARIANTU,
                    CAST(UPPER(REPLACE(V.NAME, '%', '')) AS CHAR(3)) AS KOD_VAT,
                    CAST((ABS(ZP.ILOSC) - OP.ILOSC_ROZL) / P.PRZELICZNIK AS NUMERIC(14,4)) AS ZAMOWIONO,
                    CAST(0 AS NUMERIC(14,4)) AS ZREALIZOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZAREZERWOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REZERWACJI,
                    CAST(ROUND(ZP.CENA * P.PRZELICZNIK, 2) AS NUMERIC(14,4)) AS CENA_NETTO,
                    CAST(ROUND(ZP.CENA * P.PRZELICZNIK * (1 + CASE WHEN V.VALUE LIKE '%[A-Za-z]%' THEN 0 ELSE ISNULL(CAST(REPLACE(V.VALUE, ',', '.') AS DECIMAL(5,2)), 0) END), 2) AS NUMERIC(14,4)) AS CENA_BRUTTO,
                    CAST(0 AS NUMERIC(14,4)) AS CENA_NETTO_WAL,
                    CAST(0 AS NUMERIC(14,4)) AS CENA_BRUTTO_WAL,
                    CAST(P.PRZELICZNIK AS NUMERIC(14,4)) AS PRZELICZNIK,
                    CAST(CASE WHEN ZP.JMWP = TW.JMDOD1 THEN TW.JMDOD1 + ';' WHEN ZP.JMWP = TW.JMDOD2 THEN TW.JMDOD2 + ';' ELSE ZP.JMWP END AS VARCHAR(10)) AS JEDNOSTKA,
                    CAST(0 AS NUMERIC(6,2)) AS NARZUT,
                    CAST((ABS(ZP.ILOSC) - OP.ILOSC_ROZL) / P.PRZELICZNIK AS NUMERIC(14,4)) AS DO_REZ_USER,
                    CAST(NULL AS NUMERIC(14,4)) AS DO_REZ_POP,
                    CAST(0 AS NUMERIC(14,4)) AS STAN_ZREALIZOWANO,
                    CAST(IIF(ZO.TYP = 203, 1, 2) AS TINYINT) AS TYP,
                    CAST(TW.NAZWA AS VARCHAR(500)) AS OPIS,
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
                FROM HM.ZP
                JOIN HM.ZO ON ZO.ID = ZP.SUPER
                JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                JOIN HM.TW ON TW.ID = ZP.IDTW
                LEFT JOIN HM.VATRATE AS V ON V.ID = TW.VATSP
                CROSS APPLY (SELECT CASE WHEN ZP.JMWP = TW.JMDOD1 THEN TW.PRZELJMDOD1 WHEN ZP.JMWP = TW.JMDOD2 THEN TW.PRZELJMDOD2 ELSE 1 END AS PRZELICZNIK) AS P
                WHERE ZP.IDPOZKORYG IS NULL
                  AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                  AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                ORDER BY ZP.ID;";

    /// <summary>
    /// Copies each column under the same name as the SELECT alias: NUMERIC is read as decimal,
    /// TINYINT as byte, INT as int and UNIQUEIDENTIFIER as Guid.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // A unit that matches neither JMDOD1 nor JMDOD2 keeps factor 1 and gets no suffix; if both
        // match, JMDOD1 wins. The unit plus ';' is cut to 10 characters. With no VATRATE row,
        // KOD_VAT is NULL and the gross price equals the net price; a VALUE containing a letter
        // also adds nothing. KOD_VAT drops '%' and is upper-cased into CHAR(3), so '8%' becomes
        // '8' padded to three characters. TYP is 1 for source type 203 and 2 for the other
        // accepted type. ABS(ILOSC) makes a negative line quantity count as positive.
        tableData.CreateRow()
            .AddColumn("ID_POZYCJI_ZAMOWIENIA", ReaderHelper.GetDecimal(reader, "ID_POZYCJI_ZAMOWIENIA"))
            .AddColumn("ID_ZAMOWIENIA", ReaderHelper.GetDecimal(reader, "ID_ZAMOWIENIA"))
            .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
            .AddColumn("ID_WARIANTU", ReaderHelper.GetDecimal(reader, "ID_WARIANTU"))
            .AddColumn("KOD_VAT", ReaderHelper.GetString(reader, "KOD_VAT"))
            .AddColumn("ZAMOWIONO", ReaderHelper.GetDecimal(reader, "ZAMOWIONO"))
            .AddColumn("ZREALIZOWANO", ReaderHelper.GetDecimal(reader, "ZREALIZOWANO"))
            .AddColumn("DO_REALIZACJI", ReaderHelper.GetDecimal(reader, "DO_REALIZACJI"))
            .AddColumn("ZAREZERWOWANO", ReaderHelper.GetDecimal(reader, "ZAREZERWOWANO"))
            .AddColumn("DO_REZERWACJI", ReaderHelper.GetDecimal(reader, "DO_REZERWACJI"))
            .AddColumn("CENA_NETTO", ReaderHelper.GetDecimal(reader, "CENA_NETTO"))
            .AddColumn("CENA_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO"))
            .AddColumn("CENA_NETTO_WAL", ReaderHelper.GetDecimal(reader, "CENA_NETTO_WAL"))
            .AddColumn("CENA_BRUTTO_WAL", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO_WAL"))
            .AddColumn("PRZELICZNIK", ReaderHelper.GetDecimal(reader, "PRZELICZNIK"))
            .AddColumn("JEDNOSTKA", ReaderHelper.GetString(reader, "JEDNOSTKA"))
            .AddColumn("NARZUT", ReaderHelper.GetDecimal(reader, "NARZUT"))
            .AddColumn("DO_REZ_USER", ReaderHelper.GetDecimal(reader, "DO_REZ_USER"))
            .AddColumn("DO_REZ_POP", ReaderHelper.GetDecimal(reader, "DO_REZ_POP"))
            .AddColumn("STAN_ZREALIZOWANO", ReaderHelper.GetDecimal(reader, "STAN_ZREALIZOWANO"))
            .AddColumn("TYP", ReaderHelper.GetByte(reader, "TYP"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .AddColumn("TRYBREJESTRACJI", ReaderHelper.GetByte(reader, "TRYBREJESTRACJI"))
            .AddColumn("ZNACZNIK_CENY", ReaderHelper.GetString(reader, "ZNACZNIK_CENY"))
            .AddColumn("ID_POZYCJI_OFERTY", ReaderHelper.GetDecimal(reader, "ID_POZYCJI_OFERTY"))
            .AddColumn("NR_SERII", ReaderHelper.GetString(reader, "NR_SERII"))
            .AddColumn("DATA_WAZNOSCI", ReaderHelper.GetInt(reader, "DATA_WAZNOSCI"))
            .AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
            .AddColumn("GUID_POZYCJA_ZAMOWIENIA", ReaderHelper.GetGuid(reader, "GUID_POZYCJA_ZAMOWIENIA"))
            .AddColumn("ID_DOSTAWY_REZ", ReaderHelper.GetDecimal(reader, "ID_DOSTAWY_REZ"))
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
            .Insert();
        // Returns the instance it was given, now holding the row that Insert added. Lines with
        // IDPOZKORYG set, or with nothing left to realise, are filtered out by the query and never
        // reach this method.
        return tableData;
    }
}
