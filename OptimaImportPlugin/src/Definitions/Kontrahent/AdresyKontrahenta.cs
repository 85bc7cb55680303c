/*
 * Builds one contractor-address row for each CDN.Kontrahenci record the WHERE clause keeps.
 * SelectSql first turns three option texts into T-SQL variables, then picks contractors through
 * three OR-ed tests and casts each source column to the type of its alias. MapRow copies each
 * aliased column by name into a new row of the TableData it is given, so the aliases in the query
 * and the names in MapRow must stay in step. A date option the server cannot read ends as
 * 1900-01-01, and the YEAR test then treats it as no date, so the date filter is off. Any date in
 * the year 1900 has the same effect. A start date after today matches no document, because the
 * window ends at GETDATE().
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Maps the main address on each contractor's card in CDN.Kontrahenci into ADRESY_KONTRAHENTA,
    /// one address per contractor keyed by the contractor id. Only the contractors KONTRAHENT
    /// transfers are read: those that pass the date, tax-id and inactive filters, and those with
    /// an unsettled payment or an open order whatever the filters say.
    /// </summary>
    public class AdresyKontrahenta : ISqlTableDefinition
    {
        public string Name => "ADRESY_KONTRAHENTA";

        /// <summary>
        /// The options are substituted as text, and anything other than 'true', in any letter
        /// case, counts as off. DATA_OD and RODO_DATA are day counts from 1800-12-28 to the run
        /// date. ULICA_LOKAL joins the street, house and flat numbers, so 'Prosta', '5', '2'
        /// becomes 'Prosta 5/2', cut to 50 characters. NEWID() gives a new GUID on every run.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Nazwa1, ' ', Knt_Nazwa2, ' ', Knt_Nazwa3))) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(ISNULL(NULLIF(Knt_KrajISO, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(Knt_KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(Knt_Miasto AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Ulica, ' ', Knt_NrDomu, IIF(ISNULL(Knt_NrLokalu, '') <> '', '/' + Knt_NrLokalu, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(ISNULL(Knt_Wojewodztwo, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(Knt_Nip AS VARCHAR(30)) AS NIP,
                    CAST(Knt_Powiat AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM 
                    CDN.Kontrahenci
                WHERE 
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
        /// Marks the column-name literals below as text not meant for translation.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each getter fits the CAST type of its alias: NUMERIC(18,0) is read with GetDecimal,
            // INT with GetInt, TINYINT with GetByte and UNIQUEIDENTIFIER with GetGuid. NAZWA_PELNA
            // comes from CONCAT, which takes NULL parts as empty. So 'Alfa', NULL, NULL gives
            // 'Alfa' once trimmed, while 'Alfa', NULL, 'SA' keeps two inner spaces: 'Alfa  SA'.
            // KOD_POCZTOWY, MIEJSCOWOSC, NIP and POWIAT pass through without ISNULL, so they can
            // arrive here as NULL. An empty or NULL Knt_KrajISO arrives as 'PL'.
            tableData.CreateRow()
                .AddColumn("ID_ADRESY_KONTRAHENTA",            reader.GetDecimal("ID_ADRESY_KONTRAHENTA"))
                .AddColumn("ID_KONTRAHENTA",                   reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("DATA_OD",                          reader.GetInt("DATA_OD"))
                .AddColumn("NAZWA_PELNA",                      reader.GetString("NAZWA_PELNA"))
                .AddColumn("SYM_KRAJU",                        reader.GetString("SYM_KRAJU"))
                .AddColumn("KOD_POCZTOWY",                     reader.GetString("KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC",                      reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL",                      reader.GetString("ULICA_LOKAL"))
                .AddColumn("WOJEWODZTWO",                      reader.GetString("WOJEWODZTWO"))
                .AddColumn("NIP",                              reader.GetString("NIP"))
                .AddColumn("POWIAT",                           reader.GetString("POWIAT"))
                .AddColumn("GUID_RODO_ADRESY_KONTRAHENTA",     reader.GetGuid("GUID_RODO_ADRESY_KONTRAHENTA"))
                .AddColumn("RODO_DATA",                        reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",              reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // Insert adds the built row to the TableData passed in, and the method hands back that
            // same object with one more row.
            return tableData;
        }
    }
}
