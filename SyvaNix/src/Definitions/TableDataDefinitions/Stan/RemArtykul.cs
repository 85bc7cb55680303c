/*
 * Describes the REM_ARTYKUL table as an ordered set of 24 columns with their types, lengths,
 * nullability and defaults, plus a single-column uniqueness rule on ID_POZYCJI. CreateTableData
 * builds the object, then applies the position and prerequisite table names that TableDataRegistry
 * passes in (35 and JEDNOSTKA). It also names the row generator class as a plain string.
 */
using System.Collections.Generic;
using Shared.DataStructures;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Stan;

public class RemArtykul
{
    /// <summary>
    /// Returns a new TableData on each call, so changes a caller makes to one result do not reach
    /// another. requiredTables is handed on as given; the registry passes null for tables with no
    /// prerequisites.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // StructureColumns and UniqueConstraints use collection initializers without new, which
        // call Add on collections the TableData already holds, so those properties must be
        // non-null after construction. Columns are added in the order written. ID_ARTYKULU, NAZWA,
        // INDEKS_KATALOGOWY and INDEKS_HANDLOWY pass isNullable: false by name. STAN and WYKONANY
        // get the default text "0".
        TableData tableData = new TableData("REM_ARTYKUL", "DOKUMENT_MAGAZYNOWY", "Stan")
        {
            StructureColumns =
            {
                new KeyValuePair<string, ColumnType>(
                    "ID_POZYCJI", new ColumnType(ColumnDataType.Char, null, null, null, false, true, true)),
                new KeyValuePair<string, ColumnType>(
                    "ID_DOK_MAGAZYNOWEGO", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                new KeyValuePair<string, ColumnType>(
                    "ID_ARTYKULU", new ColumnType(ColumnDataType.Char, isNullable: false)),
                new KeyValuePair<string, ColumnType>(
                    "ID_MAGAZYNU", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                new KeyValuePair<string, ColumnType>(
                    "ID_KATEGORII", new ColumnType(ColumnDataType.Char)),
                new KeyValuePair<string, ColumnType>(
                    "VAT_ZAKUPU", new ColumnType(ColumnDataType.Char, 3)),
                new KeyValuePair<string, ColumnType>(
                    "NAZWA", new ColumnType(ColumnDataType.Varchar, 40, isNullable: false)),
                new KeyValuePair<string, ColumnType>(
                    "NAZWA2", new ColumnType(ColumnDataType.Varchar, 190)),
                new KeyValuePair<string, ColumnType>(
                    "INDEKS_KATALOGOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: false)),
                new KeyValuePair<string, ColumnType>(
                    "INDEKS_HANDLOWY", new ColumnType(ColumnDataType.Varchar, 20, isNullable: false)),
                new KeyValuePair<string, ColumnType>(
                    "RODZAJ", new ColumnType(ColumnDataType.Varchar, 10)),
                new KeyValuePair<string, ColumnType>(
                    "CENA_ZAKUPU_NETTO", new ColumnType(ColumnDataType.Decimal)),
                new KeyValuePair<string, ColumnType>(
                    "CENA_ZAKUPU_BRUTTO", new ColumnType(ColumnDataType.Decimal)),
                new KeyValuePair<string, ColumnType>(
                    "STAN", new ColumnType(ColumnDataType.Decimal, defaultValue: "0")),
                new KeyValuePair<string, ColumnType>(
                    "STAN_PO", new ColumnType(ColumnDataType.Decimal)),
                new KeyValuePair<string, ColumnType>(
                    "JEDNOSTKA", new ColumnType(ColumnDataType.Varchar, 10)),
                new KeyValuePair<string, ColumnType>(
                    "PRZELICZNIK", new ColumnType(ColumnDataType.Decimal)),
                new KeyValuePair<string, ColumnType>(
                    "ID_DOK_MAG_OLD", new ColumnType(ColumnDataType.Char)),
                new KeyValuePair<string, ColumnType>(
                    "NR_SERII", new ColumnType(ColumnDataType.Varchar, 50)),
                new KeyValuePair<string, ColumnType>(
                    "DATA_WAZNOSCI", new ColumnType(ColumnDataType.Integer)),
                new KeyValuePair<string, ColumnType>(
                    "ID_POZ_DOK_MAG", new ColumnType(ColumnDataType.Char)),
                new KeyValuePair<string, ColumnType>(
                    "DATA", new ColumnType(ColumnDataType.Integer)),
                new KeyValuePair<string, ColumnType>(
                    "NR_DOSTAWY", new ColumnType(ColumnDataType.Varchar, 30)),
                new KeyValuePair<string, ColumnType>(
                    "WYKONANY", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0"))
            },
            UniqueConstraints =
            {
                new List<string> { "ID_POZYCJI" }
            }
        };

        // The position set here is what TableDataHelper.FormatName puts in front of the table
        // name, for example "35. " for this table when registered by TableDataRegistry.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        // The generator is named by a string, not a type, so renaming that class gives no compile
        // error here and the two must be kept in step by hand.
        tableData.DataGeneratorClassName = "RemArtykulDataGenerator";

        return tableData;
    }
}
