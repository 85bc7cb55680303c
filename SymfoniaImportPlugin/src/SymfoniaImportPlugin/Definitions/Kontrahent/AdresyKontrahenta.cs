/*
 * Builds one ADRESY_KONTRAHENTA row for each contractor the contractor filter keeps: SelectSql
 * reads HM.KH through that filter and shapes the address columns, and MapRow turns each reader row
 * into one target row. The settings arrive as quoted $ placeholders. A flag is on only when its
 * text is 'true' in any case, and a date that does not convert becomes 1900-01-01, whose year
 * turns the date test off. The three settings are ANDed together, while an open settlement or an
 * open order is ORed past all of them, so such a contractor stays even when it is inactive or has
 * no NIP. A settlement counts as open when a non-buffered document of type 203 or 1 has ABS(RAZEM)
 * minus its settled sum above zero. For example, RAZEM -500 with 300 settled leaves 200, so the
 * contractor is kept.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the ADRESY_KONTRAHENTA table: the main address, kept on the
    /// contractor row of HM.KH, of every contractor that Kontrahent transfers.
    /// </summary>
    public class AdresyKontrahenta : ISqlTableDefinition
    {
        /// <summary>
        /// Name of the target table; the column names that MapRow writes belong to it.
        /// </summary>
        public string Name => "ADRESY_KONTRAHENTA";

        /// <summary>
        /// KONTRAHENCI picks the contractors exactly as in Kontrahent, so the settings and their
        /// exceptions for open settlements and orders apply the same way. A contractor has one main
        /// address, so the address takes the contractor's ID. DATA_OD and RODO_DATA are today's
        /// day count from 1800-12-28, and GUID_RODO_ADRESY_KONTRAHENTA is new on every run.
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
                )

                SELECT
                    CAST(KH.ID AS NUMERIC(18,0)) AS ID_ADRESY_KONTRAHENTA,
                    CAST(KH.ID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(LTRIM(RTRIM(KH.NAZWA)) AS VARCHAR(200)) AS NAZWA_PELNA,
                    CAST(ISNULL(NULLIF(KH.KRAJ, ''), 'PL') AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(KH.KODPOCZ AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(KH.MIEJSCOWOSC AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(KH.ULICA, ' ', KH.NRDOMU, IIF(ISNULL(KH.NRLOKALU, '') <> '', '/' + KH.NRLOKALU, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST('' AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(KH.NIP AS VARCHAR(30)) AS NIP,
                    CAST(NULL AS VARCHAR(50)) AS POWIAT,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_KONTRAHENTA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM KONTRAHENCI AS KH;";

        /// <summary>
        /// Fills one target address row; the column names must match the aliases in SelectSql.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Values arrive already shaped by SelectSql. An empty or NULL KRAJ becomes PL, and
            // NAZWA is trimmed. ULICA_LOKAL joins street, house and flat: 'Polna', '5', '3' gives
            // 'Polna 5/3', no flat gives 'Polna 5', and an empty street trims ' 5' to '5'. The
            // VARCHAR casts cut longer text, e.g. ULICA_LOKAL past 50 characters. DATA_OD and
            // RODO_DATA follow the run day, so a rerun on a later day gives larger values. Each
            // getter matches its column's CAST type (NUMERIC to decimal, INT to int, TINYINT to
            // byte, UNIQUEIDENTIFIER to Guid), so changing a CAST means changing the getter here.
            tableData
                .CreateRow()
                .AddColumn("ID_ADRESY_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_ADRESY_KONTRAHENTA"))
                .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
                .AddColumn("DATA_OD", ReaderHelper.GetInt(reader, "DATA_OD"))
                .AddColumn("NAZWA_PELNA", ReaderHelper.GetString(reader, "NAZWA_PELNA"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
                .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
                .AddColumn("WOJEWODZTWO", ReaderHelper.GetString(reader, "WOJEWODZTWO"))
                .AddColumn("NIP", ReaderHelper.GetString(reader, "NIP"))
                .AddColumn("POWIAT", ReaderHelper.GetString(reader, "POWIAT"))
                .AddColumn("GUID_RODO_ADRESY_KONTRAHENTA", ReaderHelper.GetGuid(reader, "GUID_RODO_ADRESY_KONTRAHENTA"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the instance it was given rather than a new one.
            return tableData;
        }
    }
}
