using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Exports only addresses of type 1 that belong to a contractor. A row is kept in any of four
    /// cases. No from-date is given. The contractor has documents between the from-date and today.
    /// There are nonzero nz__Finanse entries of type 39/40 for the address. Or the contractor is on
    /// a document with type 15/16 and status 5/6. The NIP and blocked-contractor skip options apply
    /// only to the first two cases.
    /// </summary>
    public class AdresyKontrahenta : ISqlTableDefinition
    {
        public string Name => "ADRESY_KONTRAHENTA";

        /// <summary>
        /// The options are substituted as text. Anything other than 'true', in any letter case,
        /// counts as off. DATA_OD and RODO_DATA are day counts from 1800-12-28 to the run date, and
        /// GETDATE() makes them differ between runs. ULICA_LOKAL adds the house number, then the
        /// apartment number after ', ', and is cut to 50 characters. NEWID() gives a new GUID on every
        /// run, so repeated imports never reuse the same GUID.
        /// </summary>
        public string SelectSql => 
            @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(adr_id AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(adr_IdObiektu AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(adr_NazwaPelna)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(pa_KodPanstwaISO AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(adr_Kod AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(adr_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(CONCAT(LTRIM(RTRIM(adr_Ulica)), ' ', IIF(LTRIM(RTRIM(adr_NrDomu)) <> '', LTRIM(RTRIM(adr_NrDomu)),''), IIF(LTRIM(RTRIM(adr_NrLokalu)) <> '', ', '+LTRIM(RTRIM(adr_NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(ISNULL(woj_Nazwa, '') AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(adr_NIP AS VARCHAR(30)) AS NIP,
                    CAST(adr_Powiat AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM dbo.adr__Ewid
                JOIN kh__Kontrahent ON adr_IdObiektu = kh_Id
                LEFT JOIN dbo.sl_Panstwo ON adr_IdPanstwo = pa_Id
                LEFT JOIN dbo.sl_Wojewodztwo ON adr_IdWojewodztwo = woj_Id
                WHERE 
                    adr_TypAdresu IN (1)
                    AND
                    (
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                            AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                            AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                        )
                        OR
                        (
                            EXISTS
                            (
                                SELECT 1
                                FROM dok__Dokument
                                WHERE (dok_PlatnikId = adr_IdObiektu OR dok_OdbiorcaId = adr_IdObiektu)
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                    AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                            )
                            AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                            AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                        )
                        OR  
                        EXISTS 
                        (
                            SELECT 1
                            FROM dbo.nz__Finanse
                            WHERE nzf_IdAdresu = adr_Id AND nzf_TypObiektu = 1
                                    AND
                                    nzf_Typ in (39, 40)
                                    AND nzf_Wartosc <> 0
                        )  
                    OR
                    EXISTS
                    (
                        SELECT 1 
                        FROM dok__Dokument
                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                        WHERE dok_Typ IN (15, 16) 
                                AND
                                dok_Status IN (5,6)
                                AND 
                                (dok_PlatnikId = adr_IdObiektu OR dok_OdbiorcaId = adr_IdObiektu)
                    )
                    )";

        /// <summary>
        /// Fills one target address row. NIP, POWIAT, SYM_KRAJU and the other text columns come
        /// straight from source columns that may be NULL, and only WOJEWODZTWO is defaulted to ''.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_ADRESY_KONTRAHENTA", reader.GetDecimal("ID_ADRESY_KONTRAHENTA"))
                .AddColumn("ID_KONTRAHENTA", reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("DATA_OD", reader.GetInt("DATA_OD"))
                .AddColumn("NAZWA_PELNA", reader.GetString("NAZWA_PELNA"))
                .AddColumn("SYM_KRAJU", reader.GetString("SYM_KRAJU"))
                .AddColumn("KOD_POCZTOWY", reader.GetString("KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC", reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL", reader.GetString("ULICA_LOKAL"))
                .AddColumn("WOJEWODZTWO", reader.GetString("WOJEWODZTWO"))
                .AddColumn("NIP", reader.GetString("NIP"))
                .AddColumn("POWIAT", reader.GetString("POWIAT"))
                .AddColumn("GUID_RODO_ADRESY_KONTRAHENTA", reader.GetGuid("GUID_RODO_ADRESY_KONTRAHENTA"))
                .AddColumn("RODO_DATA", reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            return tableData;
        }
    }
}
