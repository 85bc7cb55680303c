/*
 * Reads contractor cards from CDN.Kontrahenci and normalises the bank account number on each. It
 * emits one account row per contractor whose number then starts with two digits and who passes the
 * transfer filter. A CROSS APPLY computes the normalised number NR once, so the WHERE test and
 * every derived column see the same text. The LEFT JOIN to CDN.BnkNazwy keeps contractors whose
 * bank is not found. MapRow copies each result row into TableData under the query's aliases, so an
 * alias change needs a matching change there.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Maps the bank account on each contractor's card in CDN.Kontrahenci into
    /// RACHUNEK_KONTRAHENTA. The account takes the contractor id, which KONTRAHENT names as
    /// ID_RACHUNKU. The contractors read are those KONTRAHENT transfers.
    /// </summary>
    public class RachunekKontrahenta : ISqlTableDefinition
    {
        /// <summary>
        /// Target table for the rows MapRow builds.
        /// </summary>
        public string Name => "RACHUNEK_KONTRAHENTA";

        /// <summary>
        /// The number is normalised as in RACHUNEK_FIRMY, by removing every 'PL', '-' and ' ', and
        /// only numbers that then start with two digits are read. The first two digits are LK and
        /// the rest is the number, so '61 1090 1014…' gives LK '61' and a number starting '1090'.
        /// NUMER_RB keeps the whole normalised number, cut to 26 characters. NAZWA is the bank's
        /// name, or the number when the bank is unknown. A missing bank leaves ID_BANKU as 0.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(SUBSTRING(NR, 3, LEN(NR)) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(ISNULL(BNa_BNaID, 0) AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(LEFT(NR, 2) AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(IIF(ISNULL(BNa_Nazwa, '') = '', NR, BNa_Nazwa) AS VARCHAR(50)) AS NAZWA,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS PP_BLOKADA,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(NR AS VARCHAR(26)) AS NUMER_RB,
                    CAST(0 AS TINYINT) AS RACHUNEK_VAT
                FROM 
                    CDN.Kontrahenci
                CROSS APPLY 
                (
                    SELECT REPLACE(REPLACE(REPLACE(ISNULL(Knt_RachunekNr, ''), 'PL', ''), '-', ''), ' ', '') AS NR
                ) AS RACHUNEK
                LEFT JOIN CDN.BnkNazwy ON BNa_BNaID = Knt_BnaID
                WHERE 
                    NR LIKE '[0-9][0-9]%'
                    AND
                    (
                        (
                            (
                                YEAR(@CustomersTransactionsFromlDate) = 1900
                                OR EXISTS
                                (
                                    SELECT 1
                                    FROM CDN.TraNag
                                    WHERE TrN_PodmiotTyp = 1 AND TrN_PodID = Knt_KntId
                                        AND TrN_DataDok BETWEEN @CustomersTransactionsFromlDate AND GETDATE()
                                )
                            )
                            AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(Knt_Nip, '') <> '')
                            AND (@SkipInactiveContractors = 0 OR Knt_Nieaktywny = 0)
                        )
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.BnkZdarzenia
                            WHERE BZd_PodmiotTyp = 1 AND BZd_PodmiotID = Knt_KntId
                                AND BZd_Rozliczono < 2
                        )
                        OR EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraNag
                            WHERE TrN_TypDokumentu IN (308, 309) AND TrN_PodmiotTyp = 1 AND TrN_PodID = Knt_KntId
                                AND TrN_Anulowany = 0 AND TrN_Stan < 2
                        )
                    );";

        /// <summary>
        /// Only contractors whose NR passes LIKE '[0-9][0-9]%' and who pass the contractor filter
        /// arrive here. That filter is the same as in MIEJSCE_DOSTAWY after its postal-code test,
        /// so an open bank event or an open 308/309 document brings in a contractor the skip flags
        /// would drop. REPLACE strips 'PL' wherever it occurs but no other letters, so a number
        /// beginning 'DE' still starts with a letter and is left out. A bare '12' passes the test
        /// and gives LK '12' with an empty NUMER_RACHUNKU.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The getters follow the CASTs: NUMERIC via GetDecimal, INT via GetInt, TINYINT via
            // GetByte, UNIQUEIDENTIFIER via GetGuid and VARCHAR via GetString. NUMER_RACHUNKU
            // keeps up to 100 characters after the first two, while NUMER_RB holds at most the
            // first 26 of NR. A longer NR is therefore complete in the first and cut in the
            // second. NAZWA is cut to 50 characters, including when it falls back to NR.
            tableData.CreateRow()
                .AddColumn("ID_RACHUNKU",                      reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_KONTRAHENTA",                   reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("NUMER_RACHUNKU",                   reader.GetString("NUMER_RACHUNKU"))
                .AddColumn("SYM_WALUTY",                       reader.GetString("SYM_WALUTY"))
                .AddColumn("ID_BANKU",                         reader.GetDecimal("ID_BANKU"))
                .AddColumn("LK",                               reader.GetString("LK"))
                .AddColumn("AKTYWNY",                          reader.GetByte("AKTYWNY"))
                .AddColumn("NAZWA",                            reader.GetString("NAZWA"))
                .AddColumn("GUID_RODO_RACHUNEK_KONTRAHENTA",   reader.GetGuid("GUID_RODO_RACHUNEK_KONTRAHENTA"))
                .AddColumn("RODO_DATA",                        reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",              reader.GetByte("RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_BLOKADA",                       reader.GetByte("PP_BLOKADA"))
                .AddColumn("NRB",                              reader.GetByte("NRB"))
                .AddColumn("NUMER_RB",                         reader.GetString("NUMER_RB"))
                .AddColumn("RACHUNEK_VAT",                     reader.GetByte("RACHUNEK_VAT"))
                .Insert();

            // Returns the instance it was given, with the new row added.
            return tableData;
        }
    }
}
