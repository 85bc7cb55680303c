/*
 * Turns each contractor group row in dbo.sl_GrupaKh into one KLASYFIKACJA_KONTRAHENTA row tagged
 * with the company id, reading it back column by column into the shared TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Shared.PluginCore.Helpers;

namespace InsertGTImportPlugin.Definitions.Kontrahent
{
    public class KlasyfikacjaKontrahenta : ISqlTableDefinition
    {
        public string Name => "KLASYFIKACJA_KONTRAHENTA";

        public string SelectSql => @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT  
                    CAST(grk_Id AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(grk_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(grk_Nazwa AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK,
                    CAST(NULL AS TINYINT) AS ANALITYKA_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM 
                    dbo.sl_GrupaKh";

        /// <summary>
        /// Columns are read by alias, so their order here need not match the SELECT. The method
        /// returns the same TableData instance it received.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_KLASYFIKACJI", ReaderHelper.GetDecimal(reader, "ID_KLASYFIKACJI"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("KONTO_FK", ReaderHelper.GetString(reader, "KONTO_FK"))
                .AddColumn("ANALITYKA_KONTRAHENTA", ReaderHelper.GetByte(reader, "ANALITYKA_KONTRAHENTA"))
                .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
