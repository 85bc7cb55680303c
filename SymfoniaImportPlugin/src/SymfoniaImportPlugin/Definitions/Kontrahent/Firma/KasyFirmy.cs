using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the KASY_FIRMY table. It copies the cash registers of HM.BK (the
    /// company's payment registers, TYP 0 for a cash desk) under the current company's ID.
    /// </summary>
    public class KasyFirmy : ISqlTableDefinition
    {
        public string Name => "KASY_FIRMY";

        /// <summary>
        /// ARCHIWUM is 1 for a register marked inactive. A register kept in a foreign currency gets
        /// RAP_WALUTOWE 1.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(BK.ID AS NUMERIC(18,0)) AS ID_KASY,
                    CAST(BK.SYMBOL AS VARCHAR(5)) AS SYMBOL,
                    CAST(BK.NAZWA AS VARCHAR(100)) AS NAZWA,
                    CAST(NULL AS VARCHAR(50)) AS KONTO_FK,
                    CAST(IIF(ISNULL(BK.WALUTA, '') NOT IN ('', 'PLN'), 1, 0) AS TINYINT) AS RAP_WALUTOWE,
                    CAST(IIF(BK.AKTYWNY = 0, 1, 0) AS TINYINT) AS ARCHIWUM
                FROM HM.BK AS BK
                WHERE BK.TYP = 0;";

        /// <summary>
        /// Adds one row per reader record; column names and reader types must match the aliases and
        /// casts in SelectSql.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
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
