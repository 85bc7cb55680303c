/*
 * Copies every contractor group from sl_GrupaKh into the GRUPA_KONTRAHENTA table shape, one row
 * per group. Every group carries the same company id, read from pd__Podmiot. The price, markup,
 * state and default columns are fixed constants and do not come from source data. MapRow copies
 * the rows into TableData by alias.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent
{
    public class GrupaKontrahenta : ISqlTableDefinition
    {
        public string Name => "GRUPA_KONTRAHENTA";

        public string SelectSql => 
            @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT 
                    CAST(grk_Id AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS DECIMAL(8,4)) AS NARZUT,
                    CAST(grk_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(grk_Nazwa AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM 
                    dbo.sl_GrupaKh";

        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each column name must match its query alias. The query always returns NULL for
            // ID_CENY and SEMAFOR.
            tableData
                .CreateRow()
                .AddColumn("ID_GRUPY", reader.GetDecimal("ID_GRUPY"))
                .AddColumn("ID_FIRMY", reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_CENY", reader.GetDecimal("ID_CENY"))
                .AddColumn("NARZUT", reader.GetDecimal("NARZUT"))
                .AddColumn("NAZWA", reader.GetString("NAZWA"))
                .AddColumn("OPIS", reader.GetString("OPIS"))
                .AddColumn("SEMAFOR", reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU", reader.GetByte("FLAGA_STANU"))
                .AddColumn("DOMYSLNA", reader.GetByte("DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
