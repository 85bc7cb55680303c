/*
 * Builds the definition of the LOKALIZACJA table (storage locations within a warehouse). It sets
 * the column layout, passes the caller's position and required tables to the result, and attaches
 * a SQL export query. That query reads each location together with its warehouse. Each call
 * returns a new, independent TableData.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Magazyn;

public class Lokalizacja
{
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // The second constructor argument is MAGAZYN here and null in the warehouse definition. Of
        // the columns, only LOKALIZACJA has a length limit (30), and NR is a bit column that
        // defaults to 0.
        var tableData = new TableData("LOKALIZACJA", "MAGAZYN", "Magazyn")
        {
            StructureColumns =
            {
                new KeyValuePair<string, ColumnType>("ID_LOKALIZACJA", new ColumnType(ColumnDataType.Varchar, null, null, null, isAutoIncrement: true, isPrimaryKey: true)),
                new KeyValuePair<string, ColumnType>("ID_MAGAZYNU", new ColumnType(ColumnDataType.Varchar)),
                new KeyValuePair<string, ColumnType>("LOKALIZACJA", new ColumnType(ColumnDataType.Varchar, length: 30, isNullable: true)),
                new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, isNullable: true)),
                new KeyValuePair<string, ColumnType>("NR", new ColumnType(ColumnDataType.Bit, isNullable: true, defaultValue: "0"))
            }
        };
        // position and requiredTables are passed on unchanged. This method does not check them.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        tableData.ExportQueryBatch = new ExportQueryBatch();
        // ID_MAGAZYNU is taken from MAGAZYN.idExport, so warehouse rows must already carry their
        // exported ids before this runs. ID_LOKALIZACJA is not selected; the key
        // comes from the identity column.
        tableData.ExportQueryBatch.SqlExport.Query = @"SELECT
                MAGAZYN.idExport AS ID_MAGAZYNU,
                LOKALIZACJA.LOKALIZACJA,
                LOKALIZACJA.OPIS,
                LOKALIZACJA.NR
            FROM LOKALIZACJA
            JOIN MAGAZYN ON MAGAZYN.ID_MAGAZYNU = LOKALIZACJA.ID_MAGAZYNU";

        // The caller receives a fully built definition. It holds no state shared with other calls.
        return tableData;
    }
}
