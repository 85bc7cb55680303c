using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Urzedy
{
    /// <summary>
    /// Maps the bank account of each office in CDN.Urzedy into RACHUNEK_URZEDU. An office has one
    /// account, so the account takes the office's id.
    /// </summary>
    public class RachunekUrzedu : ISqlTableDefinition
    {
        public string Name => "RACHUNEK_URZEDU";

        /// <summary>
        /// The number is normalised as in RACHUNEK_FIRMY, by removing every 'PL', '-' and ' ', and
        /// only numbers that then start with two digits are read. The first two digits are LK and
        /// the rest is the number, so '61 1090 1014…' gives LK '61' and a number starting '1090'.
        /// The currency is PLN. A missing bank leaves ID_BANKU as 0.
        /// </summary>
        public string SelectSql => $@"
                SELECT 
                    CAST(Urz_UrzID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(Urz_UrzID AS NUMERIC(18,0)) AS ID_URZEDU,
                    CAST(ISNULL(Urz_BnaID, 0) AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(SUBSTRING(NR, 3, LEN(NR)) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(NR AS VARCHAR(50)) AS NAZWA,
                    CAST(LEFT(NR, 2) AS VARCHAR(2)) AS LK,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM 
                (
                    SELECT 
                        Urz_UrzID,
                        Urz_BnaID,
                        REPLACE(REPLACE(REPLACE(ISNULL(Urz_RachunekNr, ''), 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM 
                        CDN.Urzedy
                ) AS U
                WHERE 
                    NR LIKE '[0-9][0-9]%';";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_RACHUNKU",              reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_URZEDU",                reader.GetDecimal("ID_URZEDU"))
                .AddColumn("ID_BANKU",                 reader.GetDecimal("ID_BANKU"))
                .AddColumn("SYM_WALUTY",               reader.GetString("SYM_WALUTY"))
                .AddColumn("NUMER_RACHUNKU",           reader.GetString("NUMER_RACHUNKU"))
                .AddColumn("AKTYWNY",                  reader.GetByte("AKTYWNY"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("LK",                       reader.GetString("LK"))
                .AddColumn("NRB",                      reader.GetByte("NRB"))
                .AddColumn("RODZAJ_RACHUNKU",          reader.GetByte("RODZAJ_RACHUNKU"))
                .Insert();

            return tableData;
        }
    }
}
