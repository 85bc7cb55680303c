/*
 * Produces KASY_FIRMY rows from the cash registers of one company database. SelectSql looks up the
 * company id by database name in the configuration database's Bazy table, then returns each
 * BnkRachunki row with BRa_Typ = 1, already cast to target types. MapRow appends one such result
 * row to the TableData it is given and returns that TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;
using System.Text;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    public class KasyFirmy : ISqlTableDefinition
    {
        public string Name => "KASY_FIRMY";

        public string SelectSql => $@"
				DECLARE @FirmaID INT;

				SELECT 
					@FirmaID = Baz_BazID
				FROM 
					$ConfigurationDatabaseName.CDN.Bazy
				WHERE 
					Baz_NazwaBazy = '@DatabaseName'
					
                SELECT 
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(BRa_BRaID AS NUMERIC(18,0)) AS ID_KASY,
                    CAST('K_' + CAST(BRa_BRaID AS VARCHAR(3))AS VARCHAR(5)) AS SYMBOL,
                    CAST(BRa_Nazwa AS VARCHAR(100)) AS NAZWA,
                    CAST(NULL AS VARCHAR(50)) AS KONTO_FK,
                    CAST(0 AS TINYINT) AS RAP_WALUTOWE,
                    CAST(0 AS TINYINT) AS ARCHIWUM
                FROM 
                    CDN.BnkRachunki
                WHERE 
                    BRa_Typ = 1; -- TYLKO KASY";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each column is read by its alias, with the getter that matches its CAST type in
            // SelectSql.
            tableData.CreateRow()
                .AddColumn("ID_FIRMY",              reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_KASY",               reader.GetDecimal("ID_KASY"))
                .AddColumn("SYMBOL",                reader.GetString("SYMBOL"))
                .AddColumn("NAZWA",                 reader.GetString("NAZWA"))
                .AddColumn("KONTO_FK",              reader.GetString("KONTO_FK"))
                .AddColumn("RAP_WALUTOWE",          reader.GetByte("RAP_WALUTOWE"))
                .AddColumn("ARCHIWUM",              reader.GetByte("ARCHIWUM"))
                .Insert();

            return tableData;
        }
    }
}
