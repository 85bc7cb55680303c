using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Builds one GRUPA_KONTRAHENTA row per distinct contractor group (Knt_Grupa) used in
    /// CDN.Kontrahenci, tagged with the company id looked up in the configuration database by
    /// database name.
    /// </summary>
    public class GrupaKontrahenta : ISqlTableDefinition
    {
        public string Name => "GRUPA_KONTRAHENTA";

        /// <summary>
        /// ID_GRUPY numbers the groups in name order, starting at 1, as KLASYFIKACJA_KONTRAHENTA
        /// and KONTRAHENT number them. The group name goes into both NAZWA (50 characters) and
        /// OPIS (200 characters), so a long name is cut only in NAZWA.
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
                    CAST(ROW_NUMBER() OVER (ORDER BY Knt_Grupa) AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS DECIMAL(8,4)) AS NARZUT,
                    CAST(Knt_Grupa AS VARCHAR(50)) AS NAZWA,
                    CAST(Knt_Grupa AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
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
                .AddColumn("ID_GRUPY",                 reader.GetDecimal("ID_GRUPY"))
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_CENY",                  reader.GetDecimal("ID_CENY"))
                .AddColumn("NARZUT",                   reader.GetDecimal("NARZUT"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("OPIS",                     reader.GetString("OPIS"))
                .AddColumn("SEMAFOR",                  reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",              reader.GetByte("FLAGA_STANU"))
                .AddColumn("DOMYSLNA",                 reader.GetByte("DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
