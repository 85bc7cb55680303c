/*
 * Builds the schema description for FORMA_PLATNOSCI as a TableData. It defines fifteen columns
 * with their types and lengths, plus a trailing default text on most of them. It then applies the
 * caller's position and required-table list and records the name of a generator class. No export
 * query batch is attached here; only the generator name is set.
 */
using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    public class FormaPlatnosci
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // ID_FORMY uses the 18,0 numeric form with the false/true/true flag pattern that ID
            // and ID_RACHUNKU share in the sibling files. Most later columns pass a trailing
            // string such as "1" or "0" along with the column.
            TableData tableData = new TableData("FORMA_PLATNOSCI", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns = {
                new("ID_FORMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0,false, true, true)),
                new("NAZWA", new ColumnType(ColumnDataType.Varchar, null, null, null)),
                new("SYSTEMOWY", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "1")),
                new("DNI_NALEZNOSCI", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0")),
                new("DNI_ZOBOWIAZAN", new ColumnType(ColumnDataType.Integer, null, null, null, true, false, false, "0")),
                new("GEN_AUTO_ROZLICZ", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")),
                new("WLICZAJ_DO_LIMITU", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "1")),
                new("TERMINAL", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")),
                new("KOD", new ColumnType(ColumnDataType.Varchar, 3, null, null, true, false, false)),
                new("PROSTY_DETAL", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")),
                new("LINKI_PLATNOSCI", new ColumnType(ColumnDataType.Varchar, 20, null, null, true, false, false, "''")),
                new("MA_NR_TRANSAKCJI", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")),
                new("AKTYWNA", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "1")),
                new("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false)),
                new("ID_PLATNIKA", new ColumnType(ColumnDataType.Numeric, null, 18, 0, true, false, false))
                }
            };
            // This runs after the initializer has filled StructureColumns, so the call sees the
            // complete column list.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // The generator class is named by a plain string, so renaming that class is not caught
            // at compile time and must be matched here by hand.
            tableData.DataGeneratorClassName = "FormaPlatnosciDataGenerator";

            return tableData;
        }
    }
}
