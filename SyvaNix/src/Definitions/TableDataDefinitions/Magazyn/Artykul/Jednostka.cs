/*
 * Builds the transfer definition of the JEDNOSTKA unit table, placed under ARTYKUL in the Magazyn
 * root, with nine columns and a generated primary key, and adds no UniqueConstraints entries.
 * Unlike the sibling definitions, it leaves ExportQueryBatch unset and names a data generator
 * class instead.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class Jednostka {
    /// <summary>
    /// Each call builds a new TableData, and position and requiredTables are handed on unchanged to
    /// ApplyPositionAndRequiredTables.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // Describes JEDNOSTKA; it has no export query and its rows come from the named data
        // generator.
        TableData jednostkaTableData = new TableData(
            name: "JEDNOSTKA",
            parent: "ARTYKUL",
            root: "Magazyn"
        ) {
            StructureColumns = {
                new("ID_JEDNOSTKI", new ColumnType(ColumnDataType.Varchar, isPrimaryKey: true, isAutoIncrement: true)),
                new("ID_ARTYKULU", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: true)),
                new("NAZWA", new ColumnType(ColumnDataType.Varchar, 20)),
                new("SKROT", new ColumnType(ColumnDataType.Varchar, 10)),
                new("PRZELICZNIK", new ColumnType(ColumnDataType.Decimal, isNullable: true, defaultValue: "1", checkConstraint: "([PRZELICZNIK] IS NULL OR [PRZELICZNIK] > 0)")),
                new("PODZIELNA", new ColumnType(ColumnDataType.TinyInt, isNullable: true)),
                new("WZORZEC_INNEJ", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("ARCHIWALNA", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0"))
            }
        };

        // PRZELICZNIK must be null or above zero, so a unit with factor 0 is rejected by the
        // check.
        jednostkaTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // The generator is named by a plain string, so the compiler does not check that a class
        // with this name exists, and renaming that class does not update it.
        jednostkaTableData.DataGeneratorClassName = "JednostkaDataGenerator";
        return jednostkaTableData;
    }
}
