/*
 * Two table definitions export employees and their bank accounts to the PRACOWNIK and
 * RACHUNEK_PRACOWNIKA tables. Each pairs a target table name with a T-SQL query, and the query's
 * column aliases and CAST types fix what its MapRow reads. MapRow takes the current row of a
 * SqlDataReader, creates a row in the given TableData, adds each column by alias through
 * ReaderHelper, inserts it and returns the same TableData. The classes share no state, but both
 * take accounts from dbo.rb__RachBankowy with rb_TypObiektu = 2, so any ID_RACHUNKU chosen for an
 * employee is also among the RACHUNEK_PRACOWNIKA rows. Several values come from GETDATE(), so
 * output differs between runs.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma.Pracownik;

public class Pracownik : ISqlTableDefinition
{
    /// <summary>
    /// In the query below, ID_RACHUNKU is picked with TOP 1 and no ORDER BY, so for an employee
    /// with several type-2 accounts any one may be chosen, and an employee with none gets NULL.
    /// ARCHIWUM inverts pr_Aktywny: 1 gives 0, while 0 or NULL gives 1, because a comparison with
    /// NULL falls to the IIF's false branch. NR_EWIDENCYJNY is the employee id as text, so id 57
    /// gives '57'. DATA_WPROWADZENIA_DANYCH, DATA_MODYFIKACJI_DANYCH and RODO_DATA all hold the day
    /// count of the run date, so they are equal within one run.
    /// </summary>
    public string Name => "PRACOWNIK";

    /// <summary>
    /// Employee query for the PRACOWNIK table. Every date column is sent as a day count from
    /// 1800-12-28. For example, 1801-01-01 becomes 4. A NULL source date gives NULL.
    /// </summary>
    public string SelectSql => @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT 
                    CAST(pr_Id AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS INT) AS KOD_PRACOWNIKA,
                    CAST(pr_Nazwisko AS VARCHAR(40)) AS NAZWISKO,
                    CAST(pr_NazwiskoRodowe AS VARCHAR(40)) AS NAZWISKO_RODOWE,
                    CAST(pr_Imie AS VARCHAR(30)) AS IMIE_1,
                    CAST(pr_Imie2 AS VARCHAR(30)) AS IMIE_2,
                    CAST(pr_ImieOjca AS VARCHAR(30)) AS IMIE_OJCA,
                    CAST(pr_ImieMatki AS VARCHAR(30)) AS IMIE_MATKI,
                    CAST(pr_NazwiskoRodoweMatki AS VARCHAR(40)) AS NAZWISKO_MATKI,
                    CAST(pr_MiejsceUrodzenia AS VARCHAR(30)) AS MIEJSCE_URODZ,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(pr_DataUrodzenia AS DATE)) AS INT) AS DATA_URODZENIA,
                    CAST(pr_Plec AS VARCHAR(10)) AS PLEC,
                    CAST(pr_PESEL AS VARCHAR(20)) AS PESEL,
                    CAST(pr_NIP AS VARCHAR(20)) AS NIP,
                    CAST(pr_DTNr AS VARCHAR(20)) AS DOWOD,
                    CAST(pr_DTWydanyPrzez AS VARCHAR(50)) AS WYDANY,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(pr_DTDataWydania AS DATE)) AS INT) AS DATA_WYDANIA,
                    CAST('' AS VARCHAR(20)) AS PASZPORT,
                    CAST((SELECT TOP 1 rb_Id FROM dbo.rb__RachBankowy WHERE rb_TypObiektu = 2 AND rb_IdObiektu = pr_Id) AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(pr_Id AS VARCHAR(30)) AS NR_EWIDENCYJNY,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_ZUS,
                    CAST(pr_IdUrzeduSkarbowego AS NUMERIC(18,0)) AS ID_US,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_UZYTKOWNIKA,
                    CAST(NULL AS DATETIME) AS KP_DATA_WYDANIA,
                    CAST(NULL AS DATETIME) AS KP_DATA_URODZENIA,
                    CAST(NULL AS VARCHAR(5)) AS DOS_KOD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_STRUKTURY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_KALENDARZA,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_SCHEMATU,
                    CAST(NULL AS VARCHAR(50)) AS TREE_STRUKTURY,
                    CAST(NULL AS VARCHAR(20)) AS NR_ANALITYKI,
                    CAST(adr_Telefon AS VARCHAR(30)) AS TELEFON,
                    CAST(IIF(pr_Aktywny=1,0,1)  AS TINYINT) AS ARCHIWUM,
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
                FROM dbo.pr_Pracownik
                JOIN dbo.adr__Ewid ON pr_Id = adr_IdObiektu AND adr_TypAdresu = 3";

    /// <summary>
    /// Adds one target row per reader row. Every column alias in SelectSql must appear here with a
    /// matching reader type. For example, NUMERIC(18,0) is read with GetDecimal, TINYINT with
    /// GetByte and INT with GetInt.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Columns are added in the same order as the SELECT list. Keep both in step when adding or
        // removing a field.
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

        // The same TableData instance is returned after the row is inserted, so repeated calls add
        // to one collection of employee rows. Columns the query fixes to NULL, such as
        // KOD_PRACOWNIKA, SEMAFOR, KP_DATA_WYDANIA or POLE1 to POLE10, are still read and added,
        // so how a NULL is turned into a value is left to ReaderHelper. The ReaderHelper method
        // must match the CAST type: DATETIME is read with GetDateTime, UNIQUEIDENTIFIER with
        // GetGuid.
        return tableData;
    }
}

/// <summary>
/// Bank accounts of employees, meaning rows of dbo.rb__RachBankowy with rb_TypObiektu = 2.
/// ID_RACHUNKU here lines up with the ID_RACHUNKU chosen in Pracownik.
/// </summary>
public class RachunekPracownika : ISqlTableDefinition
{
    /// <summary>
    /// The query below keeps only accounts whose rb_IdObiektu matches an existing employee. The
    /// inner join gives one row per account, so an employee with three type-2 accounts gets three
    /// rows with the same ID_PRACOWNIKA. SYM_WALUTY is rb_IdWaluty cast to text, NRB is rb_IBAN
    /// cast to TINYINT, NAZWA falls back to '' when rb_Nazwa is NULL, and ID_BANKU is 0 in every
    /// row. GUID_RODO_RACHUNEK_PRACOWNIKA is NULL in every row, unlike PRACOWNIK, where NEWID()
    /// gives a new GUID per row.
    /// </summary>
    public string Name => "RACHUNEK_PRACOWNIKA";

    /// <summary>
    /// The normalized number is split into LK and NUMER_RACHUNKU. If it starts with two letters,
    /// those letters are skipped, LK takes characters 3-4 and the number starts at character 5. For
    /// example, "PL12345" gives LK "12" and number "345". Without leading letters, "12345" gives
    /// the same result.
    /// </summary>
    public string SelectSql => @"
               SELECT  
                    CAST(rb_Id AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(rb_IdObiektu AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(rb_IdWaluty AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(CASE 
                            WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(rb_NumerZnormalizowany, 5, LEN(rb_NumerZnormalizowany))
                            ELSE SUBSTRING(rb_NumerZnormalizowany, 3, LEN(rb_NumerZnormalizowany))
                        END AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(CASE 
                            WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(rb_NumerZnormalizowany, 3, 2)
                            ELSE LEFT(rb_NumerZnormalizowany, 2)
                        END AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(NULL AS VARCHAR(100)) AS WLASCICIEL_RACHUNKU,
                    CAST(ISNULL(rb_Nazwa,'') AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(rb_IBAN AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM 
                    dbo.pr_Pracownik
                JOIN
                    dbo.rb__RachBankowy ON rb_IdObiektu = pr_Id
                WHERE 
                    rb_TypObiektu = 2";

    /// <summary>
    /// Column names and reader types must match the aliases and CAST types in SelectSql. A renamed
    /// alias is only detected when the reader is accessed.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // For a normalized number with letters but nothing after the two check digits, such as
        // 'PL12', SUBSTRING from position 5 gives '' as NUMER_RACHUNKU while LK is '12'. A NULL
        // number fails the LIKE test, and both the ELSE SUBSTRING and LEFT then give NULL. Whether
        // lowercase letters match LIKE '[A-Z][A-Z]%' depends on the column collation, so 'pl12345'
        // takes the letter branch only under a case-insensitive one.
        tableData.CreateRow()
         .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
         .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
         .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
         .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
         .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
         .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
         .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
         .AddColumn("WLASCICIEL_RACHUNKU", ReaderHelper.GetString(reader, "WLASCICIEL_RACHUNKU"))
         .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
         .AddColumn("GUID_RODO_RACHUNEK_PRACOWNIKA", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_PRACOWNIKA"))
         .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
         .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
         .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
         .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
         .Insert();
        // Returns the TableData passed in, now holding one more row, in the same way as
        // Pracownik.MapRow, so both definitions are called the same way. RODO_DATA here is also
        // the run date's day count from 1800-12-28. For example, a run on 1801-01-01 gives 4.
        // DATEDIFF with DAY counts date boundaries, so leaving GETDATE() uncast to DATE gives the
        // same number as in PRACOWNIK.
        return tableData;
    }
}
