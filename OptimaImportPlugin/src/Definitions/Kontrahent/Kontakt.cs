/*
 * Turns the contact persons of CDN.KntOsoby into KONTAKT rows. The SelectSql batch joins each
 * person to its contractor in CDN.Kontrahenci and keeps the person only when that contractor
 * passes the same filter Kontrahent uses; MapRow then turns each result row into one TableData
 * row. The filter is copied here, not shared, so a change to it in Kontrahent must be repeated
 * here, or contacts will name contractors that were not sent. With SkipInactiveContractors set to
 * 'true', an inactive contractor's persons still pass when it has a CDN.BnkZdarzenia entry with
 * BZd_Rozliczono below 2, or a type 308 or 309 document with TrN_Anulowany 0 and TrN_Stan below 2,
 * because those branches sit outside the skip checks.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Maps the contact persons of CDN.KntOsoby into KONTAKT, one row per person, for the
    /// contractors KONTRAHENT transfers.
    /// </summary>
    public class Kontakt : ISqlTableDefinition
    {
        /// <summary>
        /// Each KONTAKT row gets KnO_KnOId as ID_KONTAKTU and the owning Knt_KntId as
        /// ID_KONTRAHENTA. The inner JOIN drops a person whose KnO_KntId matches no contractor. A
        /// contractor with three persons yields three rows, each with DOMYSLNY 0, so none is marked
        /// as the default. The date step of the filter tests YEAR = 1900, so any date in that year,
        /// not only the fallback, lets every contractor through that step.
        /// </summary>
        public string Name => "KONTAKT";

        /// <summary>
        /// The $ tokens are replaced as text before the query runs, and the contractor filter is
        /// the one of KONTRAHENT. Optima keeps a person's name in one field, so it goes whole into
        /// NAZWISKO and IMIE stays empty. The person's phone fills both TEL and TEL_KOM. SMS_ZGODA
        /// is 1 only when the phone is not empty. RODO_DATA counts days from 1800-12-28 to today,
        /// and each run creates a new GUID_RODO_KONTAKT.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(KnO_KnOId AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(KnO_Nazwisko AS VARCHAR(50)) AS NAZWISKO,
                    CAST(NULL AS VARCHAR(50)) AS IMIE,
                    CAST(NULL AS VARCHAR(20)) AS TYTUL,
                    CAST(NULL AS VARCHAR(50)) AS STANOWISKO,
                    CAST(KnO_Telefon AS VARCHAR(50)) AS TEL,
                    CAST(KnO_Telefon AS VARCHAR(50)) AS TEL_KOM,
                    CAST(NULL AS VARCHAR(50)) AS FAX,
                    CAST(KnO_Email AS VARCHAR(255)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(200)) AS UWAGI,
                    CAST(0 AS TINYINT) AS DOMYSLNY,
                    CAST(NULL AS VARCHAR(30)) AS GG_NR,
                    CAST(NULL AS VARCHAR(30)) AS SKYPE_NR,
                    CAST(IIF(ISNULL(KnO_Telefon, '') <> '', 1, 0) AS TINYINT) AS SMS_ZGODA,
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
                FROM 
                    CDN.KntOsoby
                JOIN CDN.Kontrahenci ON Knt_KntId = KnO_KntId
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
        /// The strings passed to AddColumn and to the getters are column identifiers of the target
        /// table and of the query, not text shown to users, which Localizable(false) records for
        /// localisation tooling.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each call adds one row, built from the reader's current record. Columns are read by
            // alias, so their order here differs from the SELECT list, but an alias renamed on
            // only one side leaves the lookup without its column. Each getter must suit the type
            // the query casts to: GetDecimal for NUMERIC(18,0), GetByte for TINYINT, GetInt for
            // RODO_DATA, GetGuid for GUID_RODO_KONTAKT and GetString for VARCHAR. IMIE, TYTUL,
            // STANOWISKO, FAX, UWAGI, GG_NR, SKYPE_NR, E_MAIL_DW and POLE1 to POLE10 are constant
            // NULLs in the query, yet they are still read and written for every row.
            tableData.CreateRow()
                .AddColumn("ID_KONTAKTU",                      reader.GetDecimal("ID_KONTAKTU"))
                .AddColumn("ID_KONTRAHENTA",                   reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("NAZWISKO",                         reader.GetString("NAZWISKO"))
                .AddColumn("IMIE",                             reader.GetString("IMIE"))
                .AddColumn("TYTUL",                            reader.GetString("TYTUL"))
                .AddColumn("STANOWISKO",                       reader.GetString("STANOWISKO"))
                .AddColumn("TEL",                              reader.GetString("TEL"))
                .AddColumn("TEL_KOM",                          reader.GetString("TEL_KOM"))
                .AddColumn("FAX",                              reader.GetString("FAX"))
                .AddColumn("E_MAIL",                           reader.GetString("E_MAIL"))
                .AddColumn("UWAGI",                            reader.GetString("UWAGI"))
                .AddColumn("DOMYSLNY",                         reader.GetByte("DOMYSLNY"))
                .AddColumn("E_MAIL_DW",                        reader.GetString("E_MAIL_DW"))
                .AddColumn("GG_NR",                            reader.GetString("GG_NR"))
                .AddColumn("SKYPE_NR",                         reader.GetString("SKYPE_NR"))
                .AddColumn("SMS_ZGODA",                        reader.GetByte("SMS_ZGODA"))
                .AddColumn("WYSYLAJ_RAPORTY",                  reader.GetByte("WYSYLAJ_RAPORTY"))
                .AddColumn("RAPORTY_MAG",                      reader.GetByte("RAPORTY_MAG"))
                .AddColumn("RAPORTY_ZAM",                      reader.GetByte("RAPORTY_ZAM"))
                .AddColumn("RAPORTY_OFE",                      reader.GetByte("RAPORTY_OFE"))
                .AddColumn("RAPORTY_HAN",                      reader.GetByte("RAPORTY_HAN"))
                .AddColumn("RAPORTY_FIN",                      reader.GetByte("RAPORTY_FIN"))
                .AddColumn("POLE1",                            reader.GetString("POLE1"))
                .AddColumn("POLE2",                            reader.GetString("POLE2"))
                .AddColumn("POLE3",                            reader.GetString("POLE3"))
                .AddColumn("POLE4",                            reader.GetString("POLE4"))
                .AddColumn("POLE5",                            reader.GetString("POLE5"))
                .AddColumn("POLE6",                            reader.GetString("POLE6"))
                .AddColumn("POLE7",                            reader.GetString("POLE7"))
                .AddColumn("POLE8",                            reader.GetString("POLE8"))
                .AddColumn("POLE9",                            reader.GetString("POLE9"))
                .AddColumn("POLE10",                           reader.GetString("POLE10"))
                .AddColumn("GUID_RODO_KONTAKT",                reader.GetGuid("GUID_RODO_KONTAKT"))
                .AddColumn("RODO_DATA",                        reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",              reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the TableData it received rather than a new object, so whatever CreateRow
            // and Insert recorded stays with the caller's instance.
            return tableData;
        }
    }
}
