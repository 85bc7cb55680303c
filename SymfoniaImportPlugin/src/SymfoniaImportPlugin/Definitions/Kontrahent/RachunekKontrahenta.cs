/*
 * Produces contractor bank-account rows from one SQL batch, which MapRow copies into TableData
 * rows. The batch filters HM.KH into KONTRAHENCI, keeps in R only those with a non-empty
 * NRRACHUNKU, and strips that number to NR. Every account-dependent output column is then cut from
 * NR: LK, the remaining NUMER_RACHUNKU, the full NUMER_RB and the NRB flag. A contractor with an
 * open balance or unsettled order line is kept even when a skip setting would drop it, because
 * those tests are joined by OR outside the setting filters.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the RACHUNEK_KONTRAHENTA table. A contractor in HM.KH holds one
    /// account number, so each transferred contractor with a number gives one account row under
    /// the contractor's own ID, the ID that Kontrahent puts in ID_RACHUNKU.
    /// </summary>
    public class RachunekKontrahenta : ISqlTableDefinition
    {
        /// <summary>
        /// Destination table name. NUMER_RB is cast to VARCHAR(26) and NAZWA to VARCHAR(50), so a
        /// longer cleaned number is cut at those lengths in those two columns. NUMER_RACHUNKU
        /// allows up to 100 characters. ID_RACHUNKU and ID_KONTRAHENTA carry the same R.ID value.
        /// </summary>
        public string Name => "RACHUNEK_KONTRAHENTA";

        /// <summary>
        /// KONTRAHENCI picks the contractors exactly as in Kontrahent. NR is the number without
        /// 'PL', hyphens and spaces. If it still starts with two letters (a foreign IBAN),
        /// characters 3-4 are LK and the number starts at character 5; otherwise the first two
        /// characters are LK. NAZWA is the bank's name, or the number when no bank is given.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                WITH KONTRAHENCI AS
                (
                    SELECT KH.*
                    FROM HM.KH AS KH
                    WHERE
                    (
                        (@SkipInactiveContractors = 0 OR KH.AKTYWNY = 1)
                        AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(KH.NIP, '') <> '')
                        AND
                        (
                            YEAR(@CustomersTransactionsFromlDate) = 1900
                            OR EXISTS
                            (
                                SELECT 1
                                FROM HM.DK
                                WHERE DK.KHID = KH.ID
                                  AND TRY_CAST(TRY_CONVERT(DATE, DK.DATA, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                  AND TRY_CAST(TRY_CONVERT(DATE, DK.DATA, 104) AS DATE) >= @CustomersTransactionsFromlDate
                            )
                        )
                    )
                    OR EXISTS
                    (
                        SELECT 1
                        FROM HM.DK
                        JOIN HM.TR ON TR.OWNER_ID = DK.ID AND TR.TYP = 1
                        WHERE DK.KHID = KH.ID AND DK.BUFOR <> 1 AND DK.TYP IN (203, 1)
                          AND ABS(DK.RAZEM) - ISNULL((SELECT SUM(OP.ILOSC_ROZL) FROM HM.OP WHERE OP.ID_TRANSAKCJI = TR.ID), 0) > 0
                    )
                    OR EXISTS
                    (
                        SELECT 1
                        FROM HM.ZP
                        JOIN HM.ZO ON ZO.ID = ZP.SUPER
                        JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                        JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                        WHERE ZO.KHID = KH.ID AND ZP.IDPOZKORYG IS NULL
                          AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                          AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                    )
                ),
                R AS
                (
                    SELECT KH.ID, KH.BANK, REPLACE(REPLACE(REPLACE(KH.NRRACHUNKU, 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM KONTRAHENCI AS KH
                    WHERE ISNULL(KH.NRRACHUNKU, '') <> ''
                )

                SELECT
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 5, LEN(R.NR)), SUBSTRING(R.NR, 3, LEN(R.NR))) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 3, 2), LEFT(R.NR, 2)) AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(IIF(ISNULL(R.BANK, '') = '', R.NR, R.BANK) AS VARCHAR(50)) AS NAZWA,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS PP_BLOKADA,
                    CAST(IIF(R.NR LIKE '[0-9][0-9]%' AND LEN(R.NR) = 26, 1, 0) AS TINYINT) AS NRB,
                    CAST(R.NR AS VARCHAR(26)) AS NUMER_RB,
                    CAST(0 AS TINYINT) AS RACHUNEK_VAT
                FROM R;";

        /// <summary>
        /// Column names must match the aliases in SelectSql; NRB is read as a byte because the
        /// query casts it to TINYINT.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Worked example: NRRACHUNKU 'PL12-3456-7890-1234-5678-9012-3456' loses 'PL' and the
            // hyphens and becomes the 26 digits '12345678901234567890123456'. It does not start
            // with two letters, so LK is '12' and NUMER_RACHUNKU is the remaining 24 digits. NRB
            // is 1 because NR starts with two digits and is 26 long. 'DE12 3456 7890' becomes
            // 'DE1234567890', giving LK '12', NUMER_RACHUNKU '34567890' and NRB 0. REPLACE removes
            // every 'PL' in the string, not only a leading one.
            tableData
                .CreateRow()
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
                .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
                .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
                .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
                .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("GUID_RODO_RACHUNEK_KONTRAHENTA", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_KONTRAHENTA"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_BLOKADA", ReaderHelper.GetByte(reader, "PP_BLOKADA"))
                .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
                .AddColumn("NUMER_RB", ReaderHelper.GetString(reader, "NUMER_RB"))
                .AddColumn("RACHUNEK_VAT", ReaderHelper.GetByte(reader, "RACHUNEK_VAT"))
                .Insert();

            // Returns the TableData it received with one more row. Every row gets SYM_WALUTY
            // 'PLN', AKTYWNY 1 and ID_BANKU 0 whatever the number looks like.
            // GUID_RODO_RACHUNEK_KONTRAHENTA is a fresh NEWID per row and RODO_DATA counts days
            // from 1800-12-28 to the server's current date, so repeated runs give different values
            // for the same account.
            return tableData;
        }
    }
}
