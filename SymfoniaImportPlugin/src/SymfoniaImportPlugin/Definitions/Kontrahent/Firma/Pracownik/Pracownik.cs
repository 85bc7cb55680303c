/*
 * Produces one PRACOWNIK row for each record in HM.PR, with no filter, and MapRow copies each
 * result record into the target TableData. Every row gets the same ID_FIRMY, found by the
 * open-ended ENDDATE exactly as in Firma. Unlike Firma, a missing company does not drop rows here
 * but leaves ID_FIRMY NULL. ID_PRACOWNIKA is HM.PR's own ID, which AdresyPracownika also uses as
 * both its address ID and its link back to the employee. Most other columns are fixed NULLs, zeros
 * or empty strings cast to set types.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Import definition for the PRACOWNIK table. It copies the employees register HM.PR under the
    /// current company's ID.
    /// </summary>
    public class Pracownik : ISqlTableDefinition
    {
        /// <summary>
        /// The same value is returned on every call. AdresyPracownika rows point to this table
        /// through ID_PRACOWNIKA, which both definitions take from HM.PR.ID.
        /// </summary>
        public string Name => "PRACOWNIK";

        /// <summary>
        /// The employee's code becomes NR_EWIDENCYJNY. ID_RACHUNKU is the employee's ID when the
        /// employee has an account number, the ID that RachunekPracownika gives that account.
        /// ARCHIWUM is 1 for an inactive employee. Date columns are day counts from 1800-12-28; the
        /// register keeps no birth or ID-card dates, so those stay NULL.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(PR.ID AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS INT) AS KOD_PRACOWNIKA,
                    CAST(PR.NAZWISKO AS VARCHAR(40)) AS NAZWISKO,
                    CAST(NULL AS VARCHAR(40)) AS NAZWISKO_RODOWE,
                    CAST(PR.IMIE AS VARCHAR(30)) AS IMIE_1,
                    CAST(NULL AS VARCHAR(30)) AS IMIE_2,
                    CAST(NULL AS VARCHAR(30)) AS IMIE_OJCA,
                    CAST(NULL AS VARCHAR(30)) AS IMIE_MATKI,
                    CAST(NULL AS VARCHAR(40)) AS NAZWISKO_MATKI,
                    CAST(NULL AS VARCHAR(30)) AS MIEJSCE_URODZ,
                    CAST(NULL AS INT) AS DATA_URODZENIA,
                    CAST(NULL AS VARCHAR(10)) AS PLEC,
                    CAST(PR.PESEL AS VARCHAR(20)) AS PESEL,
                    CAST(REPLACE(REPLACE(PR.NIP, '-', ''), ' ', '') AS VARCHAR(20)) AS NIP,
                    CAST(NULL AS VARCHAR(20)) AS DOWOD,
                    CAST(NULL AS VARCHAR(50)) AS WYDANY,
                    CAST(NULL AS INT) AS DATA_WYDANIA,
                    CAST('' AS VARCHAR(20)) AS PASZPORT,
                    CAST(IIF(ISNULL(PR.NRRACHUNKU, '') <> '', PR.ID, NULL) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(PR.KOD AS VARCHAR(30)) AS NR_EWIDENCYJNY,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZUS,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_US,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_UZYTKOWNIKA,
                    CAST(NULL AS DATETIME) AS KP_DATA_WYDANIA,
                    CAST(NULL AS DATETIME) AS KP_DATA_URODZENIA,
                    CAST(NULL AS VARCHAR(5)) AS DOS_KOD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_STRUKTURY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_KALENDARZA,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_SCHEMATU,
                    CAST(NULL AS VARCHAR(50)) AS TREE_STRUKTURY,
                    CAST(NULL AS VARCHAR(20)) AS NR_ANALITYKI,
                    CAST(PR.TELEFON AS VARCHAR(30)) AS TELEFON,
                    CAST(IIF(PR.AKTYWNY = 0, 1, 0) AS TINYINT) AS ARCHIWUM,
                    CAST(0 AS INT) AS RODZAJ_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(GETDATE() AS DATE)) AS INT) AS DATA_WPROWADZENIA_DANYCH,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(GETDATE() AS DATE)) AS INT) AS DATA_MODYFIKACJI_DANYCH,
                    CAST('' AS VARCHAR(30)) AS UZYTKOWNIK_WPROWADZ,
                    CAST('' AS VARCHAR(30)) AS UZYTKOWNIK_MODYFIK,
                    CAST(0 AS TINYINT) AS FUNDUSZ_BEZOSOBOWY,
                    CAST(NULL AS INT) AS AUTONUMER,
                    CAST(0 AS TINYINT) AS GANG,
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
                    CAST(0 AS TINYINT) AS CRM_KALENDARZ_AKTYWNY,
                    CAST(0 AS INT) AS CRM_GRAFIK_KOLOR,
                    CAST(0 AS NUMERIC(18,0)) AS ID_CRM_KALENDARZ,
                    CAST(0 AS INT) AS CRM_ZADANIE_KOLOR,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_PRACOWNIK,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(GETDATE() AS DATE)) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM HM.PR AS PR;";

        /// <summary>
        /// Adds one target row per reader row. Every column alias in SelectSql appears here with a
        /// reader method that fits its CAST type.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The query has already shaped the values. ID_RACHUNKU is NULL when NRRACHUNKU is
            // NULL, empty or only spaces, because SQL Server ignores trailing spaces when it
            // compares with ''; an employee with ID 15 and a filled account number gets 15.
            // ARCHIWUM is 0 when AKTYWNY is NULL, because the comparison is unknown and IIF takes
            // the else branch. A NULL NIP stays NULL through REPLACE. The two data-date columns
            // and RODO_DATA hold the same day count. Surnames longer than 40 characters and first
            // names longer than 30 are cut.
            tableData
                .CreateRow()
                .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("KOD_PRACOWNIKA", ReaderHelper.GetInt(reader, "KOD_PRACOWNIKA"))
                .AddColumn("NAZWISKO", ReaderHelper.GetString(reader, "NAZWISKO"))
                .AddColumn("NAZWISKO_RODOWE", ReaderHelper.GetString(reader, "NAZWISKO_RODOWE"))
                .AddColumn("IMIE_1", ReaderHelper.GetString(reader, "IMIE_1"))
                .AddColumn("IMIE_2", ReaderHelper.GetString(reader, "IMIE_2"))
                .AddColumn("IMIE_OJCA", ReaderHelper.GetString(reader, "IMIE_OJCA"))
                .AddColumn("IMIE_MATKI", ReaderHelper.GetString(reader, "IMIE_MATKI"))
                .AddColumn("NAZWISKO_MATKI", ReaderHelper.GetString(reader, "NAZWISKO_MATKI"))
                .AddColumn("MIEJSCE_URODZ", ReaderHelper.GetString(reader, "MIEJSCE_URODZ"))
                .AddColumn("DATA_URODZENIA", ReaderHelper.GetInt(reader, "DATA_URODZENIA"))
                .AddColumn("PLEC", ReaderHelper.GetString(reader, "PLEC"))
                .AddColumn("PESEL", ReaderHelper.GetString(reader, "PESEL"))
                .AddColumn("NIP", ReaderHelper.GetString(reader, "NIP"))
                .AddColumn("DOWOD", ReaderHelper.GetString(reader, "DOWOD"))
                .AddColumn("WYDANY", ReaderHelper.GetString(reader, "WYDANY"))
                .AddColumn("DATA_WYDANIA", ReaderHelper.GetInt(reader, "DATA_WYDANIA"))
                .AddColumn("PASZPORT", ReaderHelper.GetString(reader, "PASZPORT"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("NR_EWIDENCYJNY", ReaderHelper.GetString(reader, "NR_EWIDENCYJNY"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("ID_ZUS", ReaderHelper.GetDecimal(reader, "ID_ZUS"))
                .AddColumn("ID_US", ReaderHelper.GetDecimal(reader, "ID_US"))
                .AddColumn("ID_UZYTKOWNIKA", ReaderHelper.GetDecimal(reader, "ID_UZYTKOWNIKA"))
                .AddColumn("KP_DATA_WYDANIA", ReaderHelper.GetDateTime(reader, "KP_DATA_WYDANIA"))
                .AddColumn("KP_DATA_URODZENIA", ReaderHelper.GetDateTime(reader, "KP_DATA_URODZENIA"))
                .AddColumn("DOS_KOD", ReaderHelper.GetString(reader, "DOS_KOD"))
                .AddColumn("ID_STRUKTURY", ReaderHelper.GetDecimal(reader, "ID_STRUKTURY"))
                .AddColumn("ID_KALENDARZA", ReaderHelper.GetDecimal(reader, "ID_KALENDARZA"))
                .AddColumn("ID_SCHEMATU", ReaderHelper.GetDecimal(reader, "ID_SCHEMATU"))
                .AddColumn("TREE_STRUKTURY", ReaderHelper.GetString(reader, "TREE_STRUKTURY"))
                .AddColumn("NR_ANALITYKI", ReaderHelper.GetString(reader, "NR_ANALITYKI"))
                .AddColumn("TELEFON", ReaderHelper.GetString(reader, "TELEFON"))
                .AddColumn("ARCHIWUM", ReaderHelper.GetByte(reader, "ARCHIWUM"))
                .AddColumn("RODZAJ_PRACOWNIKA", ReaderHelper.GetInt(reader, "RODZAJ_PRACOWNIKA"))
                .AddColumn("DATA_WPROWADZENIA_DANYCH", ReaderHelper.GetInt(reader, "DATA_WPROWADZENIA_DANYCH"))
                .AddColumn("DATA_MODYFIKACJI_DANYCH", ReaderHelper.GetInt(reader, "DATA_MODYFIKACJI_DANYCH"))
                .AddColumn("UZYTKOWNIK_WPROWADZ", ReaderHelper.GetString(reader, "UZYTKOWNIK_WPROWADZ"))
                .AddColumn("UZYTKOWNIK_MODYFIK", ReaderHelper.GetString(reader, "UZYTKOWNIK_MODYFIK"))
                .AddColumn("FUNDUSZ_BEZOSOBOWY", ReaderHelper.GetByte(reader, "FUNDUSZ_BEZOSOBOWY"))
                .AddColumn("AUTONUMER", ReaderHelper.GetInt(reader, "AUTONUMER"))
                .AddColumn("GANG", ReaderHelper.GetByte(reader, "GANG"))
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
                .AddColumn("CRM_KALENDARZ_AKTYWNY", ReaderHelper.GetByte(reader, "CRM_KALENDARZ_AKTYWNY"))
                .AddColumn("CRM_GRAFIK_KOLOR", ReaderHelper.GetInt(reader, "CRM_GRAFIK_KOLOR"))
                .AddColumn("ID_CRM_KALENDARZ", ReaderHelper.GetDecimal(reader, "ID_CRM_KALENDARZ"))
                .AddColumn("CRM_ZADANIE_KOLOR", ReaderHelper.GetInt(reader, "CRM_ZADANIE_KOLOR"))
                .AddColumn("GUID_RODO_PRACOWNIK", ReaderHelper.GetGuid(reader, "GUID_RODO_PRACOWNIK"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the same TableData it received rather than the chain's result, so any row
            // that CreateRow and Insert recorded is visible through the caller's reference.
            return tableData;
        }
    }
}
