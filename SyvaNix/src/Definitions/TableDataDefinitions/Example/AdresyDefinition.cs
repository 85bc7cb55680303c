/*
 * Builds the definition of the Adresy example table, which sits under the Kontrahent root with no
 * parent, and attaches an export batch to it. The method declares three columns and applies the
 * caller's position and required tables. It then sets a pre-export query, a SELECT that reads the
 * two data columns, and a parameterised INSERT whose parameter string refers to the pre-export
 * result.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Example
{
    public static class AdresyDefinition
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData exampleTableData =
                new TableData(
                    name: "Adresy",
                    parent: null,
                    root: "Kontrahent")
                {
                    StructureColumns =
                        {
                            new("Id", new ColumnType(ColumnDataType.Numeric, isNullable: false, isPrimaryKey: true, isAutoIncrement: true)),
                            new("Adres", new ColumnType(ColumnDataType.Varchar, length: 200, isNullable: false)),
                            new("Opis", new ColumnType(ColumnDataType.Varchar, length: 200, isNullable: false))
                        }
                };

            exampleTableData.ApplyPositionAndRequiredTables(position, requiredTables);

            ExportQueryBatch batch = new ExportQueryBatch();
            batch.PreExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(
                    ExportQuerySource.MsSQL,
                    "SELECT 'cos' as odp")
            };

            // Id is left out of the SELECT because it is the auto-increment primary key.
            batch.SqlExport.Query = @"
                SELECT 
                    Adresy.Adres,
                    Adresy.Opis
                FROM Adresy";
            batch.SqlExportInsert.Query = @"
                INSERT INTO Adresy (Adres, Opis)
                VALUES (@p0, @p1 +' - ' + @0)";
            // The parameter string names index 0 and the column 'odp', which is the alias that the
            // single pre-export query selects.
            batch.SqlExportInsert.Parameters = "[0]['odp']";

            exampleTableData.ExportQueryBatch = batch;
            return exampleTableData;
        }
    }
}
