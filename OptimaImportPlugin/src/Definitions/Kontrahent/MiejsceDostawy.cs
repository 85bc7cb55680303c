/*
 * Reads contractor cards from CDN.Kontrahenci and turns each one that has a postal code and passes
 * the transfer filter into a delivery-place row. SelectSql first turns the '$' tokens into a date
 * and two flags, then computes every column in SQL, so MapRow only copies the result set column by
 * column into the TableData it is given. After the postal-code test, the WHERE clause is the same
 * contractor filter as in RACHUNEK_KONTRAHENTA, and ID_KONTRAHENTA is Knt_KntId there too, so the
 * two queries must change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Maps the address on each contractor's card in CDN.Kontrahenci into MIEJSCE_DOSTAWY, so
    /// every transferred contractor with a postal code has its own address as a delivery place.
    /// The contractors read are those KONTRAHENT transfers.
    /// </summary>
    public class MiejsceDostawy : ISqlTableDefinition
    {
        /// <summary>
        /// Target table for the rows MapRow builds.
        /// </summary>
        public string Name => "MIEJSCE_DOSTAWY";

        /// <summary>
        /// Addresses without a postal code are left out. ID_MIEJSCA_DOSTAWY numbers the rows in
        /// contractor-id order, starting at 1. FIRMA is the first name line, or the contractor's
        /// code when that line is empty. SYM_KRAJU defaults to 'PL', and an empty town, phone or
        /// e-mail becomes ''. ID_FIRMY_MIEJSCA is 0, as the staging column takes no NULL. The GUID
        /// is new on every run.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY Knt_KntId) AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(ISNULL(NULLIF(Knt_KrajISO, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(Knt_KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(ISNULL(Knt_Miasto, '') AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(Knt_Ulica, ' ', Knt_NrDomu, IIF(ISNULL(Knt_NrLokalu, '') <> '', '/' + Knt_NrLokalu, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(IIF(LTRIM(RTRIM(ISNULL(Knt_Nazwa1, ''))) = '', LTRIM(RTRIM(Knt_Kod)), LTRIM(RTRIM(Knt_Nazwa1))) AS VARCHAR(100)) AS FIRMA,
                    CAST('' AS VARCHAR(100)) AS ODBIORCA,
                    CAST(LTRIM(RTRIM(ISNULL(Knt_Telefon1, ''))) AS VARCHAR(100)) AS TEL,
                    CAST(LTRIM(RTRIM(ISNULL(Knt_Email, ''))) AS VARCHAR(50)) AS EMAIL,
                    CAST('' AS VARCHAR(500)) AS OPIS,
                    CAST(0 AS INT) AS TYP_ADRESU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY_MIEJSCA,
                    CAST('' AS VARCHAR(30)) AS KOD_OPERATORA,
                    CAST('' AS VARCHAR(20)) AS KOD_PUNKTU,
                    CAST(0 AS TINYINT) AS ARCHIWALNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_MIEJSCE_DOSTAWY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM 
                    CDN.Kontrahenci
                WHERE 
                    ISNULL(Knt_KodPocztowy, '') <> ''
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
        /// Every reader row that reaches this method belongs to a contractor that passed one of
        /// three checks. The first holds when the transaction-date, tax-id and inactive tests all
        /// pass. The second holds when the contractor has a CDN.BnkZdarzenia entry with
        /// BZd_Rozliczono below 2. The third holds when it stands on an uncancelled 308/309
        /// document with TrN_Stan below 2. The last two checks override the skip flags, so an
        /// inactive contractor without a tax id still gets a delivery place. A date token that does
        /// not cast becomes 1900-01-01, which turns the date test off. Any flag text other than
        /// 'true', in any letter case, gives 0.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each getter matches the CAST of its alias: NUMERIC with GetDecimal, INT with GetInt,
            // TINYINT with GetByte, UNIQUEIDENTIFIER with GetGuid and VARCHAR with GetString.
            // ID_MIEJSCA_DOSTAWY depends on who passes the filter: contractors 4, 9 and 15 get 1,
            // 2 and 3, and if 9 drops out, 15 becomes 2. ULICA_LOKAL relies on CONCAT treating
            // NULL as '', so 'Lipowa', '12' and no flat give 'Lipowa 12'. A missing street leaves
            // just '12' after trimming, and the result is cut to 50 characters.
            tableData.CreateRow()
                .AddColumn("ID_MIEJSCA_DOSTAWY",               reader.GetDecimal("ID_MIEJSCA_DOSTAWY"))
                .AddColumn("ID_KONTRAHENTA",                   reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("SYM_KRAJU",                        reader.GetString("SYM_KRAJU"))
                .AddColumn("KOD_POCZTOWY",                     reader.GetString("KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC",                      reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL",                      reader.GetString("ULICA_LOKAL"))
                .AddColumn("FIRMA",                            reader.GetString("FIRMA"))
                .AddColumn("ODBIORCA",                         reader.GetString("ODBIORCA"))
                .AddColumn("TEL",                              reader.GetString("TEL"))
                .AddColumn("EMAIL",                            reader.GetString("EMAIL"))
                .AddColumn("OPIS",                             reader.GetString("OPIS"))
                .AddColumn("TYP_ADRESU",                       reader.GetInt("TYP_ADRESU"))
                .AddColumn("ID_FIRMY_MIEJSCA",                 reader.GetDecimal("ID_FIRMY_MIEJSCA"))
                .AddColumn("KOD_OPERATORA",                    reader.GetString("KOD_OPERATORA"))
                .AddColumn("KOD_PUNKTU",                       reader.GetString("KOD_PUNKTU"))
                .AddColumn("ARCHIWALNE",                       reader.GetByte("ARCHIWALNE"))
                .AddColumn("GUID_RODO_MIEJSCE_DOSTAWY",        reader.GetGuid("GUID_RODO_MIEJSCE_DOSTAWY"))
                .AddColumn("RODO_DATA",                        reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",              reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the same TableData it received, now holding one more row, so successive
            // calls can keep filling one table.
            return tableData;
        }
    }
}
