using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    /// <summary>
    /// Describes the FORMA_PLATNOSCI table under the KONTRAHENT parent. Its rows are produced by a
    /// named data generator, not copied by an export query.
    /// </summary>
    public class FormaPlatnosci
    {
        /// <summary>
        /// position and requiredTables are passed unchanged to ApplyPositionAndRequiredTables, so
        /// the caller controls ordering and dependencies.
        /// </summary>
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData tableData = new TableData("FORMA_PLATNOSCI", "KONTRAHENT", "Kontrahent")
            {
                StructureColumns = {
                {"ID_FORMY", new ColumnType(ColumnDataType.INT, null, null, null,false, true, true) },
                {"NAZWA", new ColumnType(ColumnDataType.STRING, null, null, null) },
                {"SYSTEMOWY", new ColumnType(ColumnDataType.BIT, null, null, null, true, false, false, "1") },
                {"DNI_NALEZNOSCI", new ColumnType(ColumnDataType.SMALLINT, null, null, null, true, false, false, "0") },
                {"DNI_ZOBOWIAZAN", new ColumnType(ColumnDataType.SMALLINT, null, null, null, true, false, false, "0") },
                {"GEN_AUTO_ROZLICZ", new ColumnType(ColumnDataType.SHORT, null, null, null, true, false, false, "0") },
                {"WLICZAJ_DO_LIMITU", new ColumnType(ColumnDataType.SHORT, null, null, null, true, false, false, "1") },
                {"TERMINAL", new ColumnType(ColumnDataType.SHORT, null, null, null, true, false, false, "0") },
                {"KOD", new ColumnType(ColumnDataType.VARCHAR, 3, null, null, true, false, false) },
                {"PROSTY_DETAL", new ColumnType(ColumnDataType.SHORT, null, null, null, true, false, false, "0") },
                {"LINKI_PLATNOSCI", new ColumnType(ColumnDataType.VARCHAR, 20, null, null, true, false, false, "''") },
                {"MA_NR_TRANSAKCJI", new ColumnType(ColumnDataType.SHORT, null, null, null, true, false, false, "0")},
                {"AKTYWNA", new ColumnType(ColumnDataType.BIT, null, null, null, true, false, false, "1") },
                {"ID_FIRMY", new ColumnType(ColumnDataType.INT, null, null, null, true, false, false) },
                {"ID_PLATNIKA", new ColumnType(ColumnDataType.INT, null, null, null, true, false, false) }
                }
            };
            // Applied after all columns are declared, so the definition is complete when position
            // and dependencies are attached.
            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // The generator is looked up by this string. Renaming the generator class without
            // updating the string breaks the link.
            tableData.DataGeneratorClassName = "FormaPlatnosciDataGenerator";

            return tableData;
        }
    }
}
