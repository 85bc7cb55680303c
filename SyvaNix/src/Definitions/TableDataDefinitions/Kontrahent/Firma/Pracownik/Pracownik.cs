/*
 * Builds the export definition for the PRACOWNIK employee table, which sits under FIRMA in the
 * Kontrahent group. The object initializer fills in the full column layout and the three unique
 * pairs. The position and required tables are applied next, then the export batch is attached. In
 * that batch, a pre-export query on the ERP side supplies an id offset to the SQLite export query.
 * A PESEL validator is added last. The employee rows written here are later read by other
 * definitions in this document: employee addresses and employee bank accounts look up
 * PRACOWNIK.idExport, and the account definition also updates PRACOWNIK after its own load.
 */
using Shared.DataStructures;
using Shared.Enums;
using Shared.DataStructures.ExportQuery;
using SyvaNix.Services.Validators;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma.Pracownik;

/// <summary>
/// Holds only a static factory and declares no fields. Each call builds and returns a new
/// TableData, so callers never share one definition between calls.
/// </summary>
public class Pracownik
{
    /// <summary>
    /// The export query selects every column defined above, in the same order. Unlike the address
    /// and account definitions, it also supplies the primary key itself instead of leaving it to
    /// the target, and that is why the offset matters here. FIRMA is joined with an inner join, so
    /// an employee whose ID_FIRMY has no FIRMA row is dropped. URZEDY is joined twice with left
    /// joins: once directly for ID_US and once under the alias URZEDY_ZUS for ID_ZUS. An employee
    /// with no matching office still exports, with null in those nullable columns. ID_RACHUNKU,
    /// ID_UZYTKOWNIKA, ID_STRUKTURY and the other reference columns are copied unchanged.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // Each unique constraint shown below is keyed per company except the SEMAFOR pair. Because
        // ID_FIRMY is remapped, two source companies that map to the same idExport could collide
        // on NR_EWIDENCYJNY or KOD_PRACOWNIKA.
        TableData tableData = new TableData("PRACOWNIK", "FIRMA", "Kontrahent")
        {
            StructureColumns =
            {
                // Klucze
                new("ID_PRACOWNIKA", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false, isPrimaryKey: true)),
                new("ID_FIRMY", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false)),
                new("KOD_PRACOWNIKA", new(ColumnDataType.Integer)),
                
                // Dane personalne
                new("NAZWISKO", new(ColumnDataType.Varchar, 40)),
                new("NAZWISKO_RODOWE", new(ColumnDataType.Varchar, 40)),
                new("IMIE_1", new(ColumnDataType.Varchar, 30)),
                new("IMIE_2", new(ColumnDataType.Varchar, 30)),
                new("IMIE_OJCA", new(ColumnDataType.Varchar, 30)),
                new("IMIE_MATKI", new(ColumnDataType.Varchar, 30)),
                new("NAZWISKO_MATKI", new(ColumnDataType.Varchar, 40)),
                new("MIEJSCE_URODZ", new(ColumnDataType.Varchar, 30)),
                new("DATA_URODZENIA", new(ColumnDataType.Integer)),
                new("PLEC", new(ColumnDataType.Varchar, 10)),
                
                // Dokumenty
                new("PESEL", new(ColumnDataType.Varchar, 20)),
                new("NIP", new(ColumnDataType.Varchar, 20)),
                new("DOWOD", new(ColumnDataType.Varchar, 20)),
                new("WYDANY", new(ColumnDataType.Varchar, 50)),
                new("DATA_WYDANIA", new(ColumnDataType.Integer)),
                new("PASZPORT", new(ColumnDataType.Varchar, 20)),
                
                // Płatności i identyfikacja
                new("ID_RACHUNKU", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("NR_EWIDENCYJNY", new(ColumnDataType.Varchar, 30)),
                new("SEMAFOR", new(ColumnDataType.Numeric, null, 18, 0)),
                new("FLAGA_STANU", new(ColumnDataType.TinyInt, defaultValue: "0")),
                new("ID_ZUS", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("ID_US", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("ID_UZYTKOWNIKA", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                
                // Dane dokumentów KP
                new("KP_DATA_WYDANIA", new(ColumnDataType.DateTime, isNullable: true)),
                new("KP_DATA_URODZENIA", new(ColumnDataType.DateTime, isNullable: true)),
                
                // Dodatkowe informacje personalne
                new("DOS_KOD", new(ColumnDataType.Varchar, 5)),
                new("ID_STRUKTURY", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("ID_KALENDARZA", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("ID_SCHEMATU", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true)),
                new("TREE_STRUKTURY", new(ColumnDataType.Varchar, 50, isNullable: true)),
                new("NR_ANALITYKI", new(ColumnDataType.Varchar, 20)),
                new("TELEFON", new(ColumnDataType.Varchar, 30)),
                new("ARCHIWUM", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")),
                new("RODZAJ_PRACOWNIKA", new(ColumnDataType.Integer, isNullable: true, defaultValue: "0")),
                
                // Dane techniczne
                new("DATA_WPROWADZENIA_DANYCH", new(ColumnDataType.Integer, isNullable: true)),
                new("DATA_MODYFIKACJI_DANYCH", new(ColumnDataType.Integer, isNullable: true)),
                new("UZYTKOWNIK_WPROWADZ", new(ColumnDataType.Varchar, 30)),
                new("UZYTKOWNIK_MODYFIK", new(ColumnDataType.Varchar, 30)),
                new("FUNDUSZ_BEZOSOBOWY", new(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("AUTONUMER", new(ColumnDataType.Integer, isNullable: true)),
                new("GANG", new(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                
                // Pola niestandardowe
                new("POLE1", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE2", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE3", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE4", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE5", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE6", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE7", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE8", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE9", new(ColumnDataType.Varchar, 100, isNullable: true)),
                new("POLE10", new(ColumnDataType.Varchar, 100, isNullable: true)),
                
                // CRM i kalendarz
                new("CRM_KALENDARZ_AKTYWNY", new(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("CRM_GRAFIK_KOLOR", new(ColumnDataType.Integer, isNullable: true, defaultValue: "0")),
                new("ID_CRM_KALENDARZ", new(ColumnDataType.Numeric, null, 18, 0, isNullable: true, defaultValue: "0")),
                new("CRM_ZADANIE_KOLOR", new(ColumnDataType.Integer, isNullable: true, defaultValue: "0")),
                
                // Zgodność z RODO
                new("GUID_RODO_PRACOWNIK", new(ColumnDataType.UniqueIdentifier, isNullable: false, defaultValue: "newid()")),
                new("RODO_DATA", new(ColumnDataType.Integer, isNullable: false, defaultValue: "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")),
                new("RODO_ZANONIMIZOWANY", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0"))
            },
            
            UniqueConstraints =
            {
                new() { "ID_FIRMY", "NR_EWIDENCYJNY" },
                new() { "SEMAFOR", "ID_PRACOWNIKA" },
                new() { "ID_FIRMY", "KOD_PRACOWNIKA" },
            }
        };
        // This sets the table's position in the export order and the tables it depends on. Those
        // dependencies decide whether FIRMA and URZEDY have their idExport values filled before
        // this query reads them.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // The pre-export query runs against the ERP database and reads the current highest
        // employee id, or 0 when the table is empty. The export query then adds it as @0, taken
        // from "[0]['MaxIdPracownika']", the first row of the first pre-export result. For
        // example, with an ERP maximum of 250, source id 7 is written as 257. Imported ids then
        // stay above every existing id. This holds only if the pre-export query runs before the
        // export query, and the alias MaxIdPracownika must match the path string.
        tableData.ExportQueryBatch = new ExportQueryBatch
        {
            PreExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(ExportQuerySource.MsSQL, "SELECT ISNULL(MAX(ID_PRACOWNIKA), 0) AS MaxIdPracownika FROM PRACOWNIK;")
            },
            SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, @"SELECT
                PRACOWNIK.ID_PRACOWNIKA + @0 AS ID_PRACOWNIKA,
                FIRMA.idExport AS ID_FIRMY,
                PRACOWNIK.KOD_PRACOWNIKA,
                PRACOWNIK.NAZWISKO,
                PRACOWNIK.NAZWISKO_RODOWE,
                PRACOWNIK.IMIE_1,
                PRACOWNIK.IMIE_2,
                PRACOWNIK.IMIE_OJCA,
                PRACOWNIK.IMIE_MATKI,
                PRACOWNIK.NAZWISKO_MATKI,
                PRACOWNIK.MIEJSCE_URODZ,
                PRACOWNIK.DATA_URODZENIA,
                PRACOWNIK.PLEC,
                PRACOWNIK.PESEL,
                PRACOWNIK.NIP,
                PRACOWNIK.DOWOD,
                PRACOWNIK.WYDANY,
                PRACOWNIK.DATA_WYDANIA,
                PRACOWNIK.PASZPORT,
                PRACOWNIK.ID_RACHUNKU,
                PRACOWNIK.NR_EWIDENCYJNY,
                PRACOWNIK.SEMAFOR,
                PRACOWNIK.FLAGA_STANU,
                URZEDY_ZUS.idExport AS ID_ZUS,
                URZEDY.idExport AS ID_US,
                PRACOWNIK.ID_UZYTKOWNIKA,
                PRACOWNIK.KP_DATA_WYDANIA,
                PRACOWNIK.KP_DATA_URODZENIA,
                PRACOWNIK.DOS_KOD,
                PRACOWNIK.ID_STRUKTURY,
                PRACOWNIK.ID_KALENDARZA,
                PRACOWNIK.ID_SCHEMATU,
                PRACOWNIK.TREE_STRUKTURY,
                PRACOWNIK.NR_ANALITYKI,
                PRACOWNIK.TELEFON,
                PRACOWNIK.ARCHIWUM,
                PRACOWNIK.RODZAJ_PRACOWNIKA,
                PRACOWNIK.DATA_WPROWADZENIA_DANYCH,
                PRACOWNIK.DATA_MODYFIKACJI_DANYCH,
                PRACOWNIK.UZYTKOWNIK_WPROWADZ,
                PRACOWNIK.UZYTKOWNIK_MODYFIK,
                PRACOWNIK.FUNDUSZ_BEZOSOBOWY,
                PRACOWNIK.AUTONUMER,
                PRACOWNIK.GANG,
                PRACOWNIK.POLE1,
                PRACOWNIK.POLE2,
                PRACOWNIK.POLE3,
                PRACOWNIK.POLE4,
                PRACOWNIK.POLE5,
                PRACOWNIK.POLE6,
                PRACOWNIK.POLE7,
                PRACOWNIK.POLE8,
                PRACOWNIK.POLE9,
                PRACOWNIK.POLE10,
                PRACOWNIK.CRM_KALENDARZ_AKTYWNY,
                PRACOWNIK.CRM_GRAFIK_KOLOR,
                PRACOWNIK.ID_CRM_KALENDARZ,
                PRACOWNIK.CRM_ZADANIE_KOLOR,
                PRACOWNIK.GUID_RODO_PRACOWNIK,
                PRACOWNIK.RODO_DATA,
                PRACOWNIK.RODO_ZANONIMIZOWANY
            FROM PRACOWNIK
            JOIN FIRMA ON PRACOWNIK.ID_FIRMY = FIRMA.ID_FIRMY
            LEFT JOIN URZEDY ON PRACOWNIK.ID_US = URZEDY.ID_URZEDU
            LEFT JOIN URZEDY AS URZEDY_ZUS ON PRACOWNIK.ID_ZUS = URZEDY_ZUS.ID_URZEDU", "[0]['MaxIdPracownika']")
        };
        // The validator is bound to the PESEL column by name, so renaming that column means
        // changing this string too.
        tableData.Validators.Add(new PeselValidator("PESEL"));
        // The ID_RACHUNKU copied here still holds the source value. RachunekPracownika later runs
        // a post-export update that resets it to a newly generated account id, for employees whose
        // accounts were loaded. Employees without a loaded account keep the source value.
        // AdresyPracownika and RachunekPracownika both join on PRACOWNIK.ID_PRACOWNIKA and read
        // PRACOWNIK.idExport, so changing this table's name or key column means changing those
        // queries too.
        return tableData;
    }
}
