/*
 * Builds PRACOWNIK rows from one T-SQL batch and a row mapper. The batch first stores the company
 * id from the configuration database in @FirmaID. It then pairs each CDN.PracIdx employee with its
 * current CDN.PracEtaty record through CROSS APPLY, and fills most target columns with fixed
 * NULLs, zeros or empty strings. MapRow copies every aliased column of one result row into a new
 * TableData row. The aliases and casts in SelectSql and the names and getters in MapRow must stay
 * in step, and the ID_RACHUNKU test must stay in step with the account filter of
 * RACHUNEK_PRACOWNIKA.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Maps the employees of CDN.PracIdx into PRACOWNIK, each with the personal data of its
    /// CDN.PracEtaty record valid today, tagged with the company id looked up in the
    /// configuration database by database name.
    /// </summary>
    public class Pracownik : ISqlTableDefinition
    {
        public string Name => "PRACOWNIK";

        /// <summary>
        /// PracEtaty keeps the history of an employee's data; the record taken is the latest one
        /// that starts on or before today, and an employee with none is left out. Dates are day
        /// counts from 1800-12-28, so 1801-01-01 becomes 4, and a NULL date stays NULL.
        /// NR_EWIDENCYJNY is the employee's code. ID_RACHUNKU is the employee id when the record
        /// holds an account number that RACHUNEK_PRACOWNIKA reads, the id it gives that account.
        /// ARCHIWUM follows PRI_Archiwalny.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName'

                SELECT 
                    CAST(PRI_PraId AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS INT) AS KOD_PRACOWNIKA,
                    CAST(PRE_Nazwisko AS VARCHAR(40)) AS NAZWISKO,
                    CAST(PRE_NazwiskoRodowe AS VARCHAR(40)) AS NAZWISKO_RODOWE,
                    CAST(PRE_Imie1 AS VARCHAR(30)) AS IMIE_1,
                    CAST(PRE_Imie2 AS VARCHAR(30)) AS IMIE_2,
                    CAST(PRE_ImieOjca AS VARCHAR(30)) AS IMIE_OJCA,
                    CAST(PRE_ImieMatki AS VARCHAR(30)) AS IMIE_MATKI,
                    CAST(NULL AS VARCHAR(40)) AS NAZWISKO_MATKI,
                    CAST(PRE_MiejsceUr AS VARCHAR(30)) AS MIEJSCE_URODZ,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(PRE_DataUr AS DATE)) AS INT) AS DATA_URODZENIA,
                    CAST(PRE_Plec AS VARCHAR(10)) AS PLEC,
                    CAST(PRE_Pesel AS VARCHAR(20)) AS PESEL,
                    CAST(PRE_NIP AS VARCHAR(20)) AS NIP,
                    CAST(NULL AS VARCHAR(20)) AS DOWOD,
                    CAST(NULL AS VARCHAR(50)) AS WYDANY,
                    CAST(NULL AS INT) AS DATA_WYDANIA,
                    CAST('' AS VARCHAR(20)) AS PASZPORT,
                    CAST(IIF(REPLACE(REPLACE(REPLACE(ISNULL(PRE_RachunekNr, ''), 'PL', ''), '-', ''), ' ', '') LIKE '[0-9][0-9]%', PRI_PraId, NULL) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(PRI_Kod AS VARCHAR(30)) AS NR_EWIDENCYJNY,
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
                    CAST(NULL AS VARCHAR(30)) AS TELEFON,
                    CAST(IIF(PRI_Archiwalny = 1, 1, 0) AS TINYINT) AS ARCHIWUM,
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
                FROM 
                    CDN.PracIdx
                CROSS APPLY 
                (
                    SELECT TOP 1 * 
                    FROM CDN.PracEtaty 
                    WHERE PRE_PraId = PRI_PraId AND PRE_DataOd <= GETDATE() 
                    ORDER BY PRE_DataOd DESC
                ) AS ETAT;";

        /// <summary>
        /// MapRow turns the current result row into one TableData row, and each getter matches the
        /// SQL type of its column: NUMERIC(18,0) uses GetDecimal, INT uses GetInt, TINYINT uses
        /// GetByte, UNIQUEIDENTIFIER uses GetGuid, DATETIME uses ReaderHelper.GetDateTime and text
        /// uses GetString. GETDATE is evaluated once per statement, so DATA_WPROWADZENIA_DANYCH,
        /// DATA_MODYFIKACJI_DANYCH and RODO_DATA share one day count across all rows of a run.
        /// NEWID is evaluated per row, so GUID_RODO_PRACOWNIK differs on every row and every run.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // KOD_PRACOWNIKA, DATA_WYDANIA and AUTONUMER (read with GetInt) and SEMAFOR, ID_ZUS
            // and ID_US (read with GetDecimal) are NULL on every row. ID_FIRMY, ID_RACHUNKU and
            // DATA_URODZENIA can also be NULL, so this chain relies on the getters accepting NULL
            // for numbers as well as for text.
            tableData.CreateRow()
                .AddColumn("ID_PRACOWNIKA",                reader.GetDecimal("ID_PRACOWNIKA"))
                .AddColumn("ID_FIRMY",                     reader.GetDecimal("ID_FIRMY"))
                .AddColumn("KOD_PRACOWNIKA",               reader.GetInt("KOD_PRACOWNIKA"))
                .AddColumn("NAZWISKO",                     reader.GetString("NAZWISKO"))
                .AddColumn("NAZWISKO_RODOWE",              reader.GetString("NAZWISKO_RODOWE"))
                .AddColumn("IMIE_1",                       reader.GetString("IMIE_1"))
                .AddColumn("IMIE_2",                       reader.GetString("IMIE_2"))
                .AddColumn("IMIE_OJCA",                    reader.GetString("IMIE_OJCA"))
                .AddColumn("IMIE_MATKI",                   reader.GetString("IMIE_MATKI"))
                .AddColumn("NAZWISKO_MATKI",               reader.GetString("NAZWISKO_MATKI"))
                .AddColumn("MIEJSCE_URODZ",                reader.GetString("MIEJSCE_URODZ"))
                .AddColumn("DATA_URODZENIA",               reader.GetInt("DATA_URODZENIA"))
                .AddColumn("PLEC",                         reader.GetString("PLEC"))
                .AddColumn("PESEL",                        reader.GetString("PESEL"))
                .AddColumn("NIP",                          reader.GetString("NIP"))
                .AddColumn("DOWOD",                        reader.GetString("DOWOD"))
                .AddColumn("WYDANY",                       reader.GetString("WYDANY"))
                .AddColumn("DATA_WYDANIA",                 reader.GetInt("DATA_WYDANIA"))
                .AddColumn("PASZPORT",                     reader.GetString("PASZPORT"))
                .AddColumn("ID_RACHUNKU",                  reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("NR_EWIDENCYJNY",               reader.GetString("NR_EWIDENCYJNY"))
                .AddColumn("SEMAFOR",                      reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",                  reader.GetByte("FLAGA_STANU"))
                .AddColumn("ID_ZUS",                       reader.GetDecimal("ID_ZUS"))
                .AddColumn("ID_US",                        reader.GetDecimal("ID_US"))
                .AddColumn("ID_UZYTKOWNIKA",               reader.GetDecimal("ID_UZYTKOWNIKA"))
                .AddColumn("KP_DATA_WYDANIA",              ReaderHelper.GetDateTime(reader, "KP_DATA_WYDANIA"))
                .AddColumn("KP_DATA_URODZENIA",            ReaderHelper.GetDateTime(reader, "KP_DATA_URODZENIA"))
                .AddColumn("DOS_KOD",                      reader.GetString("DOS_KOD"))
                .AddColumn("ID_STRUKTURY",                 reader.GetDecimal("ID_STRUKTURY"))
                .AddColumn("ID_KALENDARZA",                reader.GetDecimal("ID_KALENDARZA"))
                .AddColumn("ID_SCHEMATU",                  reader.GetDecimal("ID_SCHEMATU"))
                .AddColumn("TREE_STRUKTURY",               reader.GetString("TREE_STRUKTURY"))
                .AddColumn("NR_ANALITYKI",                 reader.GetString("NR_ANALITYKI"))
                .AddColumn("TELEFON",                      reader.GetString("TELEFON"))
                .AddColumn("ARCHIWUM",                     reader.GetByte("ARCHIWUM"))
                .AddColumn("RODZAJ_PRACOWNIKA",            reader.GetInt("RODZAJ_PRACOWNIKA"))
                .AddColumn("DATA_WPROWADZENIA_DANYCH",     reader.GetInt("DATA_WPROWADZENIA_DANYCH"))
                .AddColumn("DATA_MODYFIKACJI_DANYCH",      reader.GetInt("DATA_MODYFIKACJI_DANYCH"))
                .AddColumn("UZYTKOWNIK_WPROWADZ",          reader.GetString("UZYTKOWNIK_WPROWADZ"))
                .AddColumn("UZYTKOWNIK_MODYFIK",           reader.GetString("UZYTKOWNIK_MODYFIK"))
                .AddColumn("FUNDUSZ_BEZOSOBOWY",           reader.GetByte("FUNDUSZ_BEZOSOBOWY"))
                .AddColumn("AUTONUMER",                    reader.GetInt("AUTONUMER"))
                .AddColumn("GANG",                         reader.GetByte("GANG"))
                .AddColumn("POLE1",                        reader.GetString("POLE1"))
                .AddColumn("POLE2",                        reader.GetString("POLE2"))
                .AddColumn("POLE3",                        reader.GetString("POLE3"))
                .AddColumn("POLE4",                        reader.GetString("POLE4"))
                .AddColumn("POLE5",                        reader.GetString("POLE5"))
                .AddColumn("POLE6",                        reader.GetString("POLE6"))
                .AddColumn("POLE7",                        reader.GetString("POLE7"))
                .AddColumn("POLE8",                        reader.GetString("POLE8"))
                .AddColumn("POLE9",                        reader.GetString("POLE9"))
                .AddColumn("POLE10",                       reader.GetString("POLE10"))
                .AddColumn("CRM_KALENDARZ_AKTYWNY",        reader.GetByte("CRM_KALENDARZ_AKTYWNY"))
                .AddColumn("CRM_GRAFIK_KOLOR",             reader.GetInt("CRM_GRAFIK_KOLOR"))
                .AddColumn("ID_CRM_KALENDARZ",             reader.GetDecimal("ID_CRM_KALENDARZ"))
                .AddColumn("CRM_ZADANIE_KOLOR",            reader.GetInt("CRM_ZADANIE_KOLOR"))
                .AddColumn("GUID_RODO_PRACOWNIK",          reader.GetGuid("GUID_RODO_PRACOWNIK"))
                .AddColumn("RODO_DATA",                    reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",          reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the same TableData instance that was passed in, now holding the row added by
            // Insert.
            return tableData;
        }
    }
}
