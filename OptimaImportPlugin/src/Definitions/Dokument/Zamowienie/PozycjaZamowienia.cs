/*
 * Selects the lines of open customer reservations and supplier orders from CDN.TraElem and turns
 * each one into a POZYCJA_ZAMOWIENIA row. Each line is joined to its header in CDN.TraNag, its
 * contractor, its item in CDN.Towary and two optional line attributes. SelectSql first parses the
 * three configuration placeholders into variables, then returns the lines ordered by order id and
 * line id. MapRow copies every alias of one result row into the passed TableData. The WHERE clause
 * and contractor join repeat those of ZAMOWIENIE, and the extra join to CDN.Towary can only drop
 * lines, so every line selected here points through ID_ZAMOWIENIA at an order that ZAMOWIENIE also
 * selects.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Dokument.Zamowienie
{
    /// <summary>
    /// Maps each line (CDN.TraElem) of the orders ZAMOWIENIE picks to a POZYCJA_ZAMOWIENIA row. The
    /// orders are picked by the same test: 308 - rezerwacja odbiorcy or 309 - zamówienie u
    /// dostawcy, not cancelled, not fulfilled (TrN_Stan below 2), issued to a contractor, and
    /// under $SkipOrdersWithUndefinedContractor not to '!NIEOKREŚLONY!'.
    /// </summary>
    public class PozycjaZamowienia : ISqlTableDefinition
    {
        /// <summary>
        /// Name of the order-line table; ID_ZAMOWIENIA carries TrN_TrNID, the same value ZAMOWIENIE
        /// writes to its own ID_ZAMOWIENIA, which ties each line to its order. Changing the order
        /// filter in one SelectSql without the other would let lines point at orders that are not
        /// selected.
        /// </summary>
        public string Name => "POZYCJA_ZAMOWIENIA";

        /// <summary>
        /// ID_ARTYKULU is TrE_TwrId, the id ARTYKUL carries in POLE10. The quantity is taken in the
        /// article's base unit, so the factor is 1. The unit prices are the line's values divided
        /// by its quantity, after the line discount; NARZUT is that discount with its sign flipped.
        /// Currency prices are 0 for an empty currency or 'PLN'. VAT flag 1 is 'ZW' and 4 is 'NP';
        /// any other flag gives the rate. NR_SERII and DATA_WAZNOSCI are the line's values of the
        /// attributes picked in $IDAttributeSerialNumber and $IDAttributeExpiryDate ('0' for none),
        /// read from CDN.DokAtrybuty as in REM_ARTYKUL.
        /// </summary>
        public string SelectSql => @"
                DECLARE @SkipOrdersWithUndefinedContractor BIT = TRY_CAST(CASE WHEN LOWER('$SkipOrdersWithUndefinedContractor') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @IDAttributeExpiryDate INT = ISNULL(TRY_CAST('$IDAttributeExpiryDate' AS INT), 0);
                DECLARE @IDAttributeSerialNumber INT = ISNULL(TRY_CAST('$IDAttributeSerialNumber' AS INT), 0);

                SELECT
                    CAST(TrE_TrEID AS NUMERIC(18,0)) AS ID_POZYCJI_ZAMOWIENIA,
                    CAST(TrN_TrNID AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(TrE_TwrId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_WARIANTU,
                    CAST(CASE
                            WHEN TrE_Flaga = 1 THEN 'ZW' -- zwolniona
                            WHEN TrE_Flaga = 4 THEN 'NP' -- nie podlega
                            ELSE CAST(CAST(TrE_Stawka AS INT) AS VARCHAR(3))
                    END AS CHAR(3)) AS KOD_VAT,
                    CAST(TrE_Ilosc AS NUMERIC(14,4)) AS ZAMOWIONO,
                    CAST(0 AS NUMERIC(14,4)) AS ZREALIZOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REALIZACJI,
                    CAST(0 AS NUMERIC(14,4)) AS ZAREZERWOWANO,
                    CAST(0 AS NUMERIC(14,4)) AS DO_REZERWACJI,
                    CAST(ROUND(TrE_WartoscNetto / NULLIF(TrE_Ilosc, 0), 2) AS NUMERIC(14,4)) AS CENA_NETTO,
                    CAST(ROUND(TrE_WartoscBrutto / NULLIF(TrE_Ilosc, 0), 2) AS NUMERIC(14,4)) AS CENA_BRUTTO,
                    CAST(ROUND(IIF(TrN_Waluta IN ('', 'PLN'), 0, TrE_WartoscNettoWal / NULLIF(TrE_Ilosc, 0)), 2) AS NUMERIC(14,4)) AS CENA_NETTO_WAL,
                    CAST(ROUND(IIF(TrN_Waluta IN ('', 'PLN'), 0, TrE_WartoscBruttoWal / NULLIF(TrE_Ilosc, 0)), 2) AS NUMERIC(14,4)) AS CENA_BRUTTO_WAL,
                    CAST(1 AS NUMERIC(14,4)) AS PRZELICZNIK,
                    CAST(Twr_JM AS VARCHAR(10)) AS JEDNOSTKA,
                    CAST(ISNULL(-TrE_Rabat, 0) AS NUMERIC(6,2)) AS NARZUT,
                    CAST(TrE_Ilosc AS NUMERIC(14,4)) AS DO_REZ_USER,
                    CAST(NULL AS NUMERIC(14,4)) AS DO_REZ_POP,
                    CAST(0 AS NUMERIC(14,4)) AS STAN_ZREALIZOWANO,
                    CAST(IIF(TrN_TypDokumentu = 308, 1, 2) AS TINYINT) AS TYP,
                    CAST(TrE_TwrNazwa AS VARCHAR(500)) AS OPIS,
                    CAST(0 AS TINYINT) AS TRYBREJESTRACJI,
                    CAST('k' AS CHAR(1)) AS ZNACZNIK_CENY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_POZYCJI_OFERTY,
                    CAST(NR_SERII.DAt_WartoscTxt AS VARCHAR(50)) AS NR_SERII,
                    CAST(DATEDIFF(DAY, '1800-12-28', TRY_CAST(DATA_WAZNOSCI.DAt_WartoscTxt AS DATE)) AS INT) AS DATA_WAZNOSCI,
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
                FROM CDN.TraNag
                JOIN CDN.TraElem ON TrE_TrNId = TrN_TrNID
                JOIN CDN.Kontrahenci ON Knt_KntId = TrN_PodID AND TrN_PodmiotTyp = 1
                JOIN CDN.Towary ON Twr_TwrId = TrE_TwrId
                LEFT JOIN CDN.DokAtrybuty AS NR_SERII ON NR_SERII.DAt_TrEID = TrE_TrEID AND NR_SERII.DAt_DeAID = @IDAttributeSerialNumber
                LEFT JOIN CDN.DokAtrybuty AS DATA_WAZNOSCI ON DATA_WAZNOSCI.DAt_TrEID = TrE_TrEID AND DATA_WAZNOSCI.DAt_DeAID = @IDAttributeExpiryDate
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
                ORDER BY TrN_TrNID, TrE_TrEID;";

        /// <summary>
        /// Called once per result row with the reader already positioned. It reads each alias by
        /// name with a getter that matches its CAST in SelectSql: NUMERIC as decimal, TINYINT as
        /// byte, INT through GetInt, CHAR and VARCHAR as string, and UNIQUEIDENTIFIER as Guid.
        /// Changing a CAST therefore means changing the getter here. TYP is 1 for document type 308
        /// and 2 for anything else, which within this filter means 309. DO_REZ_USER repeats the
        /// ordered quantity. Localizable(false) marks the literal column names as text not to be
        /// localized.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Prices and codes arrive already computed. A line worth 100.00 net for 3 units gives
            // CENA_NETTO ROUND(33.333…, 2) = 33.33, stored with four decimals as 33.3300; a zero
            // quantity becomes NULL through NULLIF, so the division raises no error. A rate of
            // 23.00 with a flag other than 1 or 4 gives KOD_VAT '23 ', padded to CHAR(3). A
            // discount of 10 gives NARZUT -10.00, and a NULL discount gives 0. DATA_WAZNOSCI is
            // NULL when the attribute row is missing or its text is not a date.
            tableData.CreateRow()
                .AddColumn("ID_POZYCJI_ZAMOWIENIA",      reader.GetDecimal("ID_POZYCJI_ZAMOWIENIA"))
                .AddColumn("ID_ZAMOWIENIA",              reader.GetDecimal("ID_ZAMOWIENIA"))
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_WARIANTU",                reader.GetDecimal("ID_WARIANTU"))
                .AddColumn("KOD_VAT",                    reader.GetString("KOD_VAT"))
                .AddColumn("ZAMOWIONO",                  reader.GetDecimal("ZAMOWIONO"))
                .AddColumn("ZREALIZOWANO",               reader.GetDecimal("ZREALIZOWANO"))
                .AddColumn("DO_REALIZACJI",              reader.GetDecimal("DO_REALIZACJI"))
                .AddColumn("ZAREZERWOWANO",              reader.GetDecimal("ZAREZERWOWANO"))
                .AddColumn("DO_REZERWACJI",              reader.GetDecimal("DO_REZERWACJI"))
                .AddColumn("CENA_NETTO",                 reader.GetDecimal("CENA_NETTO"))
                .AddColumn("CENA_BRUTTO",                reader.GetDecimal("CENA_BRUTTO"))
                .AddColumn("CENA_NETTO_WAL",             reader.GetDecimal("CENA_NETTO_WAL"))
                .AddColumn("CENA_BRUTTO_WAL",            reader.GetDecimal("CENA_BRUTTO_WAL"))
                .AddColumn("PRZELICZNIK",                reader.GetDecimal("PRZELICZNIK"))
                .AddColumn("JEDNOSTKA",                  reader.GetString("JEDNOSTKA"))
                .AddColumn("NARZUT",                     reader.GetDecimal("NARZUT"))
                .AddColumn("DO_REZ_USER",                reader.GetDecimal("DO_REZ_USER"))
                .AddColumn("DO_REZ_POP",                 reader.GetDecimal("DO_REZ_POP"))
                .AddColumn("STAN_ZREALIZOWANO",          reader.GetDecimal("STAN_ZREALIZOWANO"))
                .AddColumn("TYP",                        reader.GetByte("TYP"))
                .AddColumn("OPIS",                       reader.GetString("OPIS"))
                .AddColumn("TRYBREJESTRACJI",            reader.GetByte("TRYBREJESTRACJI"))
                .AddColumn("ZNACZNIK_CENY",              reader.GetString("ZNACZNIK_CENY"))
                .AddColumn("ID_POZYCJI_OFERTY",          reader.GetDecimal("ID_POZYCJI_OFERTY"))
                .AddColumn("NR_SERII",                   reader.GetString("NR_SERII"))
                .AddColumn("DATA_WAZNOSCI",              reader.GetInt("DATA_WAZNOSCI"))
                .AddColumn("ID_ETYKIETY",                reader.GetDecimal("ID_ETYKIETY"))
                .AddColumn("GUID_POZYCJA_ZAMOWIENIA",    reader.GetGuid("GUID_POZYCJA_ZAMOWIENIA"))
                .AddColumn("ID_DOSTAWY_REZ",             reader.GetDecimal("ID_DOSTAWY_REZ"))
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
                .Insert();

            // Hands back the TableData it received, now holding one more row, so the caller can
            // pass it on to the next call.
            return tableData;
        }
    }
}
