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
                { "ID_CENY", new ColumnType(ColumnDataType.String, isNullable: false, isPk: true) },
                { "ID_FIRMY", new ColumnType(ColumnDataType.Decimal, precision: 18, scale:0, isNullable: true) },
                { "NAZWA", new ColumnType(ColumnDataType.CharacterString, isNullable: false) },
                { "OPIS", new ColumnType(ColumnDataType.Text, isNullable: true) },
                { "DLA_WSZYSTKICH", new ColumnType(ColumnDataType.Bool, isNullable: true) },
                { "SEMAFOR", new ColumnType(ColumnDataType.String, isNullable: true)},
                { "FLAGA_STANU", new ColumnType(ColumnDataType.Bool, isNullable: true, defaultValue:"0") },
                { "ID_CENY_ZAL", new ColumnType(ColumnDataType.String, isNullable: true, defaultValue:"0") },
                { "RODZAJ_ZAL", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0", check: "([RODZAJ_ZAL] IS NULL OR [RODZAJ_ZAL]=2 OR [RODZAJ_ZAL]=1 OR [RODZAJ_ZAL]=0)") },
                { "PROCENT_CENY_ZAL", new ColumnType(ColumnDataType.Float, isNullable: true, defaultValue:"0") },
                { "KWOTA_CENY_ZAL", new ColumnType(ColumnDataType.Currency, isNullable: true, defaultValue:"0") },
                { "ZAOKR_CENY_ZAL", new ColumnType(ColumnDataType.SmallInt, isNullable: true, defaultValue: "2") },
                { "AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.Bool, isNullable: true, defaultValue: "1") },
                { "KOLEJNOSC", new ColumnType(ColumnDataType.String, isNullable: true, defaultValue:"0") }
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
                new ExportQueryCommand(ExportQuerySource.SqlServer, "SELECT ISNULL(MAX(ID_CENY), 0) AS MaxIdCeny FROM CENA;")
            },
            SqlExport = new ExportQueryCommand(ExportQuerySource.Sql, query, "[0]['MaxIdCeny']")
        };
        
        return tableData;
    }
}
