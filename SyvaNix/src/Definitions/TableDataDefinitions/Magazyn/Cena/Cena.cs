using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Cena;

/// <summary>
/// Modeluje tabelę CENA
/// </summary>
public class Cena
{
    /// <summary>
    /// Tworzy definicję tabeli dla CENA na podstawie pozycji w hierarchii
    /// oraz wymaganych tabel.
    /// </summary>
    /// <param name="requiredTables">Lista nazw tabel, które muszą być zsynchronizowane przed eksportem CENA</param>
    /// <returns>Obiekt TableData zawierający definicję tabeli CENA</returns>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // @0 is the offset taken from the pre-export query, and adding it shifts every source
        // price ID above the current target maximum. For example, with a maximum of 12, source ID
        // 3 becomes 15.
        const string query = @"SELECT
                CENA.ID_CENY + @0 AS ID_CENY,
                FIRMA.idExport AS ID_FIRMY,
                CENA.NAZWA,
                CENA.OPIS,
                CENA.DLA_WSZYSTKICH,
                CENA.SEMAFOR,
                CENA.FLAGA_STANU,
                CENA.ID_CENY_ZAL,
                CENA.RODZAJ_ZAL,
                CENA.PROCENT_CENY_ZAL,
                CENA.KWOTA_CENY_ZAL,
                CENA.ZAOKR_CENY_ZAL,
                CENA.AKT_CEN_PRZY_DOSTAWIE,
                CENA.KOLEJNOSC
            FROM CENA
            JOIN FIRMA ON FIRMA.ID_FIRMY = CENA.ID_FIRMY";
        
        // ID_CENY is a string key even though the query computes it by addition. The unique rules
        // forbid a repeated SEMAFOR with ID_CENY pair and a repeated price name within one
        // company.
        var tableData = new TableData("CENA", null, "Magazyn")
        {
            StructureColumns =
            {
                new("ID_CENY", new ColumnType(ColumnDataType.Varchar, isNullable: false, isPrimaryKey: true)),
                new("ID_FIRMY", new ColumnType(ColumnDataType.Decimal, precision: 18, scale:0, isNullable: true)),
                new("NAZWA", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                new("OPIS", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("DLA_WSZYSTKICH", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                new("SEMAFOR", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                new("FLAGA_STANU", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue:"0")),
                new("ID_CENY_ZAL", new ColumnType(ColumnDataType.Varchar, isNullable: true, defaultValue:"0")),
                new("RODZAJ_ZAL", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0", checkConstraint: "([RODZAJ_ZAL] IS NULL OR [RODZAJ_ZAL]=2 OR [RODZAJ_ZAL]=1 OR [RODZAJ_ZAL]=0)")),
                new("PROCENT_CENY_ZAL", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue:"0")),
                new("KWOTA_CENY_ZAL", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue:"0")),
                new("ZAOKR_CENY_ZAL", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "2")),
                new("AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")),
                new("KOLEJNOSC", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true, defaultValue:"0"))
            },
            UniqueConstraints =
            {
                new List<string> { "SEMAFOR", "ID_CENY" },
                new List<string> { "ID_FIRMY", "NAZWA" }
            }
        };
        // Position and prerequisite tables are applied before the export batch is set, so the
        // export runs only after the tables listed in requiredTables are synchronised.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        tableData.ExportQueryBatch = new ExportQueryBatch
        {
            PreExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(ExportQuerySource.MsSQL, "SELECT ISNULL(MAX(CAST(ID_CENY AS NUMERIC(18,0))), 0) AS MaxIdCeny FROM CENA;")
            },
            SqlExport = new ExportQueryCommand(ExportQuerySource.SQLite, query, "[0]['MaxIdCeny']")
        };
        
        return tableData;
    }
}
