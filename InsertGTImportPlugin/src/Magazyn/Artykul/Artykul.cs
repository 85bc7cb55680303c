/*
 * Selects source articles, paired with every warehouse, and copies each result row into a
 * TableData. SelectSql does all the conversion in SQL. It numbers rows, resolves unit ids through
 * two CTEs, turns VAT rates and article kinds into codes, and fills most target columns with fixed
 * defaults. MapRow then reads the reader's current row column by column with typed ReaderHelper
 * getters and appends it through CreateRow, AddColumn and Insert. The column aliases in SelectSql
 * and the names read in MapRow are one contract and must be changed together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Shared.PluginCore.Helpers;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// tw__Towar is cross joined with sl_Magazyn, so each qualifying article yields one row per
    /// warehouse. With 2 warehouses and 3 articles that is 6 rows, and ID_ARTYKULU, a ROW_NUMBER
    /// ordered by mag_Id then tw_id, runs 1 to 6, with the first warehouse taking 1 to 3. The ids
    /// are positional, so adding or removing an article or warehouse renumbers later rows.
    /// INDEKS_KATALOGOWY and INDEKS_HANDLOWY keep tw_Symbol when it has 1 to 20 characters; an
    /// empty, NULL or longer symbol becomes the row number as text, e.g. a 25-character symbol on
    /// row 7 becomes '7'.
    /// </summary>
    public class Artykul : ISqlTableDefinition
    {
        /// <summary>
        /// Fixed name this definition reports through ISqlTableDefinition; it is separate from the
        /// SQL text and the mapping, so changing it does not change what is selected or read.
        /// </summary>
        public string Name => "ARTYKUL";

        /// <summary>
        /// The $ArticlesTransactionsFromDate token sits inside a quoted literal. Text that does not
        /// cast to a date becomes NULL, ISNULL turns it into 1900-01-01, and a year of 1900
        /// switches the date filter off so every article passes. Otherwise an article is kept when
        /// a document linked to one of its positions, through ob_DokHanId or ob_DokMagId, was
        /// issued between that date and today. Regardless of date, an article on any document with
        /// dok_Typ 15 or 16 and dok_Status 5 or 6 is kept. Rows are ordered by mag_Id, tw_Id, the
        /// same order that numbers ID_ARTYKULU.
        /// </summary>
        public string SelectSql => @"
                    DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                    DECLARE @MaxID NUMERIC(18,0) = 0;
                    DECLARE @FirmaID INT;
                    SELECT @FirmaID = pd_Id
                    FROM dbo.pd__Podmiot;

                    WITH JednostkiCTE AS
                    (
                        SELECT DISTINCT 
                            CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
                            CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                            CAST(tw_JednMiary AS VARCHAR(20)) AS NAZWA,
                            CAST(tw_JednMiary AS VARCHAR(10)) AS SKROT,
                            CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                            CAST(1 AS TINYINT) AS PODZIELNA,
                            CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                            GETDATE() AS LAST_MODIFIED,
                            CAST(0 AS TINYINT) AS ARCHIWALNA
                        FROM tw__Towar

                        UNION

                        SELECT
                            CAST(jm_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                            CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                            CAST(jm_IdJednMiary AS VARCHAR(20)) AS NAZWA,
                            CAST(CONCAT(jm_IdJednMiary, ';') AS VARCHAR(10)) AS SKROT,
                            CAST(jm_Przelicznik AS DECIMAL(16,6)) AS PRZELICZNIK,
                            CAST(1 AS TINYINT) AS PODZIELNA,
                            CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                            GETDATE() AS LAST_MODIFIED,
                            CAST(0 AS TINYINT) AS ARCHIWALNA
                        FROM dbo.tw_JednMiary
                    ),

                    CTE_JM AS (
                        SELECT
                            CAST(@MaxID + ROW_NUMBER() OVER (ORDER BY NAZWA) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                            ID_ARTYKULU,
                            ID_FIRMY,
                            NAZWA,
                            SKROT,
                            PRZELICZNIK,
                            PODZIELNA,
                            WZORZEC_INNEJ,
                            LAST_MODIFIED,
                            ARCHIWALNA
                        FROM JednostkiCTE
                    )

                    SELECT
                        CAST(ROW_NUMBER() OVER (ORDER BY mag_Id, tw_id)  AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
	                    CAST(tw_IdGrupa AS NUMERIC(18,0)) AS ID_KATEGORII,
                        CAST(1 AS NUMERIC(18,0)) AS ID_CENY_DOM,
	                    CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = tw_JednMiary) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                        CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = tw_JednMiaryZak) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_ZAK,
                        CAST((SELECT TOP 1 ID_JEDNOSTKI FROM CTE_JM WHERE SKROT = tw_JednMiarySprz) AS NUMERIC(18,0)) AS ID_JEDNOSTKI_SPRZ,
                        CAST(CASE 
                                WHEN VAT_ZAKUPU.vat_Stawka = 0.00 AND VAT_ZAKUPU.vat_Symbol = '0' THEN '0'
                                WHEN VAT_ZAKUPU.vat_Stawka = 3.00 AND VAT_ZAKUPU.vat_Symbol = '3'  THEN '3'
                                WHEN VAT_ZAKUPU.vat_Stawka = 4.00 AND VAT_ZAKUPU.vat_Symbol = '4'  THEN '4'
                                WHEN VAT_ZAKUPU.vat_Stawka = 5.00 AND VAT_ZAKUPU.vat_Symbol = '5'  THEN '5'
                                WHEN VAT_ZAKUPU.vat_Stawka = 6.00 AND VAT_ZAKUPU.vat_Symbol = '6'  THEN '6'
                                WHEN VAT_ZAKUPU.vat_Stawka = 7.00 AND VAT_ZAKUPU.vat_Symbol = '7'  THEN '7'
                                WHEN VAT_ZAKUPU.vat_Stawka = 8.00 AND VAT_ZAKUPU.vat_Symbol = '8'  THEN '8'
                                WHEN VAT_ZAKUPU.vat_Stawka = 12.00 AND VAT_ZAKUPU.vat_Symbol = '12' THEN '12'
                                WHEN VAT_ZAKUPU.vat_Stawka = 17.00 AND VAT_ZAKUPU.vat_Symbol = '17' THEN '17'
                                WHEN VAT_ZAKUPU.vat_Stawka = 22.00 AND VAT_ZAKUPU.vat_Symbol = '22' THEN '22'
                                WHEN VAT_ZAKUPU.vat_Stawka = 23.00 AND VAT_ZAKUPU.vat_Symbol = '23' THEN '23'
                                WHEN VAT_ZAKUPU.vat_Stawka = 0 AND VAT_ZAKUPU.vat_Symbol = 'zw' THEN 'ZW'
                                WHEN VAT_ZAKUPU.vat_Stawka = 0 AND VAT_ZAKUPU.vat_Symbol = 'npo' THEN 'NP'
                                ELSE '0' END
                        AS CHAR(3)) AS VAT_ZAKUPU,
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
                        AS CHAR(3)) AS VAT_SPRZEDAZY,
                        CAST(tw_Symbol  AS VARCHAR(40)) AS NAZWA,
                        CAST(tw_Nazwa AS VARCHAR(200)) AS NAZWA_ORYG,
                        CAST(NULL  AS VARCHAR(190)) AS NAZWA2,
                        CAST(0 AS DECIMAL(16,6)) AS STAN,
                        CAST(0 AS DECIMAL(16,6)) AS ILOSC_EDYTOWANA,
                        CAST(0 AS DECIMAL(16,6)) AS ZAMOWIONO,
                        CAST(0 AS DECIMAL(16,6)) AS DO_REZERWACJI,
                        CAST(0 AS DECIMAL(16,6)) AS ZAREZERWOWANO,
                        CAST(0 AS DECIMAL(16,6)) AS OD_DOSTAWCOW,
                        CAST(0 AS DECIMAL(16,6)) AS DO_ODBIORCOW,
                        CAST(IIF(tw_Symbol = '' OR tw_Symbol IS NULL OR LEN(tw_Symbol) > 20,  CAST(ROW_NUMBER() OVER (ORDER BY mag_Id, tw_id) AS VARCHAR(20)), RIGHT(tw_Symbol, 20)) AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                        CAST('' AS VARCHAR(20)) AS IND_KAT_TOWAR_ZAST,
                        CAST(IIF(tw_Symbol = '' OR tw_Symbol IS NULL OR LEN(tw_Symbol) > 20,  CAST(ROW_NUMBER() OVER (ORDER BY mag_Id, tw_id) AS VARCHAR(20)), RIGHT(tw_Symbol, 20)) AS VARCHAR(20)) AS INDEKS_HANDLOWY,
                        CAST(CASE 
                                 WHEN tw_Rodzaj = 2 THEN 'Usługa'
                                 WHEN tw_Rodzaj = 4 THEN 'Opakowanie' 
                                 WHEN tw_Rodzaj = 1 THEN 'Towar' 
                                 WHEN tw_Rodzaj = 16 THEN 'Produkt' 
                                 ELSE ''
                        END AS VARCHAR(10)) AS RODZAJ,     
                        CAST(ISNULL(tw_PLU,0) AS INT) AS PLU,
                        CAST(tw_SWW AS VARCHAR(10)) AS SWWKU,
                        CAST(tw_PKWiU AS VARCHAR(14)) AS PKWIU,
                        CAST(ISNULL(tw_PodstKodKresk,'') AS VARCHAR(20)) AS KOD_KRESKOWY,
                        CAST(tw_StanMin AS DECIMAL(16,6)) AS STAN_MINIMALNY,
                        CAST(tw_StanMaks AS DECIMAL(16,6)) AS STAN_MAKSYMALNY,
                        CAST(0 AS TINYINT) AS CERTYFIKAT,
                        CAST(0 AS INT) AS DATA_CERTYFIKATU,
                        CAST('' AS VARCHAR(50)) AS NAZWA_CERTYFIKATU,
                        CAST('' AS VARCHAR(30)) AS LOKALIZACJA,
                        CAST(0 AS DECIMAL(14,4)) AS CENA_ZAKUPU_BRUTTO, -- do zrobienia
                        CAST(0 AS DECIMAL(14,4)) AS CENA_ZAKUPU_NETTO, -- do zrobienia
                        CAST(36163 AS INT) AS DATA_ZM_CZ,
                        CAST(tw_Opis AS VARCHAR(1000)) AS OPIS,
                        CAST('' AS VARCHAR(500)) AS OSTRZEZENIE,
                        CAST(0 AS TINYINT) AS POKAZUJ_OSTRZEZENIE,
                        CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                        CAST(0 AS TINYINT) AS FLAGA_STANU,
                        CAST(0 AS NUMERIC(18,0)) AS ID_ARTYKULU_PROD,
                        CAST('' AS VARCHAR(10)) AS JEDNOSTKA_PROD,
                        CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK_PROD,
                        CAST(0 AS DECIMAL(16,6)) AS ILOSC_PROD,
                        CAST(LTRIM(RTRIM('Kod towaru: ' + tw_Symbol + ' | Nazwa towaru: ' + tw_Nazwa)) AS VARCHAR(1000)) AS UWAGI,
                        CAST(pa_KodPanstwaISO AS VARCHAR(3)) AS KRAJ_POCHODZENIA,
                        CAST(tw_Masa AS DECIMAL(20,3)) AS WAGA,
                        CAST('kg' AS VARCHAR(10)) AS JED_WAGI,
                        CAST(ISNULL(tw_Wysokosc,0) AS DECIMAL(20,3)) AS WYMIAR_W,
                        CAST(ISNULL(tw_Szerokosc,0) AS DECIMAL(20,3)) AS WYMIAR_S,
                        CAST(ISNULL(tw_Glebokosc,0) AS DECIMAL(20,3)) AS WYMIAR_G,
                        CAST('cm' AS VARCHAR(10)) AS JED_WYMIARU,
                        CAST('' AS VARCHAR(50)) AS WYROZNIK,
                        CAST(0 AS DECIMAL(14,4)) AS C_ZAKUPU_NETTO_WAL,
                        CAST(0 AS DECIMAL(14,4)) AS C_ZAKUPU_BRUTTO_WAL,
                        CAST(IIF('' = '' OR '' = 'PLN', '', '') AS VARCHAR(3)) AS SYM_WAL,
                        CAST('' AS VARCHAR(100)) AS POLE1,
                        CAST('' AS VARCHAR(100)) AS POLE2,
                        CAST('' AS VARCHAR(100)) AS POLE3,
                        CAST('' AS VARCHAR(100)) AS POLE4,
                        CAST('' AS VARCHAR(100)) AS POLE5,
                        CAST('' AS VARCHAR(100)) AS POLE6,
                        CAST('' AS VARCHAR(100)) AS POLE7,
                        CAST('' AS VARCHAR(100)) AS POLE8,
                        CAST('' AS VARCHAR(100)) AS POLE9,
                        CAST(tw_Id AS VARCHAR(100)) AS POLE10,
                        CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL,
                        CAST(ISNULL(tw_IdRabat, 0) AS TINYINT) AS PODLEGA_RABATOWANIU,
                        CAST(tw_KodTowaru AS VARCHAR(20)) AS KOD_CN,
                        CAST(tw_Nazwa AS VARCHAR(250)) AS NAZWA_INTRASTAT,
                        CAST(0 AS NUMERIC(18,0)) AS ID_JEDNOSTKI_REF,
                        CAST(0 AS INT) AS PROMOCJA_OD,
                        CAST(0 AS INT) AS PROMOCJA_DO,
                        CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_N,
                        CAST(0.0000 AS DECIMAL(14,4)) AS CENA_PROMOCJI_B,
                        CAST(0 AS TINYINT) AS PROMOCJA_RABAT,
                        CAST(tw_Zablokowany AS TINYINT) AS ZABLOKOWANY,
                        CAST(0 AS CHAR(10)) AS WYLACZ_CENY_IND,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(kh_Symbol AS VARCHAR(50)) AS PRODUCENT,
                        CAST(NULL AS NUMERIC(18,0)) AS ID_OPAKOWANIA_REF,
                        CAST(0 AS DECIMAL(14,4)) AS CENA_N_KGO,
                        CAST(0 AS DECIMAL(14,4)) AS CENA_B_KGO,
                        CAST(ISNULL((SELECT TOP 1 1 FROM DBO.tw_ZdjecieTw WHERE zd_IdTowar = tw_Id), 0) AS TINYINT) AS JEST_ZDJECIE,
                        CAST(0 AS TINYINT) AS AKTYWNY_DLA_SYS_ZEW,
                        CAST(0 AS DECIMAL(10,2)) AS MIN_NARZUT,
                        CAST(0 AS TINYINT) AS WYMUSZAJ_DOSTAWY,
                        CAST(0 AS NUMERIC(18,0)) AS ID_FPROM,
                        CAST(tw_IdGrupa AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,
                        CAST(0 AS TINYINT) AS PRG_LOJAL,
                        CAST(0 AS DECIMAL(16,2)) AS PRG_ILOSC,
                        CAST(0 AS TINYINT) AS MARZOWY,
                        CAST(0 AS TINYINT) AS DOMYSLNY_VAT_ZA_GRANICA,
                        CAST(tw_SklepInternet AS TINYINT) AS DOSTEPNY_W_SKLEPIE_INTER,
                        CAST(
                            (
                            SELECT 
                                CASE
				                WHEN su_Algorytm = 0 THEN 'FIFO'
				                WHEN su_Algorytm = 1 THEN 'LIFO'
				                ELSE 'FIFO' END
                            FROM dbo.su_Parametr
					        WHERE su_Id = 1
                            )
                        AS VARCHAR(10)) AS ZASADA_ZDEJMOWANIA_ZE_STANU,
                        CAST(0.0000 AS DECIMAL(8,4)) AS PROMOCJA_PROCENT,
                        CAST(NULL AS NUMERIC(18,0)) AS ID_ETYKIETY,
                        CAST(ISNULL(tw_Akcyza,0) AS TINYINT) AS AKCYZA,
                        CAST('' AS VARCHAR(10)) AS AKCYZA_JM,
                        CAST(0 AS DECIMAL(14,6)) AS AKCYZA_PRZELICZNIK,
                        CAST(0 AS DECIMAL(14,4)) AS AKCYZA_STAWKA_ZA_JM,
                        CAST(1 AS DECIMAL(14,6)) AS AKCYZA_PRZELICZNIK_JM_JA,
                        CAST(0 AS TINYINT) AS ODWROTNY,
                        CAST(tw_IdProducenta AS NUMERIC(18,0)) AS ID_PRODUCENTA,
                        CAST(0 AS NUMERIC(18,0)) AS ID_DOSTAWCY_PREFEROWANEGO,
                        CAST(0 AS TINYINT) AS DOSTEPNY_W_AUKCJACH,
                        CAST(tw_Nazwa AS VARCHAR(230)) AS NAZWA_CALA,
                        CAST(tw_Symbol AS VARCHAR(230)) AS INDEKS_PRODUCENTA,
                        CAST(0 AS TINYINT) AS TYP_OPLATY,
                        CAST(0 AS TINYINT) AS ROZCHODY_ROZBIJAJ_PO_DOSTAWACH,
                        CAST(tw_MechanizmPodzielonejPlatnosci AS TINYINT) AS PODLEGA_PP,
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
                        dbo.tw__Towar
                    CROSS JOIN 
                        dbo.sl_Magazyn
                    LEFT JOIN sl_StawkaVAT AS VAT_ZAKUPU ON tw_IdVatZak = VAT_ZAKUPU.vat_Id
                    LEFT JOIN sl_StawkaVAT AS VAT_SPRZEDARZY ON tw_IdVatSp = VAT_SPRZEDARZY.vat_Id
                    LEFT JOIN sl_Panstwo ON tw_IdKrajuPochodzenia = pa_Id
                    LEFT JOIN kh__Kontrahent ON tw_IdProducenta = kh_Id
                    WHERE
                    (
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                            OR 
                            EXISTS
                                (
                                    SELECT 1 
                                    FROM dok__Dokument
                                    JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                    WHERE tw_id = ob_TowId
                                        AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                        AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                                )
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
                              tw_id = ob_TowId
                    )
                    ORDER BY mag_Id, tw_Id;";

        /// <summary>
        /// Makes no Read call itself, so it maps whichever row the reader is positioned on. Each
        /// getter follows the cast in SelectSql: NUMERIC and DECIMAL use GetDecimal, TINYINT uses
        /// GetByte, INT uses GetInt, CHAR and VARCHAR use GetString, and UNIQUEIDENTIFIER uses
        /// GetGuid, so changing a cast means changing its getter. Some columns can be NULL: NAZWA2,
        /// SEMAFOR, ID_ETYKIETY and ID_OPAKOWANIA_REF are NULL literals. ID_JEDNOSTKI,
        /// ID_JEDNOSTKI_ZAK and ID_JEDNOSTKI_SPRZ are NULL when no CTE_JM row has a SKROT equal to
        /// the article's unit name; second-branch SKROT values carry an appended ';'.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The chain starts a row with CreateRow, adds columns in SELECT-list order, and ends
            // with Insert, so every column is added before the row is inserted. VAT_ZAKUPU and
            // VAT_SPRZEDAZY arrive already coded, and a code is produced only when both rate and
            // symbol agree: rate 23.00 with symbol '23' gives '23', and rate 0 with 'zw' gives
            // 'ZW' or with 'npo' gives 'NP'. Any other pair, or no joined VAT row, gives '0'.
            // RODZAJ maps tw_Rodzaj values 1, 2, 4 and 16 to a text and anything else to an empty
            // string.
            tableData.CreateRow()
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

            // Returns the same TableData instance it was given rather than a new one, so a caller
            // can pass one object into each MapRow call.
            return tableData;
        }
    }
}
