/*
 * CreateTableData describes a numbering-definition table with eight columns, none marked nullable,
 * primary key or auto-increment. It applies the caller's position and required tables, then names
 * a data generator class instead of attaching an export query.
 */
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;
using Shared.DataStructures;
using Shared.Enums;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    public class DefinicjaNumeracji
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // No numeric column here gives a precision or scale, and FORMAT is the only column
            // with a length. Those details come from ColumnType's defaults.
            var structureFields = new TableData("DEFINICJA_NUMERACJI", 
                "FIRMA",
                "Kontrahent")
            {
                StructureColumns =
                {
                    new KeyValuePair<string, ColumnType>("ID_FIRMY", new ColumnType(ColumnDataType.Numeric)),
                    new KeyValuePair<string, ColumnType>("DOKUMENT", new ColumnType(ColumnDataType.TinyInt)),
                    new KeyValuePair<string, ColumnType>("ID_TYPU", new ColumnType(ColumnDataType.Numeric)),
                    new KeyValuePair<string, ColumnType>("ID_ZASOBU", new ColumnType(ColumnDataType.Numeric)),
                    new KeyValuePair<string, ColumnType>("FORMAT", new ColumnType(ColumnDataType.Varchar, length: 50)),
                    new KeyValuePair<string, ColumnType>("OKRESNUMERACJI", new ColumnType(ColumnDataType.TinyInt)),
                    new KeyValuePair<string, ColumnType>("PARAMETR1", new ColumnType(ColumnDataType.TinyInt)),
                    new KeyValuePair<string, ColumnType>("PARAMETR2", new ColumnType(ColumnDataType.TinyInt)),
                }
            };

            structureFields.ApplyPositionAndRequiredTables(position, requiredTables);

            // The generator is referenced only by its class name as text, so the compiler will not
            // catch a rename of that class that leaves this string behind.
            structureFields.DataGeneratorClassName = "DefinicjaNumeracjiDataGenerator";

            return structureFields;

        }
    }
}
