/*
 * Defines the table of contractor bank accounts and how it is exported. Columns are declared
 * partly in the initializer and partly by separate Add calls. A unique pair of contractor and
 * account number is set before ApplyPositionAndRequiredTables receives the caller's arguments. The
 * export SELECT carries the bank's number in the ID_BANKU slot instead of its key. Two post-export
 * UPDATE commands then link each KONTRAHENT to an account and turn that bank number back into a
 * BANKI key.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using System.Collections.Generic;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent;
public static class RachunekKontrahenta
{
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // Key columns are NUMERIC(18,0), the same type the export SELECT casts the bank number to,
        // so that number fits the ID_BANKU column.
        var tableData = new TableData(
            name: "RACHUNEK_KONTRAHENTA",
            parent: "KONTRAHENT",
            root: "Kontrahent"
        )
        {
            StructureColumns =
            {
                new("ID_RACHUNKU", new(ColumnDataType.Numeric, null, 18, 0, isPrimaryKey: true, isNullable: false, isAutoIncrement: true)),
                new("ID_KONTRAHENTA", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false))
            }
        };

        tableData.StructureColumns.Add(
            new("NUMER_RACHUNKU", new(ColumnDataType.Varchar, 100, isNullable: false)));

        tableData.StructureColumns.Add(
            new("SYM_WALUTY", new(ColumnDataType.Varchar, 3, isNullable: false)));

        tableData.StructureColumns.Add(
            new("ID_BANKU", new(ColumnDataType.Numeric, null, 18, 0, isNullable: false)));

        tableData.StructureColumns.Add(
            new("LK", new(ColumnDataType.Varchar, 2, isNullable: false)));

        tableData.StructureColumns.Add(
            new("AKTYWNY", new(ColumnDataType.TinyInt, isNullable: false)));

        tableData.StructureColumns.Add(
            new("NAZWA", new(ColumnDataType.Varchar, 50, isNullable: false)));

        tableData.StructureColumns.Add(
            new("PP_BLOKADA", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));

        tableData.StructureColumns.Add(
            new("NRB", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));

        tableData.StructureColumns.Add(
            new("NUMER_RB", new(ColumnDataType.Varchar, 26, isNullable: false)));

        tableData.StructureColumns.Add(
            new("RACHUNEK_VAT", new(ColumnDataType.TinyInt, isNullable: false, defaultValue: "0")));

        tableData.StructureColumns.Add(
            new("GUID_RODO_RACHUNEK_KONTRAHENTA", new(ColumnDataType.UniqueIdentifier, isNullable: true, defaultValue: "newid()")));

        // This default is an SQL expression for the database to evaluate: a dbo function applied
        // to getdate()-(1), that is, the previous day. The text must therefore stay valid T-SQL.
        tableData.StructureColumns.Add(
            new("RODO_DATA", new(ColumnDataType.Integer, isNullable: true, defaultValue: "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")));

        tableData.StructureColumns.Add(
            new("RODO_ZANONIMIZOWANY", new(ColumnDataType.TinyInt, isNullable: true, defaultValue: "0")));



        // A contractor may hold several accounts, but a given NUMER_RACHUNKU may appear only once
        // per ID_KONTRAHENTA.
        tableData.UniqueConstraints.Add(
            new() { "ID_KONTRAHENTA", "NUMER_RACHUNKU" });

        tableData.ApplyPositionAndRequiredTables(position, requiredTables);

        // For example, an account whose source bank has NUMER_BANKU 1020 exports ID_BANKU = 1020.
        // An account with no matching BANKI row gets null from the LEFT JOIN, and COALESCE turns
        // that into 0 so the non-nullable column is still filled. The inner JOIN on KONTRAHENT
        // drops accounts without an owner.
        var exportQueryBatch = new ExportQueryBatch
        {
            SqlExport =
            {
                Query = @"SELECT
                KONTRAHENT.idExport AS ID_KONTRAHENTA,
                RACHUNEK_KONTRAHENTA.NUMER_RACHUNKU,
                RACHUNEK_KONTRAHENTA.SYM_WALUTY,
                COALESCE(CAST(BANKI.NUMER_BANKU AS NUMERIC(18,0)), 0) AS ID_BANKU,
                RACHUNEK_KONTRAHENTA.LK,
                RACHUNEK_KONTRAHENTA.AKTYWNY,
                RACHUNEK_KONTRAHENTA.NAZWA,
                RACHUNEK_KONTRAHENTA.PP_BLOKADA,
                RACHUNEK_KONTRAHENTA.NRB,
                RACHUNEK_KONTRAHENTA.NUMER_RB,
                RACHUNEK_KONTRAHENTA.RACHUNEK_VAT,
                RACHUNEK_KONTRAHENTA.GUID_RODO_RACHUNEK_KONTRAHENTA,
                RACHUNEK_KONTRAHENTA.RODO_DATA,
                RACHUNEK_KONTRAHENTA.RODO_ZANONIMIZOWANY
            FROM RACHUNEK_KONTRAHENTA
            JOIN KONTRAHENT ON RACHUNEK_KONTRAHENTA.ID_KONTRAHENTA = KONTRAHENT.ID_KONTRAHENTA
            LEFT JOIN BANKI ON RACHUNEK_KONTRAHENTA.ID_BANKU = BANKI.ID_BANKU"
            },

            PostExportSqlQueries = new List<ExportQueryCommand>
            {
                new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE K
                  SET K.ID_RACHUNKU = RK.ID_RACHUNKU
                  FROM KONTRAHENT K
                  JOIN RACHUNEK_KONTRAHENTA RK
                    ON RK.ID_KONTRAHENTA = K.ID_KONTRAHENTA;"),
                new ExportQueryCommand(
                ExportQuerySource.MsSQL,
                @"UPDATE RK
                  SET RK.ID_BANKU = B.ID_BANKU
                  FROM RACHUNEK_KONTRAHENTA RK
                  JOIN BANKI B
                    ON B.NUMER_BANKU = RK.ID_BANKU;")
            }
        };


        // The second post-export UPDATE replaces the number held in ID_BANKU with the ID_BANKU of
        // the BANKI row whose NUMER_BANKU equals it, so 1020 becomes that bank's key. Rows whose
        // number matches no bank keep their value. The first UPDATE writes into
        // KONTRAHENT.ID_RACHUNKU the ID_RACHUNKU of an account joined on ID_KONTRAHENTA.
        tableData.ExportQueryBatch = exportQueryBatch;


        return tableData;
    }
}
