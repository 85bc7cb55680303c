using Shared.DataStructures;
using Shared.Enums;
using System.Collections.Generic;
using Shared.DataStructures.ExportQuery;

namespace SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma
{
    /// <summary>
    /// Describes RACHUNEK_FIRMY and copies company bank accounts from the source database,
    /// remapping the company and bank references.
    /// </summary>
    public class RachunekFirmy
    {
        public static TableData CreateTableData(int position, List<string> requiredTables)
        {
            // The ID_RACHUNKU definition uses the same flag pattern as FORMA_PLATNOSCI.ID_FORMY.
            // The export query does not select this column, so the target supplies it.
            TableData tableData = new TableData("RACHUNEK_FIRMY", "FIRMA", "Kontrahent")
            {
                StructureColumns = {
                    new("ID_RACHUNKU", new ColumnType(ColumnDataType.Numeric,null,18,0,false,true,true)),
                    new("ID_FIRMY", new ColumnType(ColumnDataType.Numeric,null,18,0,true)),
                    new("ID_BANKU", new ColumnType(ColumnDataType.Numeric,null,18,0,true)),

                }
            };
            tableData.StructureColumns.Add(new("SYM_WALUTY", new ColumnType(ColumnDataType.Varchar, 3, null, null,true)));
            tableData.StructureColumns.Add(new("NUMER_RACHUNKU", new ColumnType(ColumnDataType.Varchar, 100, null, null)));
            tableData.StructureColumns.Add(new("LK", new ColumnType(ColumnDataType.Varchar, 2, null, null, true)));
            tableData.StructureColumns.Add(new("AKTYWNY", new ColumnType(ColumnDataType.TinyInt, null, null, null, true)));
            tableData.StructureColumns.Add(new("KOD_RACHUNKU", new ColumnType(ColumnDataType.Integer, null, null, null, true)));
            tableData.StructureColumns.Add(new("NAZWA", new ColumnType(ColumnDataType.Varchar, 50, null, null, true)));
            tableData.StructureColumns.Add(new("KONTO_FK", new ColumnType(ColumnDataType.Varchar, 70, null, null, true)));
            tableData.StructureColumns.Add(new("PP_RACHUNEK_VAT", new ColumnType(ColumnDataType.TinyInt, null, null, null,true,false,false, "0")));
            tableData.StructureColumns.Add(new("RAP_WALUTOWE", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")));
            tableData.StructureColumns.Add(new("DOMYSLNY_WAL", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")));
            tableData.StructureColumns.Add(new("SYM_KRAJU", new ColumnType(ColumnDataType.Varchar, 3, null, null, true, false, false, "'PL'")));
            tableData.StructureColumns.Add(new("NRB", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")));
            tableData.StructureColumns.Add(new("RODZAJ_RACHUNKU", new ColumnType(ColumnDataType.TinyInt, null, null, null, true, false, false, "0")));
            // newid() and the date-function default take effect only for inserts that omit these
            // columns. The export query selects both columns, so copied rows keep their source
            // values.
            tableData.StructureColumns.Add(new("GUID_RODO_RACHUNEK_FIRMY", new ColumnType(ColumnDataType.UniqueIdentifier, null, null, null, false, false, false, "newid()")));
            // Stores yesterday's date converted by the target's
            // WAPROERP_Func_DateTimeToClarionDate function. That function must exist in the target
            // database.
            tableData.StructureColumns.Add(new("RODO_DATA", new ColumnType(ColumnDataType.Integer, null, null, null, false, false, false, "[dbo].[WAPROERP_Func_DateTimeToClarionDate](getdate()-(1))")));
            tableData.StructureColumns.Add(new("RODO_ZANONIMIZOWANY", new ColumnType(ColumnDataType.TinyInt, null, null, null, false, false, false, "0")));

            // A company cannot hold the same account number twice. Copying accounts that already
            // exist in the target collides on this pair.
            tableData.UniqueConstraints.Add(new List<string> { "ID_FIRMY", "NUMER_RACHUNKU" });

            tableData.ApplyPositionAndRequiredTables(position, requiredTables);

            // Unlike KASY_FIRMY, no pre-export query or accessor is set. The query therefore has
            // no parameter, and ids are not offset.
            ExportQueryBatch exportQueryBatch = new ExportQueryBatch();
            // The LEFT JOIN keeps accounts with no matching bank. COALESCE then stores 0 as
            // ID_BANKU. ID_BANKU is the bank's target id, which the BANKI export wrote to idExport.
            // The inner JOIN on FIRMA drops accounts whose company is missing, and idExport
            // supplies the target company id.
            exportQueryBatch.SqlExport.Query = @"SELECT
                FIRMA.idExport AS ID_FIRMY,
                COALESCE(BANKI.idExport,0) AS ID_BANKU,
                RACHUNEK_FIRMY.SYM_WALUTY,
                RACHUNEK_FIRMY.NUMER_RACHUNKU,
                RACHUNEK_FIRMY.LK,
                RACHUNEK_FIRMY.AKTYWNY,
                RACHUNEK_FIRMY.KOD_RACHUNKU,
                RACHUNEK_FIRMY.NAZWA,
                RACHUNEK_FIRMY.KONTO_FK,
                RACHUNEK_FIRMY.PP_RACHUNEK_VAT,
                RACHUNEK_FIRMY.RAP_WALUTOWE,
                RACHUNEK_FIRMY.DOMYSLNY_WAL,
                RACHUNEK_FIRMY.SYM_KRAJU,
                RACHUNEK_FIRMY.NRB,
                RACHUNEK_FIRMY.RODZAJ_RACHUNKU,
                RACHUNEK_FIRMY.GUID_RODO_RACHUNEK_FIRMY,
                RACHUNEK_FIRMY.RODO_DATA,
                RACHUNEK_FIRMY.RODO_ZANONIMIZOWANY
            FROM RACHUNEK_FIRMY
            JOIN FIRMA ON RACHUNEK_FIRMY.ID_FIRMY = FIRMA.ID_FIRMY
            LEFT JOIN BANKI ON RACHUNEK_FIRMY.ID_BANKU = BANKI.ID_BANKU";
            tableData.ExportQueryBatch = exportQueryBatch;

            return tableData;
        }
    }
}
