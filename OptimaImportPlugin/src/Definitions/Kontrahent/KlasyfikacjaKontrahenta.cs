using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Builds one KLASYFIKACJA_KONTRAHENTA row per distinct contractor group (Knt_Grupa) used in
    /// CDN.Kontrahenci, with no account link and never marked as the default.
    /// </summary>
    public class KlasyfikacjaKontrahenta : ISqlTableDefinition
    {
        public string Name => "KLASYFIKACJA_KONTRAHENTA";

        /// <summary>
        /// ID_KLASYFIKACJI numbers the groups in name order, starting at 1, the number KONTRAHENT
        /// gives as ID_KLASYFIKACJI to the contractors of that group.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName'

                SELECT  
                    CAST(ROW_NUMBER() OVER (ORDER BY Knt_Grupa) AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(Knt_Grupa AS VARCHAR(50)) AS NAZWA,
                    CAST(Knt_Grupa AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK,
                    CAST(NULL AS TINYINT) AS ANALITYKA_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM 
                    CDN.Kontrahenci
                WHERE 
                    ISNULL(Knt_Grupa, '') <> ''
                GROUP BY 
                    Knt_Grupa;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_KLASYFIKACJI",          reader.GetDecimal("ID_KLASYFIKACJI"))
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("OPIS",                     reader.GetString("OPIS"))
                .AddColumn("KONTO_FK",                 reader.GetString("KONTO_FK"))
                .AddColumn("ANALITYKA_KONTRAHENTA",    reader.GetByte("ANALITYKA_KONTRAHENTA"))
                .AddColumn("DOMYSLNA",                 reader.GetByte("DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
