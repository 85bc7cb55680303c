/*
 * Builds the ARTYKUL rows from the source article register HM.TW. SelectSql reads three settings
 * from $ tokens in its own text. It then picks warehouses, unit names and articles in common table
 * expressions and cross-joins articles with warehouses, so each article-warehouse pair gives one
 * row, with the VAT rates and the latest posted delivery price attached. MapRow is called for each
 * reader row and copies the named aliases, each with its matching reader type, into a new row of
 * the TableData passed in. Stock quantities start at zero and most other columns are fixed
 * defaults.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Import definition for the ARTYKUL table. It gives one row for every selected article in
    /// every selected warehouse; POLE10 keeps the source article id, which the other article
    /// tables and the order lines are joined on.
    /// </summary>
    public class Artykul : ISqlTableDefinition
    {
        /// <summary>
        /// The row count under this table name is the number of picked articles times the number of
        /// picked warehouses, so 50 articles and 3 warehouses give 150 rows. A flag setting counts
        /// as on only when its token text is 'true', in any case. A date that does not parse falls
        /// back to 1900-01-01, and a 1900 year turns the date filter off. An article on an open
        /// order line, or with a posted delivery, is taken even when both filters would drop it.
        /// </summary>
        public string Name => "ARTYKUL";

        /// <summary>
        /// The articles are picked as JEDNOSTKA picks them: an article passes the activity and
        /// date filters, or it is on an order line with a quantity left to realise, or it has a
        /// posted delivery, whatever the two settings say. The warehouses are picked as in MAGAZYN.
        /// Every article goes into the single category (id 1) and tree node (id 1) of its
        /// warehouse, and the purchase price is the price of its latest posted delivery.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                WITH MAGAZYNY AS
                (
                    SELECT EL.ELEMENTID AS ID_MAGAZYNU
                    FROM SSCOMMON.STELEMENTS AS EL
                    JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                    WHERE ELK.NAME = 'MAGAZYNY'
                      AND (
                            @SkipInactiveWarehouses = 0
                            OR EL.ACTIVE = 1
                            OR EXISTS (
                                SELECT 1
                                FROM HM.ZP
                                JOIN HM.ZO ON ZO.ID = ZP.SUPER
                                JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                                WHERE ZO.MAGAZYN = EL.ELEMENTID AND ZP.IDPOZKORYG IS NULL
                                  AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                                  AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                            )
                          )
                ),
                JEDNOSTKI AS
                (
                    SELECT EL.ELEMENTID AS ID_JEDNOSTKI, EL.TITLE
                    FROM SSCOMMON.STELEMENTS AS EL
                    JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                    WHERE ELK.NAME = 'JEDNOSTKI MIARY'
                ),
                ARTYKULY AS
                (
                    SELECT TW.*
                    FROM HM.TW AS TW
                    WHERE TW.TYP = 0
                      AND (
                            (
                                (@SkipInactiveArticles = 0 OR TW.AKTYWNY = 1)
                                AND
                                (
                                    YEAR(@ArticlesTransactionsFromDate) = 1900
                                    OR EXISTS (
                                        SELECT 1
                                        FROM HM.ZP AS D
                                        WHERE D.SUBTYP IN (1, 203) AND D.IDTW = TW.ID
                                          AND TRY_CONVERT(DATE, D.DATA, 104) BETWEEN @ArticlesTransactionsFromDate AND CAST(GETDATE() AS DATE)
                                    )
                                    OR EXISTS (
                                        SELECT 1
                                        FROM HM.MZ
                                        WHERE MZ.IDTW = TW.ID
                                          AND TRY_CONVERT(DATE, MZ.DATA, 104) BETWEEN @ArticlesTransactionsFromDate AND CAST(GETDATE() AS DATE)
                                    )
                                )
                            )
                            OR EXISTS (
                                SELECT 1
                                FROM HM.ZP
                                JOIN HM.ZO ON ZO.ID = ZP.SUPER
                                JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                                WHERE ZP.IDTW = TW.ID AND ZP.IDPOZKORYG IS NULL
                                  AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                                  AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                            )
                            OR EXISTS (
                                SELECT 1
                                FROM HM.MZ
                                JOIN HM.TR ON TR.OWNER_ID = MZ.SUPER
                                JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND MZ.IDTW = OP.ID_CO AND MZ.ID = OP.OWNER_ID
                                JOIN HM.PW ON PW.IDMG = MZ.ID
                                JOIN HM.DW ON PW.IDDW = DW.ID
                                WHERE DW.IDTW = TW.ID AND DW.BUFOR <> 1 AND DW.NUMER > 0 AND TR.SUBTYP = 2
                            )
                          )
                )

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY MAG.ID_MAGAZYNU, TW.ID) AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(MAG.ID_MAGAZYNU AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST((SELECT MIN(RODZAJ) FROM HM.TC) AS NUMERIC(18,0)) AS ID_CENY_DOM,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM JEDNOSTKI WHERE TITLE = TW.JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM JEDNOSTKI WHERE TITLE = TW.JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_ZAK,
                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM JEDNOSTKI WHERE TITLE = TW.JM) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_SPRZ,
                    CAST(UPPER(REPLACE(VZ.NAME, '%', '')) AS CHAR(3)) AS VAT_ZAKUPU,
                    CAST(UPPER(REPLACE(VS.NAME, '%', '')) AS CHAR(3)) AS VAT_SPRZEDAZY,
                    CAST(TW.NAZWA AS VARCHAR(40)) AS NAZWA,
                    CAST(TW.NAZWA AS VARCHAR(200)) AS NAZWA_ORYG,
                    CAST(TW.NAZWAFISKAL AS VARCHAR(190)) AS NAZWA2,
                    CAST(0 AS DECIMAL(16,6)) AS STAN,
                    CAST(0 AS DECIMAL(16,6)) AS ILOSC_EDYTOWANA,
                    CAST(0 AS DECIMAL(16,6)) AS ZAMOWIONO,
                    CAST(0 AS DECIMAL(16,6)) AS DO_REZERWACJI,
                    CAST(0 AS DECIMAL(16,6)) AS ZAREZERWOWANO,
                    CAST(0 AS DECIMAL(16,6)) AS OD_DOSTAWCOW,
                    CAST(0 AS DECIMAL(16,6)) AS DO_ODBIORCOW,
                    CAST(IIF(ISNULL(TW.KOD, '') = '' OR LEN(TW.KOD) > 20, CAST(ROW_NUMBER() OVER (ORDER BY MAG.ID_MAGAZYNU, TW.ID) AS VARCHAR(20)), TW.KOD) AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST('' AS VARCHAR(20)) AS IND_KAT_TOWAR_ZAST,
                    CAST(IIF(ISNULL(TW.KOD, '') = '' OR LEN(TW.KOD) > 20, CAST(ROW_NUMBER() OVER (ORDER BY MAG.ID_MAGAZYNU, TW.ID) AS VARCHAR(20)), TW.KOD) AS VARCHAR(20)) AS INDEKS_HANDLOWY,
                    CAST('Towar' AS VARCHAR(10)) AS RODZAJ,
                    CAST(0 AS INT) AS PLU,
                    CAST('' AS VARCHAR(10)) AS SWWKU,
                    CAST(TW.PKWIU AS VARCHAR(14)) AS PKWIU,
                    CAST(ISNULL(TW.KODPASKOWY, '') AS VARCHAR(20)) AS KOD_KRESKOWY,
                    CAST(0 AS DECIMAL(16,6)) AS STAN_MINIMALNY,
                    CAST(0 AS DECIMAL(16,6)) AS STAN_MAKSYMALNY,
                    CAST(0 AS TINYINT) AS CERTYFIKAT,
                    CAST(0 AS INT) AS DATA_CERTYFIKATU,
                    CAST('' AS VARCHAR(50)) AS NAZWA_CERTYFIKATU,
                    CAST('' AS VARCHAR(30)) AS LOKALIZACJA,
                    CAST(ROUND(ISNULL(DOST.CENA, 0) * (1 + CASE WHEN VZ.VALUE LIKE '%[A-Za-z]%' THEN 0 ELSE ISNULL(CAST(REPLACE(VZ.VALUE, ',', '.') AS DECIMAL(5,2)), 0) END), 2) AS DECIMAL(14,4)) AS CENA_ZAKUPU_BRUTTO,
                    CAST(ISNULL(DOST.CENA, 0) AS DECIMAL(14,4)) AS CENA_ZAKUPU_NETTO,
                    CAST(36163 AS INT) AS DATA_ZM_CZ,
                    CAST(TW.OPIS AS VARCHAR(1000)) AS OPIS,
                    CAST('' AS VARCHAR(500)) AS OSTRZEZENIE,
                    CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ARTYKULU_PROD,
                    CAST('' AS VARCHAR(10)) AS JEDNOSTKA_PROD,
                    CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK_PROD,
                    CAST(0 AS DECIMAL(16,6)) AS ILOSC_PROD,
                    CAST(CONCAT('Kod towaru: ', TW.KOD, ' | Nazwa towaru: ', TW.NAZWA) AS VARCHAR(1000)) AS UWAGI,
                    CAST('' AS VARCHAR(3)) AS KRAJ_POCHODZENIA,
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
                    CAST(TW.ID AS VARCHAR(100)) AS POLE10,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL,
                    CAST(1 AS TINYINT) AS PODLEGA_RABATOWANIU,
                    CAST('' AS VARCHAR(20)) AS KOD_CN,
                    CAST(TW.NAZWA AS VARCHAR(250)) AS NAZWA_INTRASTAT,
                    CAST(0 AS NUMERIC(18,0)) AS ID_JEDNOSTKI_REF,
                    CAST(0 AS INT) AS PROMOCJA_OD,
                    CAST(0 AS INT) AS PROMOCJA_DO,
                    CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_N,
                    CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_B,
                    CAST(0 AS TINYINT) AS PROMOCJA_RABAT,
                    CAST(IIF(TW.AKTYWNY = 1, 0, 1) AS TINYINT) AS ZABLOKOWANY,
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
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,
                    CAST(0 AS TINYINT) AS PRG_LOJAL,
                    CAST(0 AS DECIMAL(16,2)) AS PRG_ILOSC,
                    CAST(0 AS TINYINT) AS MARZOWY,
                    CAST(0 AS TINYINT) AS DOMYSLNY_VAT_ZA_GRANICA,
                    CAST(0 AS TINYINT) AS DOSTEPNY_W_SKLEPIE_INTER,
                    CAST('FIFO' AS VARCHAR(10)) AS ZASADA_ZDEJMOWANIA_ZE_STANU,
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
                    CAST(TW.NAZWA AS VARCHAR(230)) AS NAZWA_CALA,
                    CAST(TW.KOD AS VARCHAR(230)) AS INDEKS_PRODUCENTA,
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
                FROM ARTYKULY AS TW
                CROSS JOIN MAGAZYNY AS MAG
                LEFT JOIN HM.VATRATE AS VS ON VS.ID = TW.VATSP
                LEFT JOIN HM.VATRATE AS VZ ON VZ.ID = TW.VATZAK
                OUTER APPLY (
                    SELECT TOP 1 DW.CENA
                    FROM HM.DW
                    WHERE DW.IDTW = TW.ID AND DW.BUFOR <> 1 AND DW.NUMER > 0
                    ORDER BY DW.DATA DESC, DW.ID DESC
                ) AS DOST
                ORDER BY MAG.ID_MAGAZYNU, TW.ID;";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly. NUMERIC
        /// and DECIMAL are read as decimal, TINYINT as byte, INT as int, VARCHAR and CHAR as string
        /// and UNIQUEIDENTIFIER as Guid.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_ARTYKULU is copied as SelectSql numbers it, ordered by warehouse and then by
            // source article, not as a source id. Warehouses 4 and 7 with articles 10 and 12 give
            // ids 1 (4,10), 2 (4,12), 3 (7,10) and 4 (7,12). The same number stands in for both
            // index columns when KOD is empty or longer than 20 characters. CENA_ZAKUPU_BRUTTO is
            // the delivery price times one plus the purchase VAT value, rounded to 2 places: price
            // 10 with value '0,23' gives 12.30. A value containing letters counts as 0, so the
            // gross price equals the net price.
            tableData
                .CreateRow()
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
                .AddColumn("ID_CENY_DOM", ReaderHelper.GetDecimal(reader, "ID_CENY_DOM"))
                .AddColumn("ID_JEDNOSTKI", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI"))
                .AddColumn("ID_JEDNOSTKI_ZAK", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI_ZAK"))
                .AddColumn("ID_JEDNOSTKI_SPRZ", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI_SPRZ"))
                .AddColumn("VAT_ZAKUPU", ReaderHelper.GetString(reader, "VAT_ZAKUPU"))
                .AddColumn("VAT_SPRZEDAZY", ReaderHelper.GetString(reader, "VAT_SPRZEDAZY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("NAZWA_ORYG", ReaderHelper.GetString(reader, "NAZWA_ORYG"))
                .AddColumn("NAZWA2", ReaderHelper.GetString(reader, "NAZWA2"))
                .AddColumn("STAN", ReaderHelper.GetDecimal(reader, "STAN"))
                .AddColumn("ILOSC_EDYTOWANA", ReaderHelper.GetDecimal(reader, "ILOSC_EDYTOWANA"))
                .AddColumn("ZAMOWIONO", ReaderHelper.GetDecimal(reader, "ZAMOWIONO"))
                .AddColumn("DO_REZERWACJI", ReaderHelper.GetDecimal(reader, "DO_REZERWACJI"))
                .AddColumn("ZAREZERWOWANO", ReaderHelper.GetDecimal(reader, "ZAREZERWOWANO"))
                .AddColumn("OD_DOSTAWCOW", ReaderHelper.GetDecimal(reader, "OD_DOSTAWCOW"))
                .AddColumn("DO_ODBIORCOW", ReaderHelper.GetDecimal(reader, "DO_ODBIORCOW"))
                .AddColumn("INDEKS_KATALOGOWY", ReaderHelper.GetString(reader, "INDEKS_KATALOGOWY"))
                .AddColumn("IND_KAT_TOWAR_ZAST", ReaderHelper.GetString(reader, "IND_KAT_TOWAR_ZAST"))
                .AddColumn("INDEKS_HANDLOWY", ReaderHelper.GetString(reader, "INDEKS_HANDLOWY"))
                .AddColumn("RODZAJ", ReaderHelper.GetString(reader, "RODZAJ"))
                .AddColumn("PLU", ReaderHelper.GetInt(reader, "PLU"))
                .AddColumn("SWWKU", ReaderHelper.GetString(reader, "SWWKU"))
                .AddColumn("PKWIU", ReaderHelper.GetString(reader, "PKWIU"))
                .AddColumn("KOD_KRESKOWY", ReaderHelper.GetString(reader, "KOD_KRESKOWY"))
                .AddColumn("STAN_MINIMALNY", ReaderHelper.GetDecimal(reader, "STAN_MINIMALNY"))
                .AddColumn("STAN_MAKSYMALNY", ReaderHelper.GetDecimal(reader, "STAN_MAKSYMALNY"))
                .AddColumn("CERTYFIKAT", ReaderHelper.GetByte(reader, "CERTYFIKAT"))
                .AddColumn("DATA_CERTYFIKATU", ReaderHelper.GetInt(reader, "DATA_CERTYFIKATU"))
                .AddColumn("NAZWA_CERTYFIKATU", ReaderHelper.GetString(reader, "NAZWA_CERTYFIKATU"))
                .AddColumn("LOKALIZACJA", ReaderHelper.GetString(reader, "LOKALIZACJA"))
                .AddColumn("CENA_ZAKUPU_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_BRUTTO"))
                .AddColumn("CENA_ZAKUPU_NETTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_NETTO"))
                .AddColumn("DATA_ZM_CZ", ReaderHelper.GetInt(reader, "DATA_ZM_CZ"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("OSTRZEZENIE", ReaderHelper.GetString(reader, "OSTRZEZENIE"))
                .AddColumn("POKAZUJ_OSTRZEZENIE", ReaderHelper.GetByte(reader, "POKAZUJ_OSTRZEZENIE"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("ID_ARTYKULU_PROD", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU_PROD"))
                .AddColumn("JEDNOSTKA_PROD", ReaderHelper.GetString(reader, "JEDNOSTKA_PROD"))
                .AddColumn("PRZELICZNIK_PROD", ReaderHelper.GetDecimal(reader, "PRZELICZNIK_PROD"))
                .AddColumn("ILOSC_PROD", ReaderHelper.GetDecimal(reader, "ILOSC_PROD"))
                .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                .AddColumn("KRAJ_POCHODZENIA", ReaderHelper.GetString(reader, "KRAJ_POCHODZENIA"))
                .AddColumn("WAGA", ReaderHelper.GetDecimal(reader, "WAGA"))
                .AddColumn("JED_WAGI", ReaderHelper.GetString(reader, "JED_WAGI"))
                .AddColumn("WYMIAR_W", ReaderHelper.GetDecimal(reader, "WYMIAR_W"))
                .AddColumn("WYMIAR_S", ReaderHelper.GetDecimal(reader, "WYMIAR_S"))
                .AddColumn("WYMIAR_G", ReaderHelper.GetDecimal(reader, "WYMIAR_G"))
                .AddColumn("JED_WYMIARU", ReaderHelper.GetString(reader, "JED_WYMIARU"))
                .AddColumn("WYROZNIK", ReaderHelper.GetString(reader, "WYROZNIK"))
                .AddColumn("C_ZAKUPU_NETTO_WAL", ReaderHelper.GetDecimal(reader, "C_ZAKUPU_NETTO_WAL"))
                .AddColumn("C_ZAKUPU_BRUTTO_WAL", ReaderHelper.GetDecimal(reader, "C_ZAKUPU_BRUTTO_WAL"))
                .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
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
                .AddColumn("GUID_ARTYKUL", ReaderHelper.GetGuid(reader, "GUID_ARTYKUL"))
                .AddColumn("PODLEGA_RABATOWANIU", ReaderHelper.GetByte(reader, "PODLEGA_RABATOWANIU"))
                .AddColumn("KOD_CN", ReaderHelper.GetString(reader, "KOD_CN"))
                .AddColumn("NAZWA_INTRASTAT", ReaderHelper.GetString(reader, "NAZWA_INTRASTAT"))
                .AddColumn("ID_JEDNOSTKI_REF", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI_REF"))
                .AddColumn("PROMOCJA_OD", ReaderHelper.GetInt(reader, "PROMOCJA_OD"))
                .AddColumn("PROMOCJA_DO", ReaderHelper.GetInt(reader, "PROMOCJA_DO"))
                .AddColumn("CENA_PROMOCJI_N", ReaderHelper.GetDecimal(reader, "CENA_PROMOCJI_N"))
                .AddColumn("CENA_PROMOCJI_B", ReaderHelper.GetDecimal(reader, "CENA_PROMOCJI_B"))
                .AddColumn("PROMOCJA_RABAT", ReaderHelper.GetByte(reader, "PROMOCJA_RABAT"))
                .AddColumn("ZABLOKOWANY", ReaderHelper.GetByte(reader, "ZABLOKOWANY"))
                .AddColumn("WYLACZ_CENY_IND", ReaderHelper.GetString(reader, "WYLACZ_CENY_IND"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetByte(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("PRODUCENT", ReaderHelper.GetString(reader, "PRODUCENT"))
                .AddColumn("ID_OPAKOWANIA_REF", ReaderHelper.GetDecimal(reader, "ID_OPAKOWANIA_REF"))
                .AddColumn("CENA_N_KGO", ReaderHelper.GetDecimal(reader, "CENA_N_KGO"))
                .AddColumn("CENA_B_KGO", ReaderHelper.GetDecimal(reader, "CENA_B_KGO"))
                .AddColumn("JEST_ZDJECIE", ReaderHelper.GetByte(reader, "JEST_ZDJECIE"))
                .AddColumn("AKTYWNY_DLA_SYS_ZEW", ReaderHelper.GetByte(reader, "AKTYWNY_DLA_SYS_ZEW"))
                .AddColumn("MIN_NARZUT", ReaderHelper.GetDecimal(reader, "MIN_NARZUT"))
                .AddColumn("WYMUSZAJ_DOSTAWY", ReaderHelper.GetByte(reader, "WYMUSZAJ_DOSTAWY"))
                .AddColumn("ID_FPROM", ReaderHelper.GetDecimal(reader, "ID_FPROM"))
                .AddColumn("ID_KATEGORII_TREE", ReaderHelper.GetDecimal(reader, "ID_KATEGORII_TREE"))
                .AddColumn("PRG_LOJAL", ReaderHelper.GetByte(reader, "PRG_LOJAL"))
                .AddColumn("PRG_ILOSC", ReaderHelper.GetDecimal(reader, "PRG_ILOSC"))
                .AddColumn("MARZOWY", ReaderHelper.GetByte(reader, "MARZOWY"))
                .AddColumn("DOMYSLNY_VAT_ZA_GRANICA", ReaderHelper.GetByte(reader, "DOMYSLNY_VAT_ZA_GRANICA"))
                .AddColumn("DOSTEPNY_W_SKLEPIE_INTER", ReaderHelper.GetByte(reader, "DOSTEPNY_W_SKLEPIE_INTER"))
                .AddColumn("ZASADA_ZDEJMOWANIA_ZE_STANU", ReaderHelper.GetString(reader, "ZASADA_ZDEJMOWANIA_ZE_STANU"))
                .AddColumn("PROMOCJA_PROCENT", ReaderHelper.GetDecimal(reader, "PROMOCJA_PROCENT"))
                .AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
                .AddColumn("AKCYZA", ReaderHelper.GetByte(reader, "AKCYZA"))
                .AddColumn("AKCYZA_JM", ReaderHelper.GetString(reader, "AKCYZA_JM"))
                .AddColumn("AKCYZA_PRZELICZNIK", ReaderHelper.GetDecimal(reader, "AKCYZA_PRZELICZNIK"))
                .AddColumn("AKCYZA_STAWKA_ZA_JM", ReaderHelper.GetDecimal(reader, "AKCYZA_STAWKA_ZA_JM"))
                .AddColumn("AKCYZA_PRZELICZNIK_JM_JA", ReaderHelper.GetDecimal(reader, "AKCYZA_PRZELICZNIK_JM_JA"))
                .AddColumn("ODWROTNY", ReaderHelper.GetByte(reader, "ODWROTNY"))
                .AddColumn("ID_PRODUCENTA", ReaderHelper.GetDecimal(reader, "ID_PRODUCENTA"))
                .AddColumn("ID_DOSTAWCY_PREFEROWANEGO", ReaderHelper.GetDecimal(reader, "ID_DOSTAWCY_PREFEROWANEGO"))
                .AddColumn("DOSTEPNY_W_AUKCJACH", ReaderHelper.GetByte(reader, "DOSTEPNY_W_AUKCJACH"))
                .AddColumn("NAZWA_CALA", ReaderHelper.GetString(reader, "NAZWA_CALA"))
                .AddColumn("INDEKS_PRODUCENTA", ReaderHelper.GetString(reader, "INDEKS_PRODUCENTA"))
                .AddColumn("TYP_OPLATY", ReaderHelper.GetByte(reader, "TYP_OPLATY"))
                .AddColumn("ROZCHODY_ROZBIJAJ_PO_DOSTAWACH", ReaderHelper.GetByte(reader, "ROZCHODY_ROZBIJAJ_PO_DOSTAWACH"))
                .AddColumn("PODLEGA_PP", ReaderHelper.GetByte(reader, "PODLEGA_PP"))
                .AddColumn("RODZAJ_TRANSAKCJI_HANDLOWEJ", ReaderHelper.GetString(reader, "RODZAJ_TRANSAKCJI_HANDLOWEJ"))
                .AddColumn("PC_AKTYWNY", ReaderHelper.GetByte(reader, "PC_AKTYWNY"))
                .AddColumn("PC_ILOSC_ML", ReaderHelper.GetDecimal(reader, "PC_ILOSC_ML"))
                .AddColumn("PC_ILOSC_GR_NA100ML", ReaderHelper.GetDecimal(reader, "PC_ILOSC_GR_NA100ML"))
                .AddColumn("PC_KWOTA_STALA", ReaderHelper.GetDecimal(reader, "PC_KWOTA_STALA"))
                .AddColumn("PC_KWOTA_ZMIENNA", ReaderHelper.GetDecimal(reader, "PC_KWOTA_ZMIENNA"))
                .AddColumn("PC_KOF_TAUR", ReaderHelper.GetByte(reader, "PC_KOF_TAUR"))
                .AddColumn("PC_SOKI", ReaderHelper.GetByte(reader, "PC_SOKI"))
                .AddColumn("PC_ROZTWOR_WE", ReaderHelper.GetByte(reader, "PC_ROZTWOR_WE"))
                .AddColumn("ID_JEDNOSTKI_INTRASTAT", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI_INTRASTAT"))
                .AddColumn("PODLEGA_FOR", ReaderHelper.GetByte(reader, "PODLEGA_FOR"))
                .AddColumn("ID_IMPORTERA_GPSR", ReaderHelper.GetDecimal(reader, "ID_IMPORTERA_GPSR"))
                .AddColumn("ID_ODPOWIEDZIALNEGO_GPSR", ReaderHelper.GetDecimal(reader, "ID_ODPOWIEDZIALNEGO_GPSR"))
                .AddColumn("KOD_KAUCJI", ReaderHelper.GetString(reader, "KOD_KAUCJI"))
                .AddColumn("PODLEGA_KAUCJI", ReaderHelper.GetByte(reader, "PODLEGA_KAUCJI"))
                .Insert();

            // The same TableData object that came in is returned, and the new row was added to it
            // by Insert, so the caller can pass it into the call for the next reader row.
            return tableData;
        }
    }
}
