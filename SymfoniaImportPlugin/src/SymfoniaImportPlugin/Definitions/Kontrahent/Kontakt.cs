/*
 * Turns each HM.KHOS contact person whose contractor is in the KONTRAHENCI set into one KONTAKT
 * row. SelectSql inner-joins the persons to that set by KHID. A person whose contractor is
 * filtered out, or whose KHID matches no contractor, gives no row, and a contractor with three
 * persons gives three rows. MapRow reads the reader's current record by alias and adds it to the
 * TableData it is given. A $ token that reaches the server unreplaced fails TRY_CAST, so the date
 * falls back to 1900-01-01 (no date filter) and both switches read 0.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the KONTAKT table: the contact persons of HM.KHOS of the contractors
    /// that Kontrahent transfers, one contact per person.
    /// </summary>
    public class Kontakt : ISqlTableDefinition
    {
        /// <summary>
        /// ID_KONTRAHENTA here is the HM.KH ID, the same value Kontrahent writes as ID_KONTRAHENTA.
        /// The two queries pick the same contractors only while their KONTRAHENCI blocks stay
        /// identical. Changing one filter alone can leave contacts pointing at contractors that
        /// KONTRAHENT lacks, or drop the contacts of imported ones. ID_KONTAKTU is the HM.KHOS ID,
        /// so each person keeps its own ID.
        /// </summary>
        public string Name => "KONTAKT";

        /// <summary>
        /// KONTRAHENCI picks the contractors exactly as in Kontrahent. SMS_ZGODA is 1 only when the
        /// person has a phone number. RODO_DATA is today's day count from 1800-12-28, and each run
        /// creates a new GUID_RODO_KONTAKT.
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
                    CAST(OS.ID AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST(KH.ID AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(OS.NAZWISKO AS VARCHAR(50)) AS NAZWISKO,
                    CAST(OS.IMIE AS VARCHAR(50)) AS IMIE,
                    CAST(NULL AS VARCHAR(20)) AS TYTUL,
                    CAST(OS.STANOWISKO AS VARCHAR(50)) AS STANOWISKO,
                    CAST(OS.TELEFON AS VARCHAR(50)) AS TEL,
                    CAST(NULL AS VARCHAR(50)) AS TEL_KOM,
                    CAST(NULL AS VARCHAR(50)) AS FAX,
                    CAST(OS.EMAIL AS VARCHAR(255)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(200)) AS UWAGI,
                    CAST(0 AS TINYINT) AS DOMYSLNY,
                    CAST(NULL AS VARCHAR(30)) AS GG_NR,
                    CAST(NULL AS VARCHAR(30)) AS SKYPE_NR,
                    CAST(IIF(ISNULL(OS.TELEFON, '') <> '', 1, 0) AS TINYINT) AS SMS_ZGODA,
                    CAST(NULL AS VARCHAR(255)) AS E_MAIL_DW,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_KONTAKT,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(GETDATE() AS DATE)) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(1 AS TINYINT) AS WYSYLAJ_RAPORTY,
                    CAST(1 AS TINYINT) AS RAPORTY_MAG,
                    CAST(1 AS TINYINT) AS RAPORTY_ZAM,
                    CAST(1 AS TINYINT) AS RAPORTY_OFE,
                    CAST(1 AS TINYINT) AS RAPORTY_HAN,
                    CAST(1 AS TINYINT) AS RAPORTY_FIN,
                    CAST(NULL AS VARCHAR(100)) AS POLE1,
                    CAST(NULL AS VARCHAR(100)) AS POLE2,
                    CAST(NULL AS VARCHAR(100)) AS POLE3,
                    CAST(NULL AS VARCHAR(100)) AS POLE4,
                    CAST(NULL AS VARCHAR(100)) AS POLE5,
                    CAST(NULL AS VARCHAR(100)) AS POLE6,
                    CAST(NULL AS VARCHAR(100)) AS POLE7,
                    CAST(NULL AS VARCHAR(100)) AS POLE8,
                    CAST(NULL AS VARCHAR(100)) AS POLE9,
                    CAST(NULL AS VARCHAR(100)) AS POLE10
                FROM HM.KHOS AS OS
                JOIN KONTRAHENCI AS KH ON KH.ID = OS.KHID;";

        /// <summary>
        /// Each value is read by its alias, so every alias used here must stay in the query.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Reader calls follow the CAST types in SelectSql: VARCHAR via GetString, TINYINT via
            // GetByte, INT via GetInt, NUMERIC via GetDecimal and UNIQUEIDENTIFIER via GetGuid, so
            // changing a CAST type needs the matching call. TYTUL, TEL_KOM, FAX, UWAGI, GG_NR,
            // SKYPE_NR, E_MAIL_DW and POLE1 to POLE10 are CAST(NULL ...) in the query, so they
            // reach GetString as database NULL on every record. WYSYLAJ_RAPORTY and the RAPORTY_
            // flags are always 1 and DOMYSLNY always 0, so no contact is marked as its
            // contractor's default.
            tableData
                .CreateRow()
                .AddColumn("ID_KONTAKTU", ReaderHelper.GetDecimal(reader, "ID_KONTAKTU"))
                .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
                .AddColumn("NAZWISKO", ReaderHelper.GetString(reader, "NAZWISKO"))
                .AddColumn("IMIE", ReaderHelper.GetString(reader, "IMIE"))
                .AddColumn("TYTUL", ReaderHelper.GetString(reader, "TYTUL"))
                .AddColumn("STANOWISKO", ReaderHelper.GetString(reader, "STANOWISKO"))
                .AddColumn("TEL", ReaderHelper.GetString(reader, "TEL"))
                .AddColumn("TEL_KOM", ReaderHelper.GetString(reader, "TEL_KOM"))
                .AddColumn("FAX", ReaderHelper.GetString(reader, "FAX"))
                .AddColumn("E_MAIL", ReaderHelper.GetString(reader, "E_MAIL"))
                .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                .AddColumn("DOMYSLNY", ReaderHelper.GetByte(reader, "DOMYSLNY"))
                .AddColumn("GG_NR", ReaderHelper.GetString(reader, "GG_NR"))
                .AddColumn("SKYPE_NR", ReaderHelper.GetString(reader, "SKYPE_NR"))
                .AddColumn("SMS_ZGODA", ReaderHelper.GetByte(reader, "SMS_ZGODA"))
                .AddColumn("E_MAIL_DW", ReaderHelper.GetString(reader, "E_MAIL_DW"))
                .AddColumn("GUID_RODO_KONTAKT", ReaderHelper.GetGuid(reader, "GUID_RODO_KONTAKT"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("WYSYLAJ_RAPORTY", ReaderHelper.GetByte(reader, "WYSYLAJ_RAPORTY"))
                .AddColumn("RAPORTY_MAG", ReaderHelper.GetByte(reader, "RAPORTY_MAG"))
                .AddColumn("RAPORTY_ZAM", ReaderHelper.GetByte(reader, "RAPORTY_ZAM"))
                .AddColumn("RAPORTY_OFE", ReaderHelper.GetByte(reader, "RAPORTY_OFE"))
                .AddColumn("RAPORTY_HAN", ReaderHelper.GetByte(reader, "RAPORTY_HAN"))
                .AddColumn("RAPORTY_FIN", ReaderHelper.GetByte(reader, "RAPORTY_FIN"))
                .AddColumn("POLE1", ReaderHelper.GetString(reader, "POLE1"))
                .AddColumn("POLE2", ReaderHelper.GetString(reader, "POLE2"))
                .AddColumn("POLE3", ReaderHelper.GetString(reader, "POLE3"))
                .AddColumn("POLE4", ReaderHelper.GetString(reader, "POLE4"))
                .AddColumn("POLE5", ReaderHelper.GetString(reader, "POLE5"))
                .AddColumn("POLE6", ReaderHelper.GetString(reader, "POLE6"))
                .AddColumn("POLE7", ReaderHelper.GetString(reader, "POLE7"))
                .AddColumn("POLE8", ReaderHelper.GetString(reader, "POLE8"))
                .AddColumn("POLE9", ReaderHelper.GetString(reader, "POLE9"))
                .AddColumn("POLE10", ReaderHelper.GetString(reader, "POLE10"))
                .Insert();

            // Returns the same TableData object it received, not a new one, so the caller keeps
            // working with the instance it passed in.
            return tableData;
        }
    }
}
