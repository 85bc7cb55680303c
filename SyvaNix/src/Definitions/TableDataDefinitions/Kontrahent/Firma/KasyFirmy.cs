/*
 * Describes KASY_FIRMY and attaches a two-step export. A query on the MS SQL side first reads the
 * current highest ID_KASY. The SQLite query then shifts every exported ID_KASY by that value, so
 * imported rows get ids above the existing ones.
 */
using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    public static class KasyFirmy
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData tableData = new TableData("KASY_FIRMY", "FIRMA", "Kontrahent")
            {
                StructureColumns = {
                    new("ID_KASY", new ColumnType(ColumnDataType.Numeric,null,18,0,true,true,false)),
                    new("ID_FIRMY", new ColumnType(ColumnDataType.Numeric, null, 18, 0))
                }
            };

            // Columns added after the initializer still land in StructureColumns before
            // ApplyPositionAndRequiredTables runs below.
            tableData.StructureColumns.Add(new("SYMBOL", new ColumnType(ColumnDataType.Varchar, 5, null, null, true)));
            tableData.StructureColumns.Add(new("NAZWA", new ColumnType(ColumnDataType.Varchar, 50, null, null)));
            tableData.StructureColumns.Add(new("KONTO_FK", new ColumnType(ColumnDataType.Varchar, 70, null, null, true)));
            tableData.StructureColumns.Add(new("RAP_WALUTOWE", new ColumnType(ColumnDataType.TinyInt, 2, null, null, true)));
            tableData.StructureColumns.Add(new("ARCHIWUM", new ColumnType(ColumnDataType.TinyInt, null, null, null, true)));

            // The pair of ID_KASY and ID_FIRMY is unique, not ID_KASY alone.
            tableData.UniqueConstraints.Add(new List<string> { "ID_KASY", "ID_FIRMY" });

            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            tableData.ExportQueryBatch = new ExportQueryBatch
            {
                PreExportSqlQueries = new List<ExportQueryCommand>
                {
                    new ExportQueryCommand(ExportQuerySource.MsSQL, "SELECT ISNULL(MAX(ID_KASY), 0) AS MaxIdKasy FROM KASY_FIRMY;")                            
                },
                SqlExport = new ExportQueryCommand(
                    ExportQuerySource.SQLite, 
                    @"SELECT
                FIRMA.idExport AS ID_FIRMY,
                KASY_FIRMY.ID_KASY + @0 AS ID_KASY,
                KASY_FIRMY.SYMBOL,
                KASY_FIRMY.NAZWA,
                KASY_FIRMY.KONTO_FK,
                KASY_FIRMY.RAP_WALUTOWE,
                KASY_FIRMY.ARCHIWUM
            FROM KASY_FIRMY
            JOIN FIRMA ON KASY_FIRMY.ID_FIRMY = FIRMA.ID_FIRMY",
                    parameters: "[0]['MaxIdKasy']"
                )
            };

            return tableData;
        }
            
    }    
}
