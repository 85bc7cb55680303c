/*
 * Builds one residence address per employee from the address columns of HM.PR. Employees whose
 * town is NULL, empty or only spaces are skipped, because SQL Server ignores trailing spaces when
 * it compares with ''. Both ID_ADRESY_PRAC and ID_PRACOWNIKA take PR.ID, so the address ID equals
 * the employee ID that Pracownik writes. An employee skipped here still gets a PRACOWNIK row but
 * no address. MapRow copies each result record into the target TableData and only reads the record
 * the reader is on.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Import definition for the ADRESY_PRACOWNIKA table. An employee in HM.PR holds one address,
    /// so each employee with a town gives one residence address ('M') under the employee's own ID.
    /// </summary>
    public class AdresyPracownika : ISqlTableDefinition
    {
        public string Name => "ADRESY_PRACOWNIKA";

        /// <summary>
        /// DATA_OD and RODO_DATA are today's day count from 1800-12-28, as the register keeps no
        /// date from which the address holds, nor a country, so the address is taken as Polish.
        /// RODO fields get a fresh NEWID on every run.
        /// </summary>
        public string SelectSql =>
            @"
                SELECT
                    CAST(PR.ID AS NUMERIC(18,0)) AS ID_ADRESY_PRAC,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS DATA_OD,
                    CAST(NULL AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(NULL AS VARCHAR(40)) AS POWIAT,
                    CAST(NULL AS VARCHAR(40)) AS GMINA,
                    CAST(PR.MIEJSCOWOSC AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(PR.KODPOCZ AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(PR.MIEJSCOWOSC AS VARCHAR(40)) AS POCZTA,
                    CAST(PR.ULICA AS VARCHAR(40)) AS ULICA,
                    CAST(PR.NRDOMU AS VARCHAR(10)) AS NR_DOMU,
                    CAST(PR.NRLOKALU AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(PR.TELEFON AS VARCHAR(50)) AS TELEFON,
                    CAST(NULL AS VARCHAR(50)) AS FAKS,
                    CAST(PR.EMAIL AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(10)) AS SKRYTKA,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(PR.ID AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NULL AS DATETIME) AS KP_DATA_OD,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_URZEDU_SKARBOWEGO,
                    CAST('M' AS CHAR(1)) AS TYP_ADRESU,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST('Polska' AS VARCHAR(50)) AS KRAJ,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM HM.PR AS PR
                WHERE ISNULL(PR.MIEJSCOWOSC, '') <> '';";

        /// <summary>
        /// Reader calls must stay in step with the SQL aliases and casts; KP_DATA_OD is always NULL
        /// from the query.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The query has already shaped the values. POCZTA repeats the town. AKTYWNY is 1 on
            // every address, whatever the employee's own AKTYWNY flag. KP_ID_URZEDU_SKARBOWEGO is
            // 0 rather than NULL, and SYM_KRAJU and KRAJ are always 'PL' and 'Polska'. DATA_OD and
            // RODO_DATA hold the same number. DATEDIFF counts day boundaries, so the time of day
            // is ignored and the count matches Pracownik's form, which casts GETDATE() to DATE
            // first. Strings longer than their cast are cut, so a 12-character house number
            // becomes 10 characters.
            tableData
                .CreateRow()
                .AddColumn("ID_ADRESY_PRAC", ReaderHelper.GetDecimal(reader, "ID_ADRESY_PRAC"))
                .AddColumn("DATA_OD", ReaderHelper.GetInt(reader, "DATA_OD"))
                .AddColumn("WOJEWODZTWO", ReaderHelper.GetString(reader, "WOJEWODZTWO"))
                .AddColumn("POWIAT", ReaderHelper.GetString(reader, "POWIAT"))
                .AddColumn("GMINA", ReaderHelper.GetString(reader, "GMINA"))
                .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
                .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
                .AddColumn("POCZTA", ReaderHelper.GetString(reader, "POCZTA"))
                .AddColumn("ULICA", ReaderHelper.GetString(reader, "ULICA"))
                .AddColumn("NR_DOMU", ReaderHelper.GetString(reader, "NR_DOMU"))
                .AddColumn("NR_LOKALU", ReaderHelper.GetString(reader, "NR_LOKALU"))
                .AddColumn("TELEFON", ReaderHelper.GetString(reader, "TELEFON"))
                .AddColumn("FAKS", ReaderHelper.GetString(reader, "FAKS"))
                .AddColumn("E_MAIL", ReaderHelper.GetString(reader, "E_MAIL"))
                .AddColumn("SKRYTKA", ReaderHelper.GetString(reader, "SKRYTKA"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
                .AddColumn("KP_DATA_OD", ReaderHelper.GetDateTime(reader, "KP_DATA_OD"))
                .AddColumn("KP_ID_URZEDU_SKARBOWEGO", ReaderHelper.GetDecimal(reader, "KP_ID_URZEDU_SKARBOWEGO"))
                .AddColumn("TYP_ADRESU", ReaderHelper.GetString(reader, "TYP_ADRESU"))
                .AddColumn("TELEX", ReaderHelper.GetString(reader, "TELEX"))
                .AddColumn("KRAJ", ReaderHelper.GetString(reader, "KRAJ"))
                .AddColumn("GUID_RODO_ADRESY_PRACOWNIKA", ReaderHelper.GetGuid(reader, "GUID_RODO_ADRESY_PRACOWNIKA"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the TableData that was passed in, not the chain's result, so the added row
            // is seen only through the caller's reference.
            return tableData;
        }
    }
}
