using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Maps the bank account held on each employee's CDN.PracEtaty record into
    /// RACHUNEK_PRACOWNIKA. The account takes the employee id, which PRACOWNIK names as
    /// ID_RACHUNKU.
    /// </summary>
    public class RachunekPracownika : ISqlTableDefinition
    {
        public string Name => "RACHUNEK_PRACOWNIKA";

        /// <summary>
        /// The record taken is the same as in PRACOWNIK. The number is normalised as in
        /// RACHUNEK_FIRMY, by removing every 'PL', '-' and ' ', and only numbers that then start
        /// with two digits are read: the first two digits are LK and the rest is the number. The
        /// currency is PLN, NAZWA is the bank's name, and a missing bank leaves ID_BANKU as 0.
        /// </summary>
        public string SelectSql => $@"
                SELECT  
                    CAST(PRI_PraId AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(PRI_PraId AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(ISNULL(BNa_BNaID, 0) AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(SUBSTRING(NR, 3, LEN(NR)) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(LEFT(NR, 2) AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(NULL AS VARCHAR(100)) AS WLASCICIEL_RACHUNKU,
                    CAST(ISNULL(BNa_Nazwa, '') AS VARCHAR(50)) AS NAZWA,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM 
                    CDN.PracIdx
                CROSS APPLY 
                (
                    SELECT TOP 1 
                        PRE_BnaID, 
                        REPLACE(REPLACE(REPLACE(ISNULL(PRE_RachunekNr, ''), 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM CDN.PracEtaty 
                    WHERE PRE_PraId = PRI_PraId AND PRE_DataOd <= GETDATE() 
                    ORDER BY PRE_DataOd DESC
                ) AS ETAT
                LEFT JOIN CDN.BnkNazwy ON BNa_BNaID = PRE_BnaID
                WHERE 
                    NR LIKE '[0-9][0-9]%';";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_RACHUNKU",                     reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_PRACOWNIKA",                   reader.GetDecimal("ID_PRACOWNIKA"))
                .AddColumn("SYM_WALUTY",                      reader.GetString("SYM_WALUTY"))
                .AddColumn("ID_BANKU",                        reader.GetDecimal("ID_BANKU"))
                .AddColumn("NUMER_RACHUNKU",                  reader.GetString("NUMER_RACHUNKU"))
                .AddColumn("LK",                              reader.GetString("LK"))
                .AddColumn("AKTYWNY",                         reader.GetByte("AKTYWNY"))
                .AddColumn("WLASCICIEL_RACHUNKU",             reader.GetString("WLASCICIEL_RACHUNKU"))
                .AddColumn("NAZWA",                           reader.GetString("NAZWA"))
                .AddColumn("GUID_RODO_RACHUNEK_PRACOWNIKA",   reader.GetGuid("GUID_RODO_RACHUNEK_PRACOWNIKA"))
                .AddColumn("RODO_DATA",                       reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",             reader.GetByte("RODO_ZANONIMIZOWANY"))
                .AddColumn("NRB",                             reader.GetByte("NRB"))
                .AddColumn("RODZAJ_RACHUNKU",                 reader.GetByte("RODZAJ_RACHUNKU"))
                .Insert();

            return tableData;
        }
    }
}
