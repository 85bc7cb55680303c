using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using static Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

/// <summary>
/// Describes CENA_ARTYKULU, one price row per item and price type.
/// </summary>
public class CenaArtykulu {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // ID_ARTYKULU with ID_CENY must be unique, so an item can hold each price type only once;
        // ID_CENA_ARTYKULU is generated on the target.
        TableData cenaArtykuluTableData = new TableData(
            tableName: "CENA_ARTYKULU",
            idTableName: "ARTYKUL",
            module: "Magazyn",
            partitionSize: 0
        ) {
            StructureColumns = {
                {"ID_ARTYKULU", new ColumnType(ColumnDataType.TEXT)},
                {"ID_CENY", new ColumnType(ColumnDataType.TEXT)},
                {"SYM_WAL", new ColumnType(ColumnDataType.STRING, 3, isNullable: true, defaultValueSql: "''")},
                {"PRZELICZNIK_WAL", new ColumnType(ColumnDataType.DECIMAL, numberPrecision: 14, numberScale: 8, isNullable: true, defaultValueSql: "1")},
                {"OBL_WG_CEN_ZAK", new ColumnType(ColumnDataType.FLOAT, isNullable: true, defaultValueSql: "0")},
                {"CENA_NETTO", new ColumnType(ColumnDataType.MONEY, isNullable: true)},
                {"CENA_BRUTTO", new ColumnType(ColumnDataType.MONEY, isNullable: true)},
                {"UWAGI", new ColumnType(ColumnDataType.LONG_STRING, isNullable: true)},
                {"AKT_CEN_PRZY_DOSTAWIE", new ColumnType(ColumnDataType.FLOAT, isNullable: true, defaultValueSql: "1")},
                {"ID_CENA_ARTYKULU", new ColumnType(ColumnDataType.INTEGER, numberPrecision: 18, numberScale: 0, isPrimaryKey: true, isAutoIncrement: true) }
            },
            UniqueConstraints = {
                new List<string>{ "ID_ARTYKULU", "ID_CENY" },
                new List<string>{ "ID_CENA_ARTYKULU" }
            }
        };

        // CENA is left-joined and limited to the firm of the item's warehouse, so a price with no
        // matching CENA row is still exported with a null ID_CENY.
        cenaArtykuluTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        cenaArtykuluTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
                Query = @"SELECT
                ARTYKUL.idExport AS ID_ARTYKULU,
                CENA.idExport AS ID_CENY,
                CENA_ARTYKULU.SYM_WAL,
                CENA_ARTYKULU.PRZELICZNIK_WAL,
                CENA_ARTYKULU.OBL_WG_CEN_ZAK,
                CENA_ARTYKULU.CENA_NETTO,
                CENA_ARTYKULU.CENA_BRUTTO,
                CENA_ARTYKULU.UWAGI,
                CENA_ARTYKULU.AKT_CEN_PRZY_DOSTAWIE
            FROM CENA_ARTYKULU
            JOIN ARTYKUL ON ARTYKUL.POLE10 = CENA_ARTYKULU.ID_ARTYKULU
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU
            LEFT JOIN CENA ON CENA.ID_CENY = CENA_ARTYKULU.ID_CENY AND CENA.ID_FIRMY = MAGAZYN.ID_FIRMY"
            }
        };

        return cenaArtykuluTableData;
    }
}
