using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using static Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class Jednostka {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // Describes JEDNOSTKA; it has no export query and its rows come from the named data
        // generator.
        TableData jednostkaTableData = new TableData(
            tableName: "JEDNOSTKA",
            idTableName: "ARTYKUL",
            module: "Magazyn",
            partitionSize: 0
        ) {
            StructureColumns = {
                {"ID_JEDNOSTKI", new ColumnType(ColumnDataType.TEXT, isPrimaryKey: true, isAutoIncrement: true)},
                {"ID_ARTYKULU", new ColumnType(ColumnDataType.TEXT, isNullable: true)},
                {"ID_FIRMY", new ColumnType(ColumnDataType.INTEGER, numberPrecision: 18, numberScale: 0, isNullable: true) },
                {"NAZWA", new ColumnType(ColumnDataType.STRING, 20)},
                {"SKROT", new ColumnType(ColumnDataType.STRING, 10)},
                {"PRZELICZNIK", new ColumnType(ColumnDataType.DOUBLE_FLOAT, isNullable: true, defaultValueSql: "1", checkConstraint: "([PRZELICZNIK] IS NULL OR [PRZELICZNIK] > 0)")},
                {"PODZIELNA", new ColumnType(ColumnDataType.FLOAT, isNullable: true)},
                {"WZORZEC_INNEJ", new ColumnType(ColumnDataType.FLOAT, isNullable: true, defaultValueSql: "0")},
                {"ARCHIWALNA", new ColumnType(ColumnDataType.FLOAT, isNullable: true, defaultValueSql: "0")}
            }
        };

        // PRZELICZNIK must be null or above zero, so a unit with factor 0 is rejected by the
        // check.
        jednostkaTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        jednostkaTableData.DataGeneratorClassName = "JednostkaDataGenerator";
        return jednostkaTableData;
    }
}
