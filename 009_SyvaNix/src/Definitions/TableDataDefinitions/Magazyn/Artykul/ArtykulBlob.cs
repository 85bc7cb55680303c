using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using static Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

/// <summary>
/// Describes ARTYKUL_BLOB for transfer: item pictures keyed by catalogue index and name, with the
/// follow-up update that re-links them to items after import.
/// </summary>
public class ArtykulBlob {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // Only one picture per INDEKS_KATALOGOWY and NAZWA pair is allowed, so two rows with the
        // same index and name break the unique rule on import.
        TableData artykulBlobTableData = new TableData(
            tableName: "ARTYKUL_BLOB",
            idTableName: "ARTYKUL",
            module: "Magazyn",
            partitionSize: 0
        ) {
            StructureColumns = {
                {"ID_BLOBA", new ColumnType(ColumnDataType.TEXT, isPrimaryKey: true, isAutoIncrement: true)},
                {"INDEKS_KATALOGOWY", new ColumnType(ColumnDataType.STRING, 20, defaultValueSql: "''")},
                {"ZDJECIE", new ColumnType(ColumnDataType.BLOB, isNullable: true)},
                {"NAZWA", new ColumnType(ColumnDataType.STRING, 100, isNullable: true)},
                {"DOMYSLNE", new ColumnType(ColumnDataType.BOOL, isNullable: true, defaultValueSql: "0")},
                {"GUID_ARTYKUL_BLOB", new ColumnType(ColumnDataType.GUID, isNullable: true, defaultValueSql: "newid()")},
                {"ZDJECIE_TMP", new ColumnType(ColumnDataType.VARBINARY, isNullable: true)},
                {"DOMYSLNE_AUKCJE", new ColumnType(ColumnDataType.BOOL, isNullable: true, defaultValueSql: "0")},
                {"DOMYSLNE_ABSTORE", new ColumnType(ColumnDataType.BOOL, isNullable: true, defaultValueSql: "0")},
                {"DOSTEPNE_ABSTORE", new ColumnType(ColumnDataType.BOOL, isNullable: true, defaultValueSql: "1")},
                {"DOSTEPNE_AUKCJE", new ColumnType(ColumnDataType.BOOL, isNullable: true, defaultValueSql: "1")},
            },
            UniqueConstraints = {
                new List<string>{ "ID_BLOBA" },
                new List<string>{ "INDEKS_KATALOGOWY", "NAZWA" }
            }
        };

        // Position and required tables are applied before the export batch is set, matching every
        // other definition here.
        artykulBlobTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // ID_BLOBA is left out of the export because it is auto-incremented on the target.
        artykulBlobTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
                Query = @"SELECT
                ARTYKUL_BLOB.INDEKS_KATALOGOWY,
                ARTYKUL_BLOB.ZDJECIE,
                ARTYKUL_BLOB.NAZWA,
                ARTYKUL_BLOB.DOMYSLNE,
                ARTYKUL_BLOB.GUID_ARTYKUL_BLOB,
                ARTYKUL_BLOB.ZDJECIE_TMP,
                ARTYKUL_BLOB.DOMYSLNE_AUKCJE,
                ARTYKUL_BLOB.DOMYSLNE_ABSTORE,
                ARTYKUL_BLOB.DOSTEPNE_ABSTORE,
                ARTYKUL_BLOB.DOSTEPNE_AUKCJE
            FROM ARTYKUL_BLOB"
            },
            PostExportSqlQueries = [
                    new ExportQueryCommand(
                        source: ExportQuerySource.Postgres,
                        query: @"UPDATE AB
                    SET AB.INDEKS_KATALOGOWY = RP.INDEKS_KATALOGOWY
                    FROM ARTYKUL_BLOB AB
                    JOIN ARTYKUL RP
                        ON RP.POLE10 = AB.INDEKS_KATALOGOWY
                        AND RP.POLE10 <> '';")
            ]
        };

        // After import, INDEKS_KATALOGOWY still holds the POLE10 value; the update replaces it
        // with the item's catalogue index, and rows with an empty POLE10 are skipped so they never
        // match.
        return artykulBlobTableData;
    }
}
