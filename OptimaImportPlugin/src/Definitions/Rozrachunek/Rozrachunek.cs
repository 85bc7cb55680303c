/*
 * Turns each open entry of the payment schedule into one ROZRACHUNEK row. SelectSql resolves the
 * company id from the configuration database, then reads CDN.BnkZdarzenia with left joins to the
 * contractor, employee and office registers; each join also tests BZd_PodmiotTyp, so only the join
 * for the entry's own type can match. The bank-account join supplies the account type that
 * ID_RACHUNKU tests, and the payment-form join the form's name. MapRow then copies every aliased
 * column into a new row; it and the query share only the alias names.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Rozrachunek
{
    /// <summary>
    /// Maps the open payments of CDN.BnkZdarzenia (the payment schedule) into ROZRACHUNEK, each
    /// tied to the company id resolved from the configuration database. Only payments of a
    /// contractor, an employee or a tax office are read (BZd_PodmiotTyp 1, 3 and 5), because
    /// ROZRACHUNEK knows no other register, and only those not settled in full (BZd_Rozliczono
    /// below 2, as KONTRAHENT counts them) with an amount still to settle.
    /// </summary>
    public class Rozrachunek : ISqlTableDefinition
    {
        public string Name => "ROZRACHUNEK";

        /// <summary>
        /// The amount carried over is what remains to settle, BZd_KwotaSys - BZd_KwotaRozSys in PLN
        /// and BZd_Kwota - BZd_KwotaRoz in a foreign currency (0 for PLN), so KWOTA and POZOSTALO are
        /// equal and the row starts unsettled. BZd_Kierunek 1 is a receivable (WN), paid to the
        /// company's account BZd_BRaID when that is a bank account (BRa_Typ = 2), as RACHUNEK_FIRMY
        /// numbers them; -1 is a payable (MA), paid to the account of the contractor, employee or
        /// office, which RACHUNEK_KONTRAHENTA, RACHUNEK_PRACOWNIKA and RACHUNEK_URZEDU number by
        /// their owner's id. The payment term is never earlier than the document date.
        /// </summary>
        public string SelectSql => @"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                SELECT
                    CAST(BZd_BZdID AS NUMERIC(18,0)) AS ID_ROZRACHUNKU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_NAG_DOK_F,
                    CAST(0 AS NUMERIC(18,0)) AS ID_POZ_DOK_F,
                    CAST(0 AS NUMERIC(18,0)) AS ID_NAG_DOK_M,
                    CAST(0 AS NUMERIC(18,0)) AS ID_POZ_DOK_M,
                    CAST('' AS CHAR(1)) AS TYP_DOK,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ROZRACHUNEK_KLASYFIKACJA,
                    CAST(3000001 AS NUMERIC(18,0)) AS ID_UZYTKOWNIKA,
                    CAST(BZd_PodmiotID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(CASE BZd_PodmiotTyp
                            WHEN 1 THEN 'k' -- kontrahent
                            WHEN 3 THEN 'p' -- pracownik
                            WHEN 5 THEN 'u' -- urząd
                    END AS CHAR(1)) AS TYP_KARTOTEKI,
                    CAST('' AS VARCHAR(10)) AS KARTOTEKA,
                    CAST(BZd_KwotaSys - BZd_KwotaRozSys AS DECIMAL(15,2)) AS KWOTA,
                    CAST(IIF(BZd_Waluta IN ('', 'PLN'), 0, BZd_Kwota - BZd_KwotaRoz) AS DECIMAL(15,2)) AS KWOTA_W,
                    CAST(BZd_KwotaSys - BZd_KwotaRozSys AS DECIMAL(15,2)) AS POZOSTALO,
                    CAST(IIF(BZd_Waluta IN ('', 'PLN'), 0, BZd_Kwota - BZd_KwotaRoz) AS DECIMAL(15,2)) AS POZOSTALO_W,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_K,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_W_K,
                    CAST(IIF(BZd_Waluta = '', 'PLN', BZd_Waluta) AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(IIF(BZd_Kierunek > 0, 'WN', 'MA') AS CHAR(2)) AS STRONA, -- WN - należność, MA - zobowiązanie
                    CAST(IIF(BZd_NumerPelny <> '', BZd_NumerPelny, CONCAT('ROZ_', BZd_BZdID)) AS VARCHAR(30)) AS SYMBOL,
                    CAST(IIF(BZd_NumerPelny <> '', BZd_NumerPelny, CONCAT('ROZ_', BZd_BZdID)) AS VARCHAR(30)) AS NR_DOK,
                    CAST(DATEDIFF(DAY, '1800-12-28', BZd_DataDok) AS INT) AS DATA_DOK,
                    CAST(DATEDIFF(DAY, '1800-12-28', IIF(BZd_Termin > BZd_DataDok, BZd_Termin, BZd_DataDok)) AS INT) AS TERMIN_PLATNOSCI,
                    CAST(IIF(BZd_Kierunek > 0, 'N', 'Z') AS CHAR(1)) AS RODZAJ, -- N - należność, Z - zobowiązanie
                    CAST(CONCAT(BZd_NumerPelny, '(', CAST(BZd_KwotaSys - BZd_KwotaRozSys AS VARCHAR(30)), ')') AS VARCHAR(250)) AS OPIS,
                    CAST(CONCAT(
                            'Opis: ', IIF(BZd_Opis <> '', BZd_Opis, 'BRAK'),
                            ' | Obiekt: ', COALESCE(Knt_Nazwa1, PRI_Nazwisko + ' ' + PRI_Imie1, Urz_Nazwa)
                    ) AS VARCHAR(1000)) AS UWAGI,
                    CAST(ISNULL(FPl_Nazwa, 'gotówka') AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(0 AS TINYINT) AS CZY_ROZLICZONY,
                    CAST(0 AS TINYINT) AS CZY_ROZLICZONY_K,
                    CAST(IIF(BZd_Termin < CAST(GETDATE() AS DATE), 1, 0) AS TINYINT) AS CZY_PRZETERMINOWANY,
                    CAST(0 AS TINYINT) AS CZY_PRZETERMINOWANY_K,
                    CAST(0 AS TINYINT) AS CZY_KOREKTA,
                    CAST(0 AS TINYINT) AS CZY_RK,
                    CAST(0 AS TINYINT) AS CZY_BO,
                    CAST(0 AS TINYINT) AS CZY_KOMPENSATA,
                    CAST('' AS VARCHAR(60)) AS NR_KONTA,
                    CAST('' AS VARCHAR(60)) AS AGREGAT,
                    CAST(COALESCE(Knt_Nazwa1, PRI_Nazwisko + ' ' + PRI_Imie1, Urz_Nazwa) AS VARCHAR(150)) AS NAZWA_KONTA,
                    CAST('' AS VARCHAR(30)) AS ZNACZNIK_TRANSAKCJI,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(100)) AS POLE1,
                    CAST(NULL AS VARCHAR(100)) AS POLE2,
                    CAST(NULL AS VARCHAR(100)) AS POLE3,
                    CAST(NULL AS VARCHAR(100)) AS POLE4,
                    CAST(NULL AS VARCHAR(100)) AS POLE5,
                    CAST(NULL AS VARCHAR(100)) AS POLE6,
                    CAST(NULL AS VARCHAR(100)) AS POLE7,
                    CAST(NULL AS VARCHAR(100)) AS POLE8,
                    CAST(NULL AS VARCHAR(100)) AS POLE9,
                    CAST(NULL AS VARCHAR(100)) AS POLE10,
                    CAST(IIF(BZd_Kierunek > 0, 1, -1) AS INT) AS KIERUNEK_ZAPLATY,
                    CAST(0 AS DECIMAL(16,2)) AS SUMA_ODSETEK,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_FAKTURY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(0 AS INT) AS APLIKACJA_STATUS,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(0 AS INT) AS DATA_OST_ROZL,
                    CAST(CASE
                            WHEN BZd_Kierunek < 0 THEN BZd_PodmiotID
                            WHEN BRa_Typ = 2 THEN BZd_BRaID
                            ELSE 0
                    END AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(GETDATE() AS DATETIME) AS DATA_UTWORZENIA_WIERSZA,
                    CAST(GETDATE() AS DATETIME) AS DATA_BLOKADY_WIERSZA,
                    CAST(0 AS TINYINT) AS PP,
                    CAST('' AS VARCHAR(30)) AS PP_NIP,
                    CAST('' AS VARCHAR(30)) AS PP_NR_FAKTURY,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_K,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_R,
                    CAST('B' AS VARCHAR(2)) AS KOD_RODZAJU_KWOTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TERMINARZA
                FROM 
                    CDN.BnkZdarzenia
                LEFT JOIN CDN.Kontrahenci ON Knt_KntId = BZd_PodmiotID AND BZd_PodmiotTyp = 1
                LEFT JOIN CDN.PracIdx ON PRI_PraId = BZd_PodmiotID AND BZd_PodmiotTyp = 3
                LEFT JOIN CDN.Urzedy ON Urz_UrzId = BZd_PodmiotID AND BZd_PodmiotTyp = 5
                LEFT JOIN CDN.BnkRachunki ON BRa_BRaID = BZd_BRaID
                LEFT JOIN CDN.FormyPlatnosci ON FPl_FPlId = BZd_FPlId
                WHERE 
                    BZd_PodmiotTyp IN (1, 3, 5) -- 1 - kontrahent, 3 - pracownik, 5 - urząd
                    AND BZd_Rozliczono < 2 -- 0 - nierozliczone, 1 - rozliczone częściowo
                    AND BZd_KwotaSys - BZd_KwotaRozSys <> 0
                ORDER BY BZd_BZdID;";

        /// <summary>
        /// DATA_DOK and TERMIN_PLATNOSCI count days from 1800-12-28, which is day 0, each later day
        /// adding 1; DATA_OST_ROZL is that base day. CZY_PRZETERMINOWANY compares the unclamped
        /// BZd_Termin with the server's date when the query runs: a term of yesterday gives 1, one
        /// of today 0. STRONA, RODZAJ and KIERUNEK_ZAPLATY all test BZd_Kierunek &gt; 0, so any
        /// other value, 0 included, gives MA, Z and -1, while ID_RACHUNKU tests &lt; 0 first, so
        /// direction 0 falls to the bank-account check. TYP_KARTOTEKI has no ELSE, but the WHERE
        /// clause leaves only types 1, 3 and 5.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // SYMBOL and NR_DOK fall back to 'ROZ_' plus the id when the number is empty or NULL,
            // since NULL also fails the <> '' test: entry 57 without a number gets 'ROZ_57'. OPIS
            // has no such fallback; it is the number, as CONCAT turns NULL into empty text,
            // followed by the remaining PLN amount in brackets. UWAGI shows 'BRAK' for an empty or
            // NULL description; its object name is the contractor's, else the employee's surname
            // and first name, else the office's. Under default NULL handling, + yields NULL when
            // either employee name part is NULL. FORMA_PLATNOSCI falls back to 'gotówka' when no
            // payment form matches.
            tableData.CreateRow()
                .AddColumn("ID_ROZRACHUNKU",             reader.GetDecimal("ID_ROZRACHUNKU"))
                .AddColumn("ID_FIRMY",                   reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_NAG_DOK_F",               reader.GetDecimal("ID_NAG_DOK_F"))
                .AddColumn("ID_POZ_DOK_F",               reader.GetDecimal("ID_POZ_DOK_F"))
                .AddColumn("ID_NAG_DOK_M",               reader.GetDecimal("ID_NAG_DOK_M"))
                .AddColumn("ID_POZ_DOK_M",               reader.GetDecimal("ID_POZ_DOK_M"))
                .AddColumn("TYP_DOK",                    reader.GetString("TYP_DOK"))
                .AddColumn("ID_MAGAZYNU",                reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("ID_PRACOWNIKA",              reader.GetDecimal("ID_PRACOWNIKA"))
                .AddColumn("ID_ROZRACHUNEK_KLASYFIKACJA",reader.GetDecimal("ID_ROZRACHUNEK_KLASYFIKACJA"))
                .AddColumn("ID_UZYTKOWNIKA",             reader.GetDecimal("ID_UZYTKOWNIKA"))
                .AddColumn("ID_KONTRAHENTA",             reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("TYP_KARTOTEKI",              reader.GetString("TYP_KARTOTEKI"))
                .AddColumn("KARTOTEKA",                  reader.GetString("KARTOTEKA"))
                .AddColumn("KWOTA",                      reader.GetDecimal("KWOTA"))
                .AddColumn("KWOTA_W",                    reader.GetDecimal("KWOTA_W"))
                .AddColumn("POZOSTALO",                  reader.GetDecimal("POZOSTALO"))
                .AddColumn("POZOSTALO_W",                reader.GetDecimal("POZOSTALO_W"))
                .AddColumn("POZOSTALO_K",                reader.GetDecimal("POZOSTALO_K"))
                .AddColumn("POZOSTALO_W_K",              reader.GetDecimal("POZOSTALO_W_K"))
                .AddColumn("SYM_WALUTY",                 reader.GetString("SYM_WALUTY"))
                .AddColumn("STRONA",                     reader.GetString("STRONA"))
                .AddColumn("SYMBOL",                     reader.GetString("SYMBOL"))
                .AddColumn("NR_DOK",                     reader.GetString("NR_DOK"))
                .AddColumn("DATA_DOK",                   reader.GetInt("DATA_DOK"))
                .AddColumn("TERMIN_PLATNOSCI",           reader.GetInt("TERMIN_PLATNOSCI"))
                .AddColumn("RODZAJ",                     reader.GetString("RODZAJ"))
                .AddColumn("OPIS",                       reader.GetString("OPIS"))
                .AddColumn("UWAGI",                      reader.GetString("UWAGI"))
                .AddColumn("FORMA_PLATNOSCI",            reader.GetString("FORMA_PLATNOSCI"))
                .AddColumn("CZY_ROZLICZONY",             reader.GetByte("CZY_ROZLICZONY"))
                .AddColumn("CZY_ROZLICZONY_K",           reader.GetByte("CZY_ROZLICZONY_K"))
                .AddColumn("CZY_PRZETERMINOWANY",        reader.GetByte("CZY_PRZETERMINOWANY"))
                .AddColumn("CZY_PRZETERMINOWANY_K",      reader.GetByte("CZY_PRZETERMINOWANY_K"))
                .AddColumn("CZY_KOREKTA",                reader.GetByte("CZY_KOREKTA"))
                .AddColumn("CZY_RK",                     reader.GetByte("CZY_RK"))
                .AddColumn("CZY_BO",                     reader.GetByte("CZY_BO"))
                .AddColumn("CZY_KOMPENSATA",             reader.GetByte("CZY_KOMPENSATA"))
                .AddColumn("NR_KONTA",                   reader.GetString("NR_KONTA"))
                .AddColumn("AGREGAT",                    reader.GetString("AGREGAT"))
                .AddColumn("NAZWA_KONTA",                reader.GetString("NAZWA_KONTA"))
                .AddColumn("ZNACZNIK_TRANSAKCJI",        reader.GetString("ZNACZNIK_TRANSAKCJI"))
                .AddColumn("SEMAFOR",                    reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",                reader.GetByte("FLAGA_STANU"))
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
                .AddColumn("KIERUNEK_ZAPLATY",           reader.GetInt("KIERUNEK_ZAPLATY"))
                .AddColumn("SUMA_ODSETEK",               reader.GetDecimal("SUMA_ODSETEK"))
                .AddColumn("ID_FAKTURY",                 reader.GetDecimal("ID_FAKTURY"))
                .AddColumn("ID_ZAMOWIENIA",              reader.GetDecimal("ID_ZAMOWIENIA"))
                .AddColumn("APLIKACJA_STATUS",           reader.GetInt("APLIKACJA_STATUS"))
                .AddColumn("ID_ETYKIETY",                reader.GetDecimal("ID_ETYKIETY"))
                .AddColumn("DATA_OST_ROZL",              reader.GetInt("DATA_OST_ROZL"))
                .AddColumn("ID_RACHUNKU",                reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("DATA_UTWORZENIA_WIERSZA",    ReaderHelper.GetDateTime(reader, "DATA_UTWORZENIA_WIERSZA"))
                .AddColumn("DATA_BLOKADY_WIERSZA",       ReaderHelper.GetDateTime(reader, "DATA_BLOKADY_WIERSZA"))
                .AddColumn("PP",                         reader.GetByte("PP"))
                .AddColumn("PP_NIP",                     reader.GetString("PP_NIP"))
                .AddColumn("PP_NR_FAKTURY",              reader.GetString("PP_NR_FAKTURY"))
                .AddColumn("PP_KW_VAT_K",                reader.GetDecimal("PP_KW_VAT_K"))
                .AddColumn("PP_KW_VAT_R",                reader.GetDecimal("PP_KW_VAT_R"))
                .AddColumn("KOD_RODZAJU_KWOTY",          reader.GetString("KOD_RODZAJU_KWOTY"))
                .AddColumn("ID_TERMINARZA",              reader.GetDecimal("ID_TERMINARZA"))
                .Insert();

            // Returns the same instance it was given, now holding this record's row, so successive
            // calls add to a single TableData.
            return tableData;
        }
    }
}
