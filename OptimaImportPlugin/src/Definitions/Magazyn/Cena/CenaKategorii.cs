using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Cena
{
    /// <summary>
    /// Pairs every article group of CDN.TwrGrupy (TwG_GIDTyp = -16, the group nodes; the rows of
    /// type 16 are the articles' memberships) with every price kind of CDN.DefCeny, one
    /// CENA_KATEGORII row per pair, with no markup and price update on delivery switched on.
    /// </summary>
    public class CenaKategorii : ISqlTableDefinition
    {
        public string Name => "CENA_KATEGORII";

        public string SelectSql => @"
                SELECT
                    CAST(TwG_GIDNumer AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(DfC_DfCID AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS NUMERIC(18,0)) AS DOMYSLNY_NARZUT,
                    CAST(1 AS NUMERIC(18,0)) AS AKT_CEN_PRZY_DOSTAWIE
                FROM 
                    CDN.TwrGrupy
                CROSS JOIN 
                    CDN.DefCeny
                WHERE 
                    TwG_GIDTyp = -16
                ORDER BY TwG_GIDNumer, DfC_DfCID;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_KATEGORII",             reader.GetDecimal("ID_KATEGORII"))
                .AddColumn("ID_CENY",                  reader.GetDecimal("ID_CENY"))
                .AddColumn("DOMYSLNY_NARZUT",          reader.GetDecimal("DOMYSLNY_NARZUT"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE",    reader.GetDecimal("AKT_CEN_PRZY_DOSTAWIE"))
                .Insert();

            return tableData;
        }
    }
}
