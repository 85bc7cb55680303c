using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Kategoria;

/// <summary>
/// Modeluje tabelę KATEGORIA_ARTYKULU_TREE, tworząc drzewo kategorii produktów w systemie Ralsavel
/// Zawiera informacje o hierarchii kategorii, ich nazwach oraz cechach identyfikacyjnych
/// </summary>
public class KategoriaArtykuluTree
{
    /// <summary>
    /// Tworzy definicję tabeli dla KATEGORIA_ARTYKULU_TREE na podstawie pozycji w hierarchii
    /// oraz wymaganych tabel.
    /// </summary>
    /// <param name="requiredTables">Lista nazw tabel, które muszą być zsynchronizowane przed eksportem KATEGORIA_ARTYKULU_TREE</param>
    /// <returns>Obiekt TableData zawierający definicję tabeli KATEGORIA_ARTYKULU_TREE</returns>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // The export takes company and warehouse IDs from FIRMA.idExport and MAGAZYN.idExport
        // rather than the raw keys, so both tables must already carry export IDs. Rows whose
        // company or warehouse has no match are dropped by the inner joins.
        const string query = @"SELECT
                FIRMA.idExport AS ID_FIRMY,
                MAGAZYN.idExport AS ID_MAGAZYNU,
                KATEGORIA_ARTYKULU_TREE.NAZWA,
                KATEGORIA_ARTYKULU_TREE.KOD_TREE,
                KATEGORIA_ARTYKULU_TREE.POZIOM,
                KATEGORIA_ARTYKULU_TREE.ROZWIN_ZWIN,
                KATEGORIA_ARTYKULU_TREE.GUID_KATEGORIA_TREE
            FROM KATEGORIA_ARTYKULU_TREE
            JOIN FIRMA ON FIRMA.ID_FIRMY = KATEGORIA_ARTYKULU_TREE.ID_FIRMY
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = KATEGORIA_ARTYKULU_TREE.ID_MAGAZYNU AND MAGAZYN.ID_FIRMY = FIRMA.ID_FIRMY";
        
        // ID_KATEGORII_TREE is the primary key but is not selected by the query, so its value
        // comes from the target's identity column.
        var tableData = new TableData("KATEGORIA_ARTYKULU_TREE", "MAGAZYN", "Magazyn")
        {
            StructureColumns =
            {
                new("ID_FIRMY", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                new("ID_MAGAZYNU", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                new("ID_KATEGORII_TREE", new ColumnType(ColumnDataType.Varchar, isNullable: false, isPrimaryKey: true, isAutoIncrement: true)),
                new("NAZWA", new ColumnType(ColumnDataType.Varchar, isNullable: false)),
                new("KOD_TREE", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true)),
                new("POZIOM", new ColumnType(ColumnDataType.Integer, isNullable: true)),
                new("ROZWIN_ZWIN", new ColumnType(ColumnDataType.Integer, isNullable: true, defaultValue: "1")),
                new("GUID_KATEGORIA_TREE", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: true))
            },
            UniqueConstraints =
            {
                new List<string> { "ID_FIRMY", "ID_MAGAZYNU", "KOD_TREE" }
            }
        };

        // Position and prerequisite tables are applied before the export batch is set, so the
        // export runs only after the tables listed in requiredTables are synchronised.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        tableData.ExportQueryBatch = new ExportQueryBatch
        {
            SqlExport =
            {
                Query = query
            }
        };
        return tableData;
    }
}
