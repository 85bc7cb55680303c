/*
 * Reads article cards from CDN.Towary and pairs each kept article with each kept warehouse of
 * CDN.Magazyny through a CROSS JOIN. It emits one ARTYKUL row per pair, and most target columns
 * are fixed defaults set in the query. SelectSql runs as one batch: it turns the '$' tokens into a
 * date and three flags, looks up @FirmaID in CDN.Bazy of the configuration database, builds the
 * unit numbering in CTE_JM, then selects and orders the rows. The warehouse and article filters
 * are ANDed, so a pair is dropped when either its warehouse or its article fails. MapRow reads the
 * same aliases, so both column lists must change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Maps the article cards of CDN.Towary into ARTYKUL, one row per kept article and transferred
    /// warehouse, because the target keeps its articles per warehouse. POLE10 carries Twr_TwrId,
    /// the id by which the other article tables and the order lines find the article.
    /// </summary>
    public class Artykul : ISqlTableDefinition
    {
        /// <summary>
        /// Target table for the rows MapRow builds. A kept article appears once per kept warehouse,
        /// so three warehouses give three rows that share POLE10 but have different ID_ARTYKULU. A
        /// warehouse is kept in three cases: $SkipInactiveWarehouses is not 'true', Mag_Nieaktywny
        /// is 0, or an uncancelled 308/309 document with TrN_Stan below 2 names it in TrN_MagZrdId.
        /// </summary>
        public string Name => "ARTYKUL";

        /// <summary>
        /// An article is kept when it passes both article parameters: with $SkipInactiveArticles
        /// ticked it must not be marked Twr_NieAktywny, and with $ArticlesTransactionsFromDate set
        /// (anything else falls back to 1900-01-01, which turns the test off) it must stand on a
        /// document dated from that day to today. An article on an unfulfilled order (308 -
        /// rezerwacja odbiorcy, 309 - zamówienie u dostawcy, not cancelled, TrN_Stan below 2 -
        /// zrealizowane) is kept whatever the two tests say. The warehouses are the ones MAGAZYN
        /// transfers, under the same $SkipInactiveWarehouses test. ID_KATEGORII and
        /// ID_KATEGORII_TREE are the group number Twr_TwGGIDNumer, ID_CENY_DOM the default price
        /// number Twr_TwCNumer. The unit ids are numbered as in JEDNOSTKA, where the base units
        /// Twr_JM come first in name order, so the base unit of the card is found by its name; the
        /// card has one base unit, used for purchase and sale alike. VAT flag 1 is 'ZW' and 4 is
        /// 'NP'; any other flag gives the rate. A card without a catalogue number gives
        /// INDEKS_PRODUCENTA '', as the staging column takes no NULL.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                WITH CTE_JM AS
                (
                    SELECT
                        CAST(ROW_NUMBER() OVER (ORDER BY NAZWA) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                        SKROT
                    FROM 
                    (
                        SELECT DISTINCT
                            CAST(Twr_JM AS VARCHAR(20)) AS NAZWA,
                            CAST(Twr_JM AS VARCHAR(10)) AS SKROT
                        FROM CDN.Towary
                    ) AS JM
                )

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY Mag_MagId, Twr_TwrId) AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(Mag_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(Twr_TwGGIDNumer AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(Twr_TwCNumer AS NUMERIC(18,0)) AS ID_CENY_DOM,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = Twr_JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = Twr_JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_ZAK,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = Twr_JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_SPRZ,
                    CAST(CASE
                            WHEN Twr_FlagaZak = 1 THEN 'ZW' -- zwolniona
                            WHEN Twr_FlagaZak = 4 THEN 'NP' -- nie podlega
                            ELSE CAST(CAST(Twr_StawkaZak AS INT) AS VARCHAR(3))
                    END AS CHAR(3)) AS VAT_ZAKUPU,
                    CAST(CASE
                            WHEN Twr_Flaga = 1 THEN 'ZW' -- zwolniona
                            WHEN Twr_Flaga = 4 THEN 'NP' -- nie podlega
                            ELSE CAST(CAST(Twr_Stawka AS INT) AS VARCHAR(3))
                    END AS CHAR(3)) AS VAT_SPRZEDAZY,
                    CAST(Twr_Kod AS VARCHAR(40)) AS NAZWA,
                    CAST(Twr_Nazwa AS VARCHAR(200)) AS NAZWA_ORYG,
                    CAST(NULL AS VARCHAR(190)) AS NAZWA2,
                    CAST(0 AS DECIMAL(16,6)) AS STAN,
                    CAST(0 AS DECIMAL(16,6)) AS ILOSC_EDYTOWANA,
                    CAST(0 AS DECIMAL(16,6)) AS ZAMOWIONO,
                    CAST(0 AS DECIMAL(16,6)) AS DO_REZERWACJI,
                    CAST(0 AS DECIMAL(16,6)) AS ZAREZERWOWANO,
                    CAST(0 AS DECIMAL(16,6)) AS OD_DOSTAWCOW,
                    CAST(0 AS DECIMAL(16,6)) AS DO_ODBIORCOW,
                    CAST(IIF(Twr_Kod = '' OR Twr_Kod IS NULL OR LEN(Twr_Kod) > 20, CAST(Twr_TwrId AS VARCHAR(20)), Twr_Kod) AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST('' AS VARCHAR(20)) AS IND_KAT_TOWAR_ZAST,
                    CAST(IIF(Twr_Kod = '' OR Twr_Kod IS NULL OR LEN(Twr_Kod) > 20, CAST(Twr_TwrId AS VARCHAR(20)), Twr_Kod) AS VARCHAR(20)) AS INDEKS_HANDLOWY,
                    CAST(CASE 
                            WHEN Twr_Typ = 0 THEN 'Usługa'
                            WHEN Twr_Produkt = 1 THEN 'Produkt'
                            ELSE 'Towar'
                    END AS VARCHAR(10)) AS RODZAJ,
                    CAST(0 AS INT) AS PLU,
                    CAST('' AS VARCHAR(10)) AS SWWKU,
                    CAST(Twr_SWW AS VARCHAR(14)) AS PKWIU,
                    CAST(ISNULL(Twr_EAN, '') AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(Twr_IloscMin AS DECIMAL(16,6)) AS STAN_MINIMALNY,
                    CAST(Twr_IloscMax AS DECIMAL(16,6)) AS STAN_MAKSYMALNY,
                    CAST(0 AS TINYINT) AS CERTYFIKAT,
                    CAST(0 AS INT) AS DATA_CERTYFIKATU,
                    CAST('' AS VARCHAR(50)) AS NAZWA_CERTYFIKATU,
                    CAST('' AS VARCHAR(30)) AS LOKALIZACJA,
                    CAST(0 AS DECIMAL(14,4)) AS CENA_ZAKUPU_BRUTTO,
                    CAST(0 AS DECIMAL(14,4)) AS CENA_ZAKUPU_NETTO,
                    CAST(36163 AS INT) AS DATA_ZM_CZ,
                    CAST(Twr_Opis AS VARCHAR(1000)) AS OPIS,
                    CAST('' AS VARCHAR(500)) AS OSTRZEZENIE,
                    CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ARTYKULU_PROD,
                    CAST('' AS VARCHAR(10)) AS JEDNOSTKA_PROD,
                    CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK_PROD,
                    CAST(0 AS DECIMAL(16,6)) AS ILOSC_PROD,
                    CAST(CONCAT('Kod towaru: ', Twr_Kod, ' | Nazwa towaru: ', Twr_Nazwa) AS VARCHAR(1000)) AS UWAGI,
                    CAST(Twr_KrajPochodzenia AS VARCHAR(3)) AS KRAJ_POCHODZENIA,
                    CAST(0 AS DECIMAL(20,3)) AS WAGA,
                    CAST('kg' AS VARCHAR(10)) AS JED_WAGI,
                    CAST(0 AS DECIMAL(20,3)) AS WYMIAR_W,
                    CAST(0 AS DECIMAL(20,3)) AS WYMIAR_S,
                    CAST(0 AS DECIMAL(20,3)) AS WYMIAR_G,
                    CAST('cm' AS VARCHAR(10)) AS JED_WYMIARU,
                    CAST('' AS VARCHAR(50)) AS WYROZNIK,
                    CAST(0 AS DECIMAL(14,4)) AS C_ZAKUPU_NETTO_WAL,
                    CAST(0 AS DECIMAL(14,4)) AS C_ZAKUPU_BRUTTO_WAL,
                    CAST('' AS VARCHAR(3)) AS SYM_WAL,
                    CAST('' AS VARCHAR(100)) AS POLE1,
                    CAST('' AS VARCHAR(100)) AS POLE2,
                    CAST('' AS VARCHAR(100)) AS POLE3,
                    CAST('' AS VARCHAR(100)) AS POLE4,
                    CAST('' AS VARCHAR(100)) AS POLE5,
                    CAST('' AS VARCHAR(100)) AS POLE6,
                    CAST('' AS VARCHAR(100)) AS POLE7,
                    CAST('' AS VARCHAR(100)) AS POLE8,
                    CAST('' AS VARCHAR(100)) AS POLE9,
                    CAST(Twr_TwrId AS VARCHAR(100)) AS POLE10,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL,
                    CAST(0 AS TINYINT) AS PODLEGA_RABATOWANIU,
                    CAST('' AS VARCHAR(20)) AS KOD_CN,
                    CAST(Twr_Nazwa AS VARCHAR(250)) AS NAZWA_INTRASTAT,
                    CAST(0 AS NUMERIC(18,0)) AS ID_JEDNOSTKI_REF,
                    CAST(0 AS INT) AS PROMOCJA_OD,
                    CAST(0 AS INT) AS PROMOCJA_DO,
                    CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_N,
                    CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_B,
                    CAST(0 AS TINYINT) AS PROMOCJA_RABAT,
                    CAST(Twr_NieAktywny AS TINYINT) AS ZABLOKOWANY,
                    CAST(0 AS CHAR(10)) AS WYLACZ_CENY_IND,
                    CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST('' AS VARCHAR(50)) AS PRODUCENT,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_OPAKOWANIA_REF,
                    CAST(0 AS DECIMAL(14,4)) AS CENA_N_KGO,
                    CAST(0 AS DECIMAL(14,4)) AS CENA_B_KGO,
                    CAST(0 AS TINYINT) AS JEST_ZDJECIE,
                    CAST(0 AS TINYINT) AS AKTYWNY_DLA_SYS_ZEW,
                    CAST(0 AS DECIMAL(10,2)) AS MIN_NARZUT,
                    CAST(0 AS TINYINT) AS WYMUSZAJ_DOSTAWY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FPROM,
                    CAST(Twr_TwGGIDNumer AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,
                    CAST(0 AS TINYINT) AS PRG_LOJAL,
                    CAST(0 AS DECIMAL(16,2)) AS PRG_ILOSC,
                    CAST(0 AS TINYINT) AS MARZOWY,
                    CAST(0 AS TINYINT) AS DOMYSLNY_VAT_ZA_GRANICA,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_SKLEPIE_INTER,
                    CAST(ISNULL(
                        (
                        SELECT TOP 1
                            CASE 
                            WHEN Fir_Wartosc = '2' THEN 'LIFO' 
                            ELSE 'FIFO' END -- 1 - FIFO | 2 - LIFO | 3 - AVCO, którego w Ralsavel nie ma
                        FROM CDN.Firma
                        WHERE Fir_Numer = 1352
                        ), 'FIFO')
                    AS VARCHAR(10)) AS ZASADA_ZDEJMOWANIA_ZE_STANU,
                    CAST(0.0000 AS DECIMAL(8,4)) AS PROMOCJA_PROCENT,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(0 AS TINYINT) AS AKCYZA,
                    CAST('' AS VARCHAR(10)) AS AKCYZA_JM,
                    CAST(0 AS DECIMAL(14,6)) AS AKCYZA_PRZELICZNIK,
                    CAST(0 AS DECIMAL(14,4)) AS AKCYZA_STAWKA_ZA_JM,
                    CAST(1 AS DECIMAL(14,6)) AS AKCYZA_PRZELICZNIK_JM_JA,
                    CAST(0 AS TINYINT) AS ODWROTNY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_PRODUCENTA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_DOSTAWCY_PREFEROWANEGO,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_AUKCJACH,
                    CAST(Twr_Nazwa AS VARCHAR(230)) AS NAZWA_CALA,
                    CAST(ISNULL(Twr_NumerKat, '') AS VARCHAR(230)) AS INDEKS_PRODUCENTA,
                    CAST(0 AS TINYINT) AS TYP_OPLATY,
                    CAST(0 AS TINYINT) AS ROZCHODY_ROZBIJAJ_PO_DOSTAWACH,
                    CAST(0 AS TINYINT) AS PODLEGA_PP,
                    CAST(0 AS VARCHAR(255)) AS RODZAJ_TRANSAKCJI_HANDLOWEJ,
                    CAST(0 AS TINYINT) AS PC_AKTYWNY,
                    CAST(0 AS DECIMAL(16,6)) AS PC_ILOSC_ML,
                    CAST(0 AS DECIMAL(16,6)) AS PC_ILOSC_GR_NA100ML,
                    CAST(0 AS DECIMAL(14,4)) AS PC_KWOTA_STALA,
                    CAST(0 AS DECIMAL(14,4)) AS PC_KWOTA_ZMIENNA,
                    CAST(0 AS TINYINT) AS PC_KOF_TAUR,
                    CAST(0 AS TINYINT) AS PC_SOKI,
                    CAST(0 AS TINYINT) AS PC_ROZTWOR_WE,
                    CAST(0 AS NUMERIC(18,0)) AS ID_JEDNOSTKI_INTRASTAT,
                    CAST(0 AS TINYINT) AS PODLEGA_FOR,
                    CAST(0 AS NUMERIC(18,0)) AS ID_IMPORTERA_GPSR,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ODPOWIEDZIALNEGO_GPSR,
                    CAST('' AS VARCHAR(10)) AS KOD_KAUCJI, 
                    CAST(0 AS TINYINT) AS PODLEGA_KAUCJI
                FROM 
                    CDN.Towary
                CROSS JOIN 
                    CDN.Magazyny
                WHERE
                    (
                        @SkipInactiveWarehouses = 0
                        OR Mag_Nieaktywny = 0
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraNag
                            WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                                  AND TrN_Anulowany = 0
                                  AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                                  AND TrN_MagZrdId = Mag_MagId
                        )
                    )
                    AND
                    (
                        (
                            (@SkipInactiveArticles = 0 OR Twr_NieAktywny = 0)
                            AND
                            (
                                YEAR(@ArticlesTransactionsFromDate) = 1900
                                OR
                                EXISTS
                                (
                                    SELECT 1
                                    FROM CDN.TraElem
                                    JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                                    WHERE TrE_TwrId = Twr_TwrId
                                          AND TrN_DataDok >= @ArticlesTransactionsFromDate
                                          AND TrN_DataDok <= CAST(GETDATE() AS DATE)
                                )
                            )
                        )
                        OR
                        EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraElem
                            JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                            WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                                  AND TrN_Anulowany = 0
                                  AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                                  AND TrE_TwrId = Twr_TwrId
                        )
                    )
                ORDER BY Mag_MagId, Twr_TwrId;";

        /// <summary>
        /// Every column name must match an alias in SelectSql and every getter its CAST: NUMERIC
        /// and DECIMAL are read with GetDecimal, TINYINT with GetByte, INT with GetInt, CHAR and
        /// VARCHAR with GetString, UNIQUEIDENTIFIER with GetGuid.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_ARTYKULU counts pairs by warehouse, then article: warehouses 1 and 2 with
            // articles 10 and 20 give (1,10)=1, (1,20)=2, (2,10)=3, (2,20)=4. The closing ORDER BY
            // delivers rows in that order. With units 'kg', 'm' and 'szt', CTE_JM numbers them 1,
            // 2, 3, so a 'szt' card gets 3 in all three unit columns. An empty, NULL or
            // over-20-character Twr_Kod makes both indexes the id as text. VAT rates are
            // truncated, so 23.00 gives '23'. Twr_Typ 0 wins over Twr_Produkt.
            // ZASADA_ZDEJMOWANIA_ZE_STANU is 'LIFO' only for '2', otherwise 'FIFO'.
            tableData.CreateRow()
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_MAGAZYNU",                reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII",               reader.GetDecimal("ID_KATEGORII"))
                .AddColumn("ID_CENY_DOM",                reader.GetDecimal("ID_CENY_DOM"))
                .AddColumn("ID_JEDNOSTKI",               reader.GetDecimal("ID_JEDNOSTKI"))
                .AddColumn("ID_JEDNOSTKI_ZAK",           reader.GetDecimal("ID_JEDNOSTKI_ZAK"))
                .AddColumn("ID_JEDNOSTKI_SPRZ",          reader.GetDecimal("ID_JEDNOSTKI_SPRZ"))
                .AddColumn("VAT_ZAKUPU",                 reader.GetString("VAT_ZAKUPU"))
                .AddColumn("VAT_SPRZEDAZY",              reader.GetString("VAT_SPRZEDAZY"))
                .AddColumn("NAZWA",                      reader.GetString("NAZWA"))
                .AddColumn("NAZWA_ORYG",                 reader.GetString("NAZWA_ORYG"))
                .AddColumn("NAZWA2",                     reader.GetString("NAZWA2"))
                .AddColumn("STAN",                       reader.GetDecimal("STAN"))
                .AddColumn("ILOSC_EDYTOWANA",            reader.GetDecimal("ILOSC_EDYTOWANA"))
                .AddColumn("ZAMOWIONO",                  reader.GetDecimal("ZAMOWIONO"))
                .AddColumn("DO_REZERWACJI",              reader.GetDecimal("DO_REZERWACJI"))
                .AddColumn("ZAREZERWOWANO",              reader.GetDecimal("ZAREZERWOWANO"))
                .AddColumn("OD_DOSTAWCOW",               reader.GetDecimal("OD_DOSTAWCOW"))
                .AddColumn("DO_ODBIORCOW",               reader.GetDecimal("DO_ODBIORCOW"))
                .AddColumn("INDEKS_KATALOGOWY",          reader.GetString("INDEKS_KATALOGOWY"))
                .AddColumn("IND_KAT_TOWAR_ZAST",         reader.GetString("IND_KAT_TOWAR_ZAST"))
                .AddColumn("INDEKS_HANDLOWY",            reader.GetString("INDEKS_HANDLOWY"))
                .AddColumn("RODZAJ",                     reader.GetString("RODZAJ"))
                .AddColumn("PLU",                        reader.GetInt("PLU"))
                .AddColumn("SWWKU",                      reader.GetString("SWWKU"))
                .AddColumn("PKWIU",                      reader.GetString("PKWIU"))
                .AddColumn("KOD_KRESKOWY",               reader.GetString("KOD_KRESKOWY"))
                .AddColumn("STAN_MINIMALNY",             reader.GetDecimal("STAN_MINIMALNY"))
                .AddColumn("STAN_MAKSYMALNY",            reader.GetDecimal("STAN_MAKSYMALNY"))
                .AddColumn("CERTYFIKAT",                 reader.GetByte("CERTYFIKAT"))
                .AddColumn("DATA_CERTYFIKATU",           reader.GetInt("DATA_CERTYFIKATU"))
                .AddColumn("NAZWA_CERTYFIKATU",          reader.GetString("NAZWA_CERTYFIKATU"))
                .AddColumn("LOKALIZACJA",                reader.GetString("LOKALIZACJA"))
                .AddColumn("CENA_ZAKUPU_BRUTTO",         reader.GetDecimal("CENA_ZAKUPU_BRUTTO"))
                .AddColumn("CENA_ZAKUPU_NETTO",          reader.GetDecimal("CENA_ZAKUPU_NETTO"))
                .AddColumn("DATA_ZM_CZ",                 reader.GetInt("DATA_ZM_CZ"))
                .AddColumn("OPIS",                       reader.GetString("OPIS"))
                .AddColumn("OSTRZEZENIE",                reader.GetString("OSTRZEZENIE"))
                .AddColumn("POKAZUJ_OSTRZEZENIE",        reader.GetByte("POKAZUJ_OSTRZEZENIE"))
                .AddColumn("SEMAFOR",                    reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",                reader.GetByte("FLAGA_STANU"))
                .AddColumn("ID_ARTYKULU_PROD",           reader.GetDecimal("ID_ARTYKULU_PROD"))
                .AddColumn("JEDNOSTKA_PROD",             reader.GetString("JEDNOSTKA_PROD"))
                .AddColumn("PRZELICZNIK_PROD",           reader.GetDecimal("PRZELICZNIK_PROD"))
                .AddColumn("ILOSC_PROD",                 reader.GetDecimal("ILOSC_PROD"))
                .AddColumn("UWAGI",                      reader.GetString("UWAGI"))
                .AddColumn("KRAJ_POCHODZENIA",           reader.GetString("KRAJ_POCHODZENIA"))
                .AddColumn("WAGA",                       reader.GetDecimal("WAGA"))
                .AddColumn("JED_WAGI",                   reader.GetString("JED_WAGI"))
                .AddColumn("WYMIAR_W",                   reader.GetDecimal("WYMIAR_W"))
                .AddColumn("WYMIAR_S",                   reader.GetDecimal("WYMIAR_S"))
                .AddColumn("WYMIAR_G",                   reader.GetDecimal("WYMIAR_G"))
                .AddColumn("JED_WYMIARU",                reader.GetString("JED_WYMIARU"))
                .AddColumn("WYROZNIK",                   reader.GetString("WYROZNIK"))
                .AddColumn("C_ZAKUPU_NETTO_WAL",         reader.GetDecimal("C_ZAKUPU_NETTO_WAL"))
                .AddColumn("C_ZAKUPU_BRUTTO_WAL",        reader.GetDecimal("C_ZAKUPU_BRUTTO_WAL"))
                .AddColumn("SYM_WAL",                    reader.GetString("SYM_WAL"))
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
                .AddColumn("GUID_ARTYKUL",               reader.GetGuid("GUID_ARTYKUL"))
                .AddColumn("PODLEGA_RABATOWANIU",        reader.GetByte("PODLEGA_RABATOWANIU"))
                .AddColumn("KOD_CN",                     reader.GetString("KOD_CN"))
                .AddColumn("NAZWA_INTRASTAT",            reader.GetString("NAZWA_INTRASTAT"))
                .AddColumn("ID_JEDNOSTKI_REF",           reader.GetDecimal("ID_JEDNOSTKI_REF"))
                .AddColumn("PROMOCJA_OD",                reader.GetInt("PROMOCJA_OD"))
                .AddColumn("PROMOCJA_DO",                reader.GetInt("PROMOCJA_DO"))
                .AddColumn("CENA_PROMOCJI_N",            reader.GetDecimal("CENA_PROMOCJI_N"))
                .AddColumn("CENA_PROMOCJI_B",            reader.GetDecimal("CENA_PROMOCJI_B"))
                .AddColumn("PROMOCJA_RABAT",             reader.GetByte("PROMOCJA_RABAT"))
                .AddColumn("ZABLOKOWANY",                reader.GetByte("ZABLOKOWANY"))
                .AddColumn("WYLACZ_CENY_IND",            reader.GetString("WYLACZ_CENY_IND"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE",      reader.GetByte("AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("PRODUCENT",                  reader.GetString("PRODUCENT"))
                .AddColumn("ID_OPAKOWANIA_REF",          reader.GetDecimal("ID_OPAKOWANIA_REF"))
                .AddColumn("CENA_N_KGO",                 reader.GetDecimal("CENA_N_KGO"))
                .AddColumn("CENA_B_KGO",                 reader.GetDecimal("CENA_B_KGO"))
                .AddColumn("JEST_ZDJECIE",               reader.GetByte("JEST_ZDJECIE"))
                .AddColumn("AKTYWNY_DLA_SYS_ZEW",        reader.GetByte("AKTYWNY_DLA_SYS_ZEW"))
                .AddColumn("MIN_NARZUT",                 reader.GetDecimal("MIN_NARZUT"))
                .AddColumn("WYMUSZAJ_DOSTAWY",           reader.GetByte("WYMUSZAJ_DOSTAWY"))
                .AddColumn("ID_FPROM",                   reader.GetDecimal("ID_FPROM"))
                .AddColumn("ID_KATEGORII_TREE",          reader.GetDecimal("ID_KATEGORII_TREE"))
                .AddColumn("PRG_LOJAL",                  reader.GetByte("PRG_LOJAL"))
                .AddColumn("PRG_ILOSC",                  reader.GetDecimal("PRG_ILOSC"))
                .AddColumn("MARZOWY",                    reader.GetByte("MARZOWY"))
                .AddColumn("DOMYSLNY_VAT_ZA_GRANICA",    reader.GetByte("DOMYSLNY_VAT_ZA_GRANICA"))
                .AddColumn("DOSTEPNY_W_SKLEPIE_INTER",   reader.GetByte("DOSTEPNY_W_SKLEPIE_INTER"))
                .AddColumn("ZASADA_ZDEJMOWANIA_ZE_STANU",reader.GetString("ZASADA_ZDEJMOWANIA_ZE_STANU"))
                .AddColumn("PROMOCJA_PROCENT",           reader.GetDecimal("PROMOCJA_PROCENT"))
                .AddColumn("ID_ETYKIETY",                reader.GetDecimal("ID_ETYKIETY"))
                .AddColumn("AKCYZA",                     reader.GetByte("AKCYZA"))
                .AddColumn("AKCYZA_JM",                  reader.GetString("AKCYZA_JM"))
                .AddColumn("AKCYZA_PRZELICZNIK",         reader.GetDecimal("AKCYZA_PRZELICZNIK"))
                .AddColumn("AKCYZA_STAWKA_ZA_JM",        reader.GetDecimal("AKCYZA_STAWKA_ZA_JM"))
                .AddColumn("AKCYZA_PRZELICZNIK_JM_JA",   reader.GetDecimal("AKCYZA_PRZELICZNIK_JM_JA"))
                .AddColumn("ODWROTNY",                   reader.GetByte("ODWROTNY"))
                .AddColumn("ID_PRODUCENTA",              reader.GetDecimal("ID_PRODUCENTA"))
                .AddColumn("ID_DOSTAWCY_PREFEROWANEGO",  reader.GetDecimal("ID_DOSTAWCY_PREFEROWANEGO"))
                .AddColumn("DOSTEPNY_W_AUKCJACH",        reader.GetByte("DOSTEPNY_W_AUKCJACH"))
                .AddColumn("NAZWA_CALA",                 reader.GetString("NAZWA_CALA"))
                .AddColumn("INDEKS_PRODUCENTA",          reader.GetString("INDEKS_PRODUCENTA"))
                .AddColumn("TYP_OPLATY",                 reader.GetByte("TYP_OPLATY"))
                .AddColumn("ROZCHODY_ROZBIJAJ_PO_DOSTAWACH",reader.GetByte("ROZCHODY_ROZBIJAJ_PO_DOSTAWACH"))
                .AddColumn("PODLEGA_PP",                 reader.GetByte("PODLEGA_PP"))
                .AddColumn("RODZAJ_TRANSAKCJI_HANDLOWEJ",reader.GetString("RODZAJ_TRANSAKCJI_HANDLOWEJ"))
                .AddColumn("PC_AKTYWNY",                 reader.GetByte("PC_AKTYWNY"))
                .AddColumn("PC_ILOSC_ML",                reader.GetDecimal("PC_ILOSC_ML"))
                .AddColumn("PC_ILOSC_GR_NA100ML",        reader.GetDecimal("PC_ILOSC_GR_NA100ML"))
                .AddColumn("PC_KWOTA_STALA",             reader.GetDecimal("PC_KWOTA_STALA"))
                .AddColumn("PC_KWOTA_ZMIENNA",           reader.GetDecimal("PC_KWOTA_ZMIENNA"))
                .AddColumn("PC_KOF_TAUR",                reader.GetByte("PC_KOF_TAUR"))
                .AddColumn("PC_SOKI",                    reader.GetByte("PC_SOKI"))
                .AddColumn("PC_ROZTWOR_WE",              reader.GetByte("PC_ROZTWOR_WE"))
                .AddColumn("ID_JEDNOSTKI_INTRASTAT",     reader.GetDecimal("ID_JEDNOSTKI_INTRASTAT"))
                .AddColumn("PODLEGA_FOR",                reader.GetByte("PODLEGA_FOR"))
                .AddColumn("ID_IMPORTERA_GPSR",          reader.GetDecimal("ID_IMPORTERA_GPSR"))
                .AddColumn("ID_ODPOWIEDZIALNEGO_GPSR",   reader.GetDecimal("ID_ODPOWIEDZIALNEGO_GPSR"))
                .AddColumn("KOD_KAUCJI",                 reader.GetString("KOD_KAUCJI"))
                .AddColumn("PODLEGA_KAUCJI",             reader.GetByte("PODLEGA_KAUCJI"))
                .Insert();

            // Returns the TableData it received, with this row added.
            return tableData;
        }
    }
}
