/*
 * Describes the four-column INTERFIRMAPOZYCJA table, which links a position id and a firm id to a
 * text value of up to 200 characters. It then applies the caller's position and required tables
 * and names its generator class.
 */
using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    public class InterFirmaPozycja
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData tableData = new TableData("INTERFIRMAPOZYCJA", "FIRMA", "Kontrahent")
            {
                StructureColumns = {
                new("ID", new ColumnType(ColumnDataType.Numeric, null, 18, 0,false, true, true)),
                new("ID_POZYCJI", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                new("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0)),
                new("WARTOSC", new ColumnType(ColumnDataType.Varchar,200, null, null))
                }
            };
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);
            // The generator is referenced only by this string, so it must match the class name
            // exactly.
            tableData.DataGeneratorClassName = "InterFirmaPozycjaDataGenerator";
            return tableData;
        }
    }
}
