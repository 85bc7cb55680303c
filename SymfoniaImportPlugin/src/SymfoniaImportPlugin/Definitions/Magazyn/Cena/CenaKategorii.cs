using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Cena
{
    /// <summary>
    /// Import definition for the CENA_KATEGORII table. It links every price level of CENA to the
    /// single article category (id 1) that KATEGORIA_ARTYKULU builds in each warehouse.
    /// </summary>
    public class CenaKategorii : ISqlTableDefinition
    {
        public string Name => "CENA_KATEGORII";

        /// <summary>
        /// The price levels are the price kinds found in HM.TC, as CENA reads them, so both tables
        /// hold the same ids.
        /// </summary>
        public string SelectSql =>
            @"
                SELECT
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(TC.RODZAJ AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS NUMERIC(18,0)) AS DOMYSLNY_NARZUT,
                    CAST(1 AS NUMERIC(18,0)) AS AKT_CEN_PRZY_DOSTAWIE
                FROM (SELECT DISTINCT RODZAJ FROM HM.TC) AS TC
                ORDER BY TC.RODZAJ;";

        /// <summary>
        /// All four values are NUMERIC(18,0) in the query and are read as decimal.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("DOMYSLNY_NARZUT", ReaderHelper.GetDecimal(reader, "DOMYSLNY_NARZUT"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetDecimal(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .Insert();

            return tableData;
        }
    }
}
