/*
 * Builds KONTAKT rows: one per phone entry of a contractor's address whose type is 1, 2 or 11.
 * Contractor email, address name and fax are copied onto each row, and unsupported fields are
 * filled with fixed defaults. Three option values in the SQL decide which contractors are
 * included. MapRow then copies each result row by alias into the shared TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;
using Shared.PluginCore.Helpers;

namespace InsertGTImportPlugin.Definitions.Kontrahent
{
    public class Kontakt : ISqlTableDefinition
    {
        public string Name => "KONTAKT";

        /// <summary>
        /// A contractor with several matching addresses or phones yields several contact rows, each
        /// with its own tel_Id. The date option is parsed in dd.mm.yyyy form (style 104); if it
        /// does not convert, it becomes 1900-01-01, which selects the no-date branch below. Each
        /// skip flag is 1 only when its text equals 'true', ignoring case, and 0 for any other
        /// text. A row passes if any one of three branches holds. First, the year is 1900 and both
        /// skip filters pass. Second, the contractor is payer or recipient on a document issued
        /// between the date and today, and both skip filters pass. Third, the address has a nonzero
        /// dbo.nz__Finanse value of type 39 or 40 with object type 1; this branch does not apply
        /// the skip filters. TEL and TEL_KOM both hold tel_Numer. SMS_ZGODA is 1 only when that
        /// number is non-empty. NEWID() gives a new GUID on every run, so repeated imports produce
        /// different values. RODO_DATA counts the days from 1800-12-28 to today, so 1800-12-29
        /// would give 1.
        /// </summary>
        public string SelectSql => @"
                DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

                SELECT
                    CAST(tel_Id AS NUMERIC(18,0)) AS ID_KONTAKTU,
                    CAST(kh_Id AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(adr_Nazwa AS VARCHAR(50)) AS NAZWISKO,
                    CAST(NULL AS VARCHAR(50)) AS IMIE,
                    CAST(tel_Nazwa AS VARCHAR(20)) AS TYTUL,
                    CAST(NULL AS VARCHAR(50)) AS STANOWISKO,
                    CAST(tel_Numer AS VARCHAR(50)) AS TEL,
                    CAST(tel_Numer AS VARCHAR(50)) AS TEL_KOM,
                    CAST(adr_Faks AS VARCHAR(50)) AS FAX,
                    CAST(kh_EMail AS VARCHAR(255)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(200)) AS UWAGI,
                    CAST(0 AS TINYINT) AS DOMYSLNY,
                    CAST(NULL AS VARCHAR(30)) AS GG_NR,
                    CAST(NULL AS VARCHAR(30)) AS SKYPE_NR,
                    CAST(
                        CASE 
                            WHEN ISNULL(tel_Numer, '') <> '' THEN 1 
                            ELSE 0 
                        END AS TINYINT
                    ) AS SMS_ZGODA,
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
                FROM dbo.kh__Kontrahent
                JOIN dbo.adr__Ewid ON adr_IdObiektu = kh_Id
                JOIN dbo.tel__Ewid ON tel_IdAdresu = adr_Id
                WHERE
                adr_TypAdresu IN (1,2,11)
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
                            WHERE (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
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
                              AND
                              nzf_Wartosc <> 0
                    )  
                )";
        /// <summary>
        /// Each alias is read with a helper that matches its SQL cast. NUMERIC(18,0) uses
        /// GetDecimal, TINYINT uses GetByte, the day count uses GetInt and the GUID uses GetGuid. A
        /// new column needs both an alias in SelectSql and an AddColumn here.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The AddColumn order differs from the SELECT. For example, E_MAIL_DW comes before
            // GG_NR here but after SMS_ZGODA in the query. This only works because every value is
            // read by name.
            tableData.CreateRow()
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
                .AddColumn("E_MAIL_DW", ReaderHelper.GetString(reader, "E_MAIL_DW"))
                .AddColumn("GG_NR", ReaderHelper.GetString(reader, "GG_NR"))
                .AddColumn("SKYPE_NR", ReaderHelper.GetString(reader, "SKYPE_NR"))
                .AddColumn("SMS_ZGODA", ReaderHelper.GetByte(reader, "SMS_ZGODA"))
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
                .AddColumn("GUID_RODO_KONTAKT", ReaderHelper.GetGuid(reader, "GUID_RODO_KONTAKT"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the instance that was passed in, not a copy.
            return tableData;
        }
    }
}
