/*
 * Builds delivery-place rows for the contractor import: one SQL batch is run and MapRow turns each
 * result row into a TableData row. The batch reads three settings from text tokens and filters
 * HM.KH into KONTRAHENCI. MIEJSCA then stacks each contractor's main address (ZRODLO 0) with its
 * TYP 2 addresses (ZRODLO 1), and the final SELECT shapes the output columns from them. A
 * contractor enters the set when it passes the active, tax-ID and date filters. It also enters,
 * whatever those filters say, when it has a document with an unsettled amount or an order line
 * with quantity still to settle. MapRow reads the query's aliases by name, so the two members must
 * change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the MIEJSCE_DOSTAWY table. It draws on two sources: the main address
    /// on the contractor row of HM.KH and the contractor's delivery addresses in HM.KHAD (TYP 2),
    /// both only for the contractors that Kontrahent transfers.
    /// </summary>
    public class MiejsceDostawy : ISqlTableDefinition
    {
        /// <summary>
        /// Destination table name. In the query, a skip flag is set only by the text 'true' in any
        /// letter case. A date token that does not convert gives NULL, which ISNULL turns into
        /// 1900-01-01, and the YEAR = 1900 test then switches the transaction-date filter off.
        /// </summary>
        public string Name => "MIEJSCE_DOSTAWY";

        /// <summary>
        /// KONTRAHENCI picks the contractors exactly as in Kontrahent. An address without a postal
        /// code is skipped. The two sources can share ID values, so the places are numbered anew,
        /// contractor by contractor with the main address first. An empty country counts as PL, and
        /// a delivery address without a name takes the contractor's name.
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
                MIEJSCA AS
                (
                    SELECT KH.ID AS ID_KONTRAHENTA, 0 AS ZRODLO, KH.ID AS ID_ZRODLA, KH.KRAJ, KH.KODPOCZ, KH.MIEJSCOWOSC,
                           KH.ULICA, KH.NRDOMU, KH.NRLOKALU, KH.NAZWA, KH.TELEFON, KH.EMAIL
                    FROM KONTRAHENCI AS KH

                    UNION ALL

                    SELECT KH.ID, 1, AD.ID, AD.KRAJ, AD.KODPOCZ, AD.MIEJSCOWOSC,
                           AD.ULICA, AD.NRDOMU, AD.NRLOKALU, ISNULL(NULLIF(AD.NAZWA, ''), KH.NAZWA), AD.TELEFON, AD.EMAIL
                    FROM HM.KHAD AS AD
                    JOIN KONTRAHENCI AS KH ON KH.ID = AD.KHID
                    WHERE AD.TYP = 2
                )

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY M.ID_KONTRAHENTA, M.ZRODLO, M.ID_ZRODLA) AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY,
                    CAST(M.ID_KONTRAHENTA AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(ISNULL(NULLIF(M.KRAJ, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(M.KODPOCZ AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(M.MIEJSCOWOSC AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(M.ULICA, ' ', M.NRDOMU, IIF(ISNULL(M.NRLOKALU, '') <> '', '/' + M.NRLOKALU, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(LTRIM(RTRIM(M.NAZWA)) AS VARCHAR(100)) AS FIRMA,
                    CAST('' AS VARCHAR(100)) AS ODBIORCA,
                    CAST(ISNULL(LTRIM(RTRIM(M.TELEFON)), '') AS VARCHAR(100)) AS TEL,
                    CAST(ISNULL(LTRIM(RTRIM(M.EMAIL)), '') AS VARCHAR(50)) AS EMAIL,
                    CAST('' AS VARCHAR(500)) AS OPIS,
                    CAST(0 AS INT) AS TYP_ADRESU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY_MIEJSCA,
                    CAST('' AS VARCHAR(30)) AS KOD_OPERATORA,
                    CAST('' AS VARCHAR(20)) AS KOD_PUNKTU,
                    CAST(0 AS TINYINT) AS ARCHIWALNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_MIEJSCE_DOSTAWY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM MIEJSCA AS M
                WHERE ISNULL(M.KODPOCZ, '') <> '';";

        /// <summary>
        /// Adds one export row per reader row. The column names must match the aliases in SelectSql
        /// exactly, since each value is looked up by name.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each getter matches the SQL cast of its column: NUMERIC(18,0) uses GetDecimal,
            // VARCHAR uses GetString, INT uses GetInt, TINYINT uses GetByte and UNIQUEIDENTIFIER
            // uses GetGuid, so changing a cast means changing its getter. ID_MIEJSCA_DOSTAWY comes
            // from ROW_NUMBER, which is computed after the postal-code WHERE, so IDs run 1..n
            // without gaps. Take contractor 5 with a main address and KHAD rows 12 and 9, all with
            // postal codes: they get consecutive numbers in the order main, 9, 12. One more
            // qualifying contractor shifts the IDs of every later contractor.
            tableData
                .CreateRow()
                .AddColumn("ID_MIEJSCA_DOSTAWY", ReaderHelper.GetDecimal(reader, "ID_MIEJSCA_DOSTAWY"))
                .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
                .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
                .AddColumn("FIRMA", ReaderHelper.GetString(reader, "FIRMA"))
                .AddColumn("ODBIORCA", ReaderHelper.GetString(reader, "ODBIORCA"))
                .AddColumn("TEL", ReaderHelper.GetString(reader, "TEL"))
                .AddColumn("EMAIL", ReaderHelper.GetString(reader, "EMAIL"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("TYP_ADRESU", ReaderHelper.GetInt(reader, "TYP_ADRESU"))
                .AddColumn("ID_FIRMY_MIEJSCA", ReaderHelper.GetDecimal(reader, "ID_FIRMY_MIEJSCA"))
                .AddColumn("KOD_OPERATORA", ReaderHelper.GetString(reader, "KOD_OPERATORA"))
                .AddColumn("KOD_PUNKTU", ReaderHelper.GetString(reader, "KOD_PUNKTU"))
                .AddColumn("ARCHIWALNE", ReaderHelper.GetByte(reader, "ARCHIWALNE"))
                .AddColumn("GUID_RODO_MIEJSCE_DOSTAWY", ReaderHelper.GetGuid(reader, "GUID_RODO_MIEJSCE_DOSTAWY"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the same TableData instance it received, now holding one more row.
            // ULICA_LOKAL comes from CONCAT, which treats NULL as empty. For example, 'Polna',
            // '5', '3' gives 'Polna 5/3', and with no NRLOKALU it gives 'Polna 5' once the
            // trailing space is trimmed. The result is then cut to 50 characters.
            // GUID_RODO_MIEJSCE_DOSTAWY is a fresh NEWID per row and RODO_DATA is the day count
            // from 1800-12-28 to the server's current date, so repeated runs on the same data
            // differ in these columns.
            return tableData;
        }
    }
}
