/*
 * Describes the ARTYKUL_BLOB table, a child of ARTYKUL under the Magazyn root, as a TableData with
 * columns and two unique keys. CreateTableData builds the definition, passes position and
 * requiredTables to ApplyPositionAndRequiredTables, attaches a plain SELECT plus one MsSQL command
 * run after the export, and returns the object. The SELECT lists every column except ID_BLOBA, the
 * one marked primary key and auto-increment.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class ArtykulBlob {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        // Defaults are SQL expression text: an empty literal for INDEKS_KATALOGOWY, newid() for
        // the GUID, 0 for the DOMYSLNE flags and 1 for the DOSTEPNE flags. The second unique key
        // covers the pair of index and name, not either alone.
        TableData artykulBlobTableData = new TableData(
            name: "ARTYKUL_BLOB",
            parent: "ARTYKUL",
            root: "Magazyn"
        ) {
            StructureColumns = {
                new("ID_BLOBA", new ColumnType(ColumnDataType.Varchar, isPrimaryKey: true, isAutoIncrement: true)),
                new("INDEKS_KATALOGOWY", new ColumnType(ColumnDataType.Varchar, 20, defaultValue: "''")),
                new("ZDJECIE", new ColumnType(ColumnDataType.Binary, isNullable: true)),
                new("NAZWA", new ColumnType(ColumnDataType.Varchar, 100, isNullable: true)),
                new("DOMYSLNE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("GUID_ARTYKUL_BLOB", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: true, defaultValue: "newid()")),
                new("ZDJECIE_TMP", new ColumnType(ColumnDataType.Image, isNullable: true)),
                new("DOMYSLNE_AUKCJE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("DOMYSLNE_ABSTORE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")),
                new("DOSTEPNE_ABSTORE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")),
                new("DOSTEPNE_AUKCJE", new ColumnType(ColumnDataType.TinyInt, isNullable: true, defaultValue: "1")),
            },
            UniqueConstraints = {
                new List<string>{ "ID_BLOBA" },
                new List<string>{ "INDEKS_KATALOGOWY", "NAZWA" }
            }
        };

        artykulBlobTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // After the export, a blob whose INDEKS_KATALOGOWY equals some ARTYKUL.POLE10 takes that
        // article's INDEKS_KATALOGOWY; a blob holding 'A1', with an article whose POLE10 is 'A1'
        // and index 'X9', ends with 'X9', while unmatched blobs keep their value. The RP.POLE10 <>
        // '' test stops blobs left at the empty default from matching articles with an empty
        // POLE10.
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
                        source: ExportQuerySource.MsSQL,
                        query: @"UPDATE AB
                    SET AB.INDEKS_KATALOGOWY = RP.INDEKS_KATALOGOWY
                    FROM ARTYKUL_BLOB AB
                    JOIN ARTYKUL RP
                        ON RP.POLE10 = AB.INDEKS_KATALOGOWY
                        AND RP.POLE10 <> '';")
            ]
        };

        return artykulBlobTableData;
    }
}
