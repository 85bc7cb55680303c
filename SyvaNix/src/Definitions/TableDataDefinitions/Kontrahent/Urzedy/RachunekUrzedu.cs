/*
 * Defines the bank-account table for URZEDY records and its export. Columns are declared in the
 * initializer and by Add calls, followed by a unique constraint and then
 * ApplyPositionAndRequiredTables with the caller's arguments. The SELECT replaces the owner key
 * with URZEDY.idExport and the bank key with the bank's number. A single post-export UPDATE maps
 * that number back to a BANKI key.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Urzedy;
public class RachunekUrzedu
{
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // parent names URZEDY, which is the table the export SELECT joins on, while root is set to
        // "Kontrahent".
        var tableData = new TableData(
            name: "RACHUNEK_URZEDU",
            parent: "URZEDY",
            root: "Kontrahent"
        )
        {
            StructureColumns =
            {
                new("ID_RACHUNKU", new(ColumnDataType.Numeric, null, 18, 0, isPrimaryKey: true, isNullable: false, isAutoIncrement: true)),
                new("ID_URZEDU", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false)),
                new("ID_BANKU", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false)) 
            }
        };

        tableData.StructureColumns.Add(
            new("SYM_WALUTY", new(ColumnDataType.Varchar, 3, isNullable: false)));

        tableData.StructureColumns.Add(
            new("NUMER_RACHUNKU", new(ColumnDataType.Varchar, 100, isNullable: false)));

        tableData.StructureColumns.Add(
            new("AKTYWNY", new(ColumnDataType.TinyInt, isNullable: false)));

        tableData.StructureColumns.Add(
            new("NAZWA", new(ColumnDataType.Varchar, 50, isNullable: false)));

        tableData.StructureColumns.Add(
            new("LK", new(ColumnDataType.Varchar, 2, isNullable: false)));

        tableData.StructureColumns.Add(
            new("NRB", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));

        tableData.StructureColumns.Add(
            new("RODZAJ_RACHUNKU", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));



        tableData.UniqueConstraints.Add(
            new() { "ID_RACHUNKU", "NUMER_RACHUNKU" });

        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // The inner JOIN on URZEDY drops accounts whose ID_URZEDU has no owner row. The LEFT JOIN
        // on BANKI keeps accounts without a bank; for them COALESCE exports 0, while an account at
        // a bank numbered 1020 exports 1020.
        var exportQueryBatch = new ExportQueryBatch
        {
            SqlExport =
            {
                Query = @"SELECT
                URZEDY.idExport AS ID_URZEDU,
                COALESCE(CAST(BANKI.NUMER_BANKU AS NUMERIC(18,0)), 0) AS ID_BANKU,
                RACHUNEK_URZEDU.SYM_WALUTY,
                RACHUNEK_URZEDU.NUMER_RACHUNKU,
                RACHUNEK_URZEDU.AKTYWNY,
                RACHUNEK_URZEDU.NAZWA,
                RACHUNEK_URZEDU.LK,
                RACHUNEK_URZEDU.NRB,
                RACHUNEK_URZEDU.RODZAJ_RACHUNKU
            FROM RACHUNEK_URZEDU
            JOIN URZEDY ON RACHUNEK_URZEDU.ID_URZEDU = URZEDY.ID_URZEDU
            LEFT JOIN BANKI ON RACHUNEK_URZEDU.ID_BANKU = BANKI.ID_BANKU"
            },

            PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE RU
                  SET RU.ID_BANKU = B.ID_BANKU
                  FROM RACHUNEK_URZEDU RU
                  JOIN BANKI B
                    ON B.NUMER_BANKU = RU.ID_BANKU;")
            }
        };


        // The post-export UPDATE joins BANKI on NUMER_BANKU = ID_BANKU, so the 1020 above becomes
        // that bank's ID_BANKU. A value that matches no bank number is left as exported.
        tableData.ExportQueryBatch = exportQueryBatch;
        
        return tableData;
    }
}
