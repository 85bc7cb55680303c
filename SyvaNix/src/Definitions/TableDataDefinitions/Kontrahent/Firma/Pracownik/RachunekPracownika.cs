/*
 * Builds the RACHUNEK_PRACOWNIKA table definition, a child of PRACOWNIK under the Kontrahent root,
 * with its export batch. The key and employee columns come from the initializer, and the rest are
 * appended in order. A unique constraint and the caller's position and required tables are then
 * applied. The export SELECT replaces the stored employee and bank ids with the idExport values of
 * the joined rows, and the post-export command writes an account id back into PRACOWNIK.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;
using SyvaNix.Definitions;
using SyvaNix.Definitions.DataGeneratorDefinitions;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma.Pracownik
{
    public class RachunekPracownika
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            TableData rachunekPracownikaTableData = new TableData(
                name: "RACHUNEK_PRACOWNIKA",
                parent: "PRACOWNIK",
                root: "Kontrahent"
            )
            {
                StructureColumns =
                {
                    new("ID_RACHUNKU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0, isNullable: false, isAutoIncrement: true, isPrimaryKey: true)),

                    new("ID_PRACOWNIKA", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)),                    
                }
            };

            rachunekPracownikaTableData.StructureColumns.Add(new("SYM_WALUTY", new ColumnType(ColumnDataType.Varchar, length: 3)));
            rachunekPracownikaTableData.StructureColumns.Add(new("ID_BANKU", new ColumnType(ColumnDataType.Numeric, precision: 18, scale: 0)));
            rachunekPracownikaTableData.StructureColumns.Add(new("NUMER_RACHUNKU", new ColumnType(ColumnDataType.Varchar, length: 100)));
            rachunekPracownikaTableData.StructureColumns.Add(new("LK", new ColumnType(ColumnDataType.Varchar, length: 2)));
            rachunekPracownikaTableData.StructureColumns.Add(new("AKTYWNY", new ColumnType(ColumnDataType.TinyInt)));
            rachunekPracownikaTableData.StructureColumns.Add(new("WLASCICIEL_RACHUNKU", new ColumnType(ColumnDataType.Varchar, length: 100)));
            rachunekPracownikaTableData.StructureColumns.Add(new("NAZWA", new ColumnType(ColumnDataType.Varchar, length: 50)));
            rachunekPracownikaTableData.StructureColumns.Add(new("NRB", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
            rachunekPracownikaTableData.StructureColumns.Add(new("RODZAJ_RACHUNKU", new ColumnType(ColumnDataType.TinyInt, defaultValue: "0")));
            // These defaults are set on the database side. newid() gives each row a fresh GUID,
            // and RODO_DATA defaults to a database function applied to getdate()-(1), which is the
            // current date and time minus one day.
            rachunekPracownikaTableData.StructureColumns.Add(new("GUID_RODO_RACHUNEK_PRACOWNIKA", new ColumnType(ColumnDataType.UniqueIdentifier, isNullable: false, defaultValue: "newid()")));
            rachunekPracownikaTableData.StructureColumns.Add(new("RODO_DATA", new ColumnType(ColumnDataType.Integer, isNullable: false, defaultValue: "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")));
            rachunekPracownikaTableData.StructureColumns.Add(new("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));
            // The pair must be unique, so one employee may hold several accounts as long as their
            // numbers differ.
            rachunekPracownikaTableData.UniqueConstraints.Add(new List<string>() { "ID_PRACOWNIKA", "NUMER_RACHUNKU" });

            rachunekPracownikaTableData.ApplyPositionAndRequiredTables(position, requiredTables);

            ExportQueryBatch batch = new ExportQueryBatch();
            // The inner join on PRACOWNIK drops accounts whose employee is missing. The LEFT JOIN
            // keeps accounts with no matching bank, and COALESCE turns their ID_BANKU into 0.
            // ID_RACHUNKU is not selected because it is the auto-increment key.
            batch.SqlExport.Query = @"SELECT
            PRACOWNIK.idExport AS ID_PRACOWNIKA,
            RACHUNEK_PRACOWNIKA.SYM_WALUTY,
            COALESCE(BANKI.idExport,0) AS ID_BANKU,
            RACHUNEK_PRACOWNIKA.NUMER_RACHUNKU,
            RACHUNEK_PRACOWNIKA.LK,
            RACHUNEK_PRACOWNIKA.AKTYWNY,
            RACHUNEK_PRACOWNIKA.WLASCICIEL_RACHUNKU,
            RACHUNEK_PRACOWNIKA.NAZWA,
            RACHUNEK_PRACOWNIKA.NRB,
            RACHUNEK_PRACOWNIKA.RODZAJ_RACHUNKU,
            RACHUNEK_PRACOWNIKA.GUID_RODO_RACHUNEK_PRACOWNIKA,
            RACHUNEK_PRACOWNIKA.RODO_DATA,
            RACHUNEK_PRACOWNIKA.RODO_ZANONIMIZOWANY
        FROM RACHUNEK_PRACOWNIKA
        JOIN PRACOWNIK ON RACHUNEK_PRACOWNIKA.ID_PRACOWNIKA = PRACOWNIK.ID_PRACOWNIKA
        LEFT JOIN BANKI ON RACHUNEK_PRACOWNIKA.ID_BANKU = BANKI.ID_BANKU";
            // Only employees with at least one joined account are changed. Each one gets an
            // ID_RACHUNKU taken from an account whose ID_PRACOWNIKA equals its own, and employees
            // without accounts keep their current value.
            batch.PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(
                    ExportQuerySource.MsSQL,
                    @"UPDATE P
                  SET P.ID_RACHUNKU = RP.ID_RACHUNKU
                  FROM PRACOWNIK P
                  JOIN RACHUNEK_PRACOWNIKA RP
                    ON RP.ID_PRACOWNIKA = P.ID_PRACOWNIKA;"
                )
            };

            rachunekPracownikaTableData.ExportQueryBatch = batch;

            return rachunekPracownikaTableData;
        }
    }
}
