/*
 * Reads every row of dks_Kasa and turns it into a KASY_FIRMY row, stamping each one with the same
 * firm id taken from pd__Podmiot. SelectSql is run first, then MapRow is called for each record
 * the reader returns, adding rows to the TableData it is passed.
 */
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;
using System.Text;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma
{
    public class KasyFirmy : ISqlTableDefinition
    {
        public string Name => "KASY_FIRMY";

        /// <summary>
        /// If pd__Podmiot has no rows, the variable stays NULL and ID_FIRMY is NULL on every row;
        /// the fixed NULL and zeros fill columns the source does not hold.
        /// </summary>
        public string SelectSql => @"
                    DECLARE @FirmaID INT;
                    SELECT @FirmaID = pd_Id
                    FROM dbo.pd__Podmiot

                    SELECT 
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(ks_Id AS NUMERIC(18,0)) AS ID_KASY,
                        CAST(ks_Symbol AS VARCHAR(5)) AS SYMBOL,
                        CAST(ks_Nazwa AS VARCHAR(100)) AS NAZWA,
                        CAST(NULL AS VARCHAR(50)) AS KONTO_FK,
                        CAST(0 AS TINYINT) AS RAP_WALUTOWE,
                        CAST(0 AS TINYINT) AS ARCHIWUM
                    FROM 
                        dks_Kasa";

        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each column name here must equal its alias in SelectSql, or the reader lookup fails.
            tableData.CreateRow()
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_KASY", ReaderHelper.GetDecimal(reader, "ID_KASY"))
                .AddColumn("SYMBOL", ReaderHelper.GetString(reader, "SYMBOL"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KONTO_FK", ReaderHelper.GetString(reader, "KONTO_FK"))
                .AddColumn("RAP_WALUTOWE", ReaderHelper.GetByte(reader, "RAP_WALUTOWE"))
                .AddColumn("ARCHIWUM", ReaderHelper.GetByte(reader, "ARCHIWUM"))
                .Insert();

            return tableData;
        }
    }
}
