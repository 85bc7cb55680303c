/*
 * Defines ARTYKUL_OPIS, a child of ARTYKUL keyed by ID_ARTYKULU with one OPIS column of up to 8000
 * characters, and an export that replaces the stored ID_ARTYKULU with the matching
 * ARTYKUL.idExport.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;

public class ArtykulOpis {
    public static TableData CreateTableData(int position, List<string> requiredTables) {
        TableData artykulOpisTableData = new TableData(
            name: "ARTYKUL_OPIS",
            parent: "ARTYKUL",
            root: "Magazyn"
        ) {
            StructureColumns = {
                new("ID_ARTYKULU", new ColumnType(ColumnDataType.Varchar, isPrimaryKey: true)),
                new("OPIS", new ColumnType(ColumnDataType.Varchar, length: 8000))
            }
        };

        artykulOpisTableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // ARTYKUL is matched by POLE10 and inner-joined, so a description with no such article is
        // left out, and one matched by several articles is exported once per article.
        artykulOpisTableData.ExportQueryBatch = new ExportQueryBatch() {
            SqlExport = {
                Query = @"SELECT
                ARTYKUL.idExport AS ID_ARTYKULU,
                ARTYKUL_OPIS.OPIS
            FROM ARTYKUL_OPIS
            JOIN ARTYKUL ON ARTYKUL.POLE10 = ARTYKUL_OPIS.ID_ARTYKULU"
            }
        };

        return artykulOpisTableData;
    }
}
