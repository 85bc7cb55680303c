using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Rozrachunek;

/// <summary>
/// Table definition for the ROZRACHUNEK import. SelectSql reads open settlements from the source
/// database, and MapRow turns each result row into an import row.
/// </summary>
public class Rozrachunek : ISqlTableDefinition
{
    /// <summary>
    /// This name identifies the target table, and the column names in MapRow are written for it.
    /// </summary>
    public string Name => "ROZRACHUNEK";

    /// <summary>
    /// Receivables (nzf_Typ 39) and payables (40) with a non-zero nzf_Wartosc are the only rows
    /// read. The inner join to adr__Ewid drops any row whose nzf_IdAdresu has no address record.
    /// Rows come back in ascending nzf_Id order.
    /// </summary>
    public string SelectSql =>
        """

                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT
                    CAST(nzf_Id AS NUMERIC(18,0)) AS ID_ROZRACHUNKU,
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
                    CAST(
                            CASE
                            WHEN nzf_TypObiektu = 2 THEN ISNULL(1, 0) 
                            ELSE nzf_IdObiektu END
                            AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(
                            CASE 
                            WHEN nzf_TypObiektu = 1 THEN 'kontrahent'
                            WHEN nzf_TypObiektu = 2 THEN 'pracownik'
                            WHEN nzf_TypObiektu = 3 THEN 'urząd'
                            ELSE '' END AS CHAR(1)
                    ) AS TYP_KARTOTEKI,
                    CAST('' AS VARCHAR(10)) AS KARTOTEKA,
                    CAST(
                         CASE
                         WHEN nzf_IdWaluty NOT IN ('', 'PLN') THEN nzf_Wartosc
                         ELSE nzf_WartoscWaluta 
                         END 
                    AS DECIMAL(15,2)) AS KWOTA,
                    CAST(CASE
                         WHEN nzf_IdWaluty NOT IN ('', 'PLN') THEN nzf_WartoscWaluta
                         ELSE 0 
                         END 
                    AS DECIMAL(15,2)) AS KWOTA_W,
                    CAST(
                         CASE
                         WHEN nzf_IdWaluty NOT IN ('', 'PLN') THEN nzf_Wartosc
                         ELSE nzf_WartoscWaluta 
                         END 
                    AS DECIMAL(15,2)) AS POZOSTALO,
                       CAST(CASE
                         WHEN nzf_IdWaluty NOT IN ('', 'PLN') THEN nzf_WartoscWaluta
                         ELSE 0 
                         END 
                    AS DECIMAL(15,2)) AS POZOSTALO_W,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_K,
                    CAST(0 AS DECIMAL(15,2))  AS POZOSTALO_W_K,
                    CAST(0 AS DECIMAL(15,2)) AS POZOSTALO_K,
                    CAST(0 AS DECIMAL(15,2))  AS POZOSTALO_W_K,
                    CAST(nzf_IdWaluty AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(
                        CASE 
                            WHEN nzf_Typ = 39 THEN 'WN' -- 39 - należność 
                            WHEN nzf_Typ = 40 THEN 'MA' --40 - zobowiązanie 
                            ELSE '0'   
                        END AS CHAR(2)
                    ) AS STRONA,
                    CAST(CASE 
                         WHEN nzf_NumerPelny != '' THEN nzf_NumerPelny 
                         ELSE CONCAT('ROZ_', nzf_Id)
                         END AS VARCHAR(30)
                    ) AS SYMBOL,
                    CAST(CASE 
                         WHEN nzf_NumerPelny != '' THEN nzf_NumerPelny 
                         ELSE CONCAT('ROZ_', nzf_Id)
                         END AS VARCHAR(30)
                    ) AS  NR_DOK,
                    CAST(DATEDIFF(DAY, '1800-12-28', nzf_Data) AS INT) AS DATA_DOK,
                    CAST(
                        CASE 
                            WHEN DATEDIFF(DAY, '1800-12-28', nzf_Data) > DATEDIFF(DAY, '1800-12-28', nzf_TerminPlatnosci) 
                                THEN DATEDIFF(DAY, '1800-12-28', nzf_Data)
                            ELSE 
                                DATEDIFF(DAY, '1800-12-28', nzf_TerminPlatnosci)
                        END
                    AS INT) AS TERMIN_PLATNOSCI,                           
                    CAST(CASE 
                        WHEN nzf_Typ = 39 THEN 'Należność' -- 39 - należność 
                        WHEN nzf_Typ = 40 THEN 'Zobowiązanie' --40 - zobowiązanie
                        ELSE 'Rozliczony'
                    END AS CHAR(1)) AS RODZAJ,
                    CAST(ISNULL(LTRIM(RTRIM(nzf_NumerPelny + '(' + CAST(nzf_WartoscWaluta AS VARCHAR(30)) + ')')),'') AS VARCHAR(250)) AS OPIS,
                    CAST(
                        LTRIM(RTRIM(
                            'Opis: ' 
                            + IIF(nzf_Opis <> '', nzf_Opis, 'BRAK')
                            + ' | Obiekt: '
                            + adr_Nazwa
                            + ' | Numer rachunku: '
                            + CAST(
                                     CASE 
                                     WHEN nzf_Typ = 39 AND RB_POD.rb_NumerZnormalizowany <> '' AND RB_POD.rb_NumerZnormalizowany IS NOT NULL THEN ISNULL(RB_POD.rb_NumerZnormalizowany, 'Brak numeru rachunku')
                                     WHEN nzf_Typ = 40 AND RB_KNT.rb_NumerZnormalizowany <> '' AND RB_KNT.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (1) THEN ISNULL(RB_KNT.rb_NumerZnormalizowany, 'Brak numeru rachunku')
                                     WHEN nzf_Typ = 40 AND RB_PRAC.rb_NumerZnormalizowany <> '' AND RB_PRAC.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (2) THEN ISNULL(RB_PRAC.rb_NumerZnormalizowany, 'Brak numeru rachunku')
                                     WHEN nzf_Typ = 40 AND RB_URZ.rb_NumerZnormalizowany <> '' AND RB_URZ.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (3) THEN ISNULL(RB_URZ.rb_NumerZnormalizowany, 'Brak numeru rachunku')
                                     ELSE '' END 
                                AS VARCHAR(100))
                        ))
                    AS VARCHAR(1000)
                    ) AS UWAGI,
                    CAST('gotówka' AS VARCHAR(50)) AS FORMA_PLATNOSCI,
                    CAST(CASE WHEN nzf_Wartosc = 0 THEN 1 ELSE 0 END AS TINYINT) AS CZY_ROZLICZONY,
                    CAST(0 AS TINYINT) AS CZY_ROZLICZONY_K,
                    CAST(CASE WHEN nzf_Wartosc <> 0 AND nzf_TerminPlatnosci < GETDATE() THEN 1 ELSE 0 END AS TINYINT) AS CZY_PRZETERMINOWANY,
                    CAST(CASE WHEN nzf_Korekta = 1 AND nzf_Wartosc <> 0 AND nzf_TerminPlatnosci < GETDATE() THEN 1 ELSE 0 END AS TINYINT) AS CZY_PRZETERMINOWANY_K,
                    CAST(IIF(ISNULL(nzf_Korekta,0) = 0,0,1) AS TINYINT) AS CZY_KOREKTA,
                    CAST(0 AS TINYINT) AS CZY_RK,
                    CAST(0 AS TINYINT) AS CZY_BO,
                    CAST(0 AS TINYINT) AS CZY_KOMPENSATA,
                    CAST('' AS VARCHAR(60))  AS NR_KONTA,
                    CAST('' AS VARCHAR(60))  AS AGREGAT,
                    CAST(adr_Nazwa AS VARCHAR(150)) AS NAZWA_KONTA,
                    CAST('' AS VARCHAR(30))  AS ZNACZNIK_TRANSAKCJI,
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
                    CAST(CASE 
                            WHEN nzf_Typ = 39 THEN 1 -- 39 - należność 
                            WHEN nzf_Typ = 40 THEN -1 --40 - zobowiązanie 
                            ELSE '0'   
                        END AS INT) AS KIERUNEK_ZAPLATY,
                    CAST(0 AS DECIMAL(16,2)) AS SUMA_ODSETEK,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_FAKTURY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZAMOWIENIA,
                    CAST(0 AS INT) AS APLIKACJA_STATUS,
                    CAST(0 AS NUMERIC(18,0)) AS ID_ETYKIETY,
                    CAST(ISNULL(DATEDIFF(DAY, '1800-12-28', nzf_DataOstatniejSplaty), 0) AS INT) AS DATA_OST_ROZL,
                    CAST(
                         CASE 
                         WHEN nzf_Typ = 39 AND RB_POD.rb_NumerZnormalizowany <> '' AND RB_POD.rb_NumerZnormalizowany IS NOT NULL THEN ISNULL(RB_POD.rb_Id, 0)
                         WHEN nzf_Typ = 40 AND RB_KNT.rb_NumerZnormalizowany <> '' AND RB_KNT.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (1) THEN ISNULL(RB_KNT.rb_Id, 0)
                         WHEN nzf_Typ = 40 AND RB_PRAC.rb_NumerZnormalizowany <> '' AND RB_PRAC.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (2) THEN ISNULL(RB_PRAC.rb_Id, 0)
                         WHEN nzf_Typ = 40 AND RB_URZ.rb_NumerZnormalizowany <> '' AND RB_URZ.rb_NumerZnormalizowany IS NOT NULL AND nzf_TypObiektu IN (3) THEN ISNULL(RB_URZ.rb_Id, 0)
                         ELSE 0 END 
                    AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(GETDATE() AS DATETIME) AS DATA_UTWORZENIA_WIERSZA,
                    CAST(GETDATE() AS DATETIME) AS DATA_BLOKADY_WIERSZA,
                    CAST(IIF(nzf_PodtypPP = 1, 1, 0) AS TINYINT) AS PP,
                    CAST('' AS VARCHAR(30)) AS PP_NIP,
                    CAST('' AS VARCHAR(30)) AS PP_NR_FAKTURY,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_K,
                    CAST(0 AS DECIMAL(15,2)) AS PP_KW_VAT_R,
                    CAST('B'  AS VARCHAR(2))  AS KOD_RODZAJU_KWOTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_TERMINARZA
	            FROM dbo.nz__Finanse
                JOIN dbo.adr__Ewid ON nzf_IdAdresu = adr_Id
                LEFT JOIN dbo.rb__RachBankowy AS RB_POD ON RB_POD.rb_IdObiektu = @FirmaID AND RB_POD.rb_Podstawowy = 1 AND RB_POD.rb_TypObiektu = 0
                LEFT JOIN dbo.rb__RachBankowy AS RB_KNT ON RB_KNT.rb_IdObiektu = adr_IdObiektu AND RB_KNT.rb_Podstawowy = 1 AND RB_KNT.rb_TypObiektu = 1
                LEFT JOIN dbo.rb__RachBankowy AS RB_PRAC ON RB_PRAC.rb_IdObiektu = adr_IdObiektu AND RB_PRAC.rb_Podstawowy = 1 AND RB_PRAC.rb_TypObiektu = 2
                LEFT JOIN dbo.rb__RachBankowy AS RB_URZ ON RB_URZ.rb_IdObiektu = adr_IdObiektu AND RB_URZ.rb_Podstawowy = 1 AND RB_URZ.rb_TypObiektu = 3
                WHERE nzf_Typ in (39, 40)
                  AND nzf_Wartosc <> 0
                ORDER BY nzf_Id ASC;
""";

    /// <summary>
    /// Copies the current reader row into a new row of tableData and inserts it. Every column name
    /// here must match an alias in SelectSql, and the reader type must match its SQL CAST. NUMERIC
    /// maps to GetDecimal, INT to GetInt, TINYINT to GetByte, and character types to GetString.
    /// Renaming or retyping a column on one side only breaks the lookup for that column.
    /// </summary>
    public TableData MapRow(Microsoft.Data.SqlClient.SqlDataReader reader, TableData tableData)
    {
        // The column order here follows the SELECT list. The builder chain ends in Insert, so the
        // row is added to tableData only after every column has been read.
        tableData.CreateRow()
            .AddColumn("ID_ROZRACHUNKU", ReaderHelper.GetDecimal(reader, "ID_ROZRACHUNKU"))
            .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
            .AddColumn("ID_NAG_DOK_F", ReaderHelper.GetDecimal(reader, "ID_NAG_DOK_F"))
            .AddColumn("ID_POZ_DOK_F", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_F"))
            .AddColumn("ID_NAG_DOK_M", ReaderHelper.GetDecimal(reader, "ID_NAG_DOK_M"))
            .AddColumn("ID_POZ_DOK_M", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_M"))
            .AddColumn("TYP_DOK", ReaderHelper.GetString(reader, "TYP_DOK"))
            .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
            .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
            .AddColumn("ID_ROZRACHUNEK_KLASYFIKACJA", ReaderHelper.GetDecimal(reader, "ID_ROZRACHUNEK_KLASYFIKACJA"))
            .AddColumn("ID_UZYTKOWNIKA", ReaderHelper.GetDecimal(reader, "ID_UZYTKOWNIKA"))
            .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
            .AddColumn("TYP_KARTOTEKI", ReaderHelper.GetString(reader, "TYP_KARTOTEKI"))
            .AddColumn("KARTOTEKA", ReaderHelper.GetString(reader, "KARTOTEKA"))
            .AddColumn("KWOTA", ReaderHelper.GetDecimal(reader, "KWOTA"))
            .AddColumn("KWOTA_W", ReaderHelper.GetDecimal(reader, "KWOTA_W"))
            .AddColumn("POZOSTALO", ReaderHelper.GetDecimal(reader, "POZOSTALO"))
            .AddColumn("POZOSTALO_W", ReaderHelper.GetDecimal(reader, "POZOSTALO_W"))
            .AddColumn("POZOSTALO_K", ReaderHelper.GetDecimal(reader, "POZOSTALO_K"))
            .AddColumn("POZOSTALO_W_K", ReaderHelper.GetDecimal(reader, "POZOSTALO_W_K"))
            .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
            .AddColumn("STRONA", ReaderHelper.GetString(reader, "STRONA"))
            .AddColumn("SYMBOL", ReaderHelper.GetString(reader, "SYMBOL"))
            .AddColumn("NR_DOK", ReaderHelper.GetString(reader, "NR_DOK"))
            .AddColumn("DATA_DOK", ReaderHelper.GetInt(reader, "DATA_DOK"))
            .AddColumn("TERMIN_PLATNOSCI", ReaderHelper.GetInt(reader, "TERMIN_PLATNOSCI"))
            .AddColumn("RODZAJ", ReaderHelper.GetString(reader, "RODZAJ"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
            .AddColumn("FORMA_PLATNOSCI", ReaderHelper.GetString(reader, "FORMA_PLATNOSCI"))
            .AddColumn("CZY_ROZLICZONY", ReaderHelper.GetByte(reader, "CZY_ROZLICZONY"))
            .AddColumn("CZY_ROZLICZONY_K", ReaderHelper.GetByte(reader, "CZY_ROZLICZONY_K"))
            .AddColumn("CZY_PRZETERMINOWANY", ReaderHelper.GetByte(reader, "CZY_PRZETERMINOWANY"))
            .AddColumn("CZY_PRZETERMINOWANY_K", ReaderHelper.GetByte(reader, "CZY_PRZETERMINOWANY_K"))
            .AddColumn("CZY_KOREKTA", ReaderHelper.GetByte(reader, "CZY_KOREKTA"))
            .AddColumn("CZY_RK", ReaderHelper.GetByte(reader, "CZY_RK"))
            .AddColumn("CZY_BO", ReaderHelper.GetByte(reader, "CZY_BO"))
            .AddColumn("CZY_KOMPENSATA", ReaderHelper.GetByte(reader, "CZY_KOMPENSATA"))
            .AddColumn("NR_KONTA", ReaderHelper.GetString(reader, "NR_KONTA"))
            .AddColumn("AGREGAT", ReaderHelper.GetString(reader, "AGREGAT"))
            .AddColumn("NAZWA_KONTA", ReaderHelper.GetString(reader, "NAZWA_KONTA"))
            .AddColumn("ZNACZNIK_TRANSAKCJI", ReaderHelper.GetString(reader, "ZNACZNIK_TRANSAKCJI"))
            .AddColumn("SEMAFOR", ReaderHelper.GetInt(reader, "SEMAFOR"))
            .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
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
            .AddColumn("KIERUNEK_ZAPLATY", ReaderHelper.GetInt(reader, "KIERUNEK_ZAPLATY"))
            .AddColumn("SUMA_ODSETEK", ReaderHelper.GetDecimal(reader, "SUMA_ODSETEK"))
            .AddColumn("ID_FAKTURY", ReaderHelper.GetDecimal(reader, "ID_FAKTURY"))
            .AddColumn("ID_ZAMOWIENIA", ReaderHelper.GetDecimal(reader, "ID_ZAMOWIENIA"))
            .AddColumn("APLIKACJA_STATUS", ReaderHelper.GetInt(reader, "APLIKACJA_STATUS"))
            .AddColumn("ID_ETYKIETY", ReaderHelper.GetDecimal(reader, "ID_ETYKIETY"))
            .AddColumn("DATA_OST_ROZL", ReaderHelper.GetInt(reader, "DATA_OST_ROZL"))
            .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
            .AddColumn("DATA_UTWORZENIA_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_UTWORZENIA_WIERSZA"))
            .AddColumn("DATA_BLOKADY_WIERSZA", ReaderHelper.GetDateTime(reader, "DATA_BLOKADY_WIERSZA"))
            .AddColumn("PP", ReaderHelper.GetByte(reader, "PP"))
            .AddColumn("PP_NIP", ReaderHelper.GetString(reader, "PP_NIP"))
            .AddColumn("PP_NR_FAKTURY", ReaderHelper.GetString(reader, "PP_NR_FAKTURY"))
            .AddColumn("PP_KW_VAT_K", ReaderHelper.GetDecimal(reader, "PP_KW_VAT_K"))
            .AddColumn("PP_KW_VAT_R", ReaderHelper.GetDecimal(reader, "PP_KW_VAT_R"))
            .AddColumn("KOD_RODZAJU_KWOTY", ReaderHelper.GetString(reader, "KOD_RODZAJU_KWOTY"))
            .AddColumn("ID_TERMINARZA", ReaderHelper.GetDecimal(reader, "ID_TERMINARZA"))
            .Insert();

        // Returns the same tableData instance that was passed in, now holding the added row.
        return tableData;
    }
}
