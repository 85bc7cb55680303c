/*
 * Turns the company's current data row into ADRESY_FIRMY output: SelectSql picks the
 * SSCOMMON.STCOMPANYDATA row whose ENDDATE is 9999-12-31 and maps its address fields, and MapRow
 * copies each reader row into the target TableData. DefinicjaNumeracji takes its ID_FIRMY from the
 * same subquery, so both tables point at the same company row. ID_ADRESY_FIRMY and ID_FIRMY both
 * take that row's ID, and TYP_ADRESU is fixed at 'S'. If no row carries that ENDDATE, the subquery
 * gives NULL, the WHERE matches nothing and the query returns no rows. KP_DATA_OD and RODO_DATA
 * follow the run time, so a rerun writes different values even when the company data is unchanged.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the ADRESY_FIRMY table. The source keeps the company's address in its
    /// company data row, so the current row of SSCOMMON.STCOMPANYDATA gives the one seat address
    /// ('S'), under the company ID that Firma also uses as ID_ADRESU_DOMYSLNEGO.
    /// </summary>
    public class AdresyFirmy : ISqlTableDefinition
    {
        /// <summary>
        /// Name of the target table; the aliases in SelectSql and the names in MapRow are its
        /// columns.
        /// </summary>
        public string Name => "ADRESY_FIRMY";

        /// <summary>
        /// DATA_OD is the day count from 1800-12-28 to STARTDATE, the day this version of the
        /// company data took effect. An empty country or 'Polska' gives the symbol PL; any other
        /// country gives no symbol. MIEJSCOWOSC and KOD_POCZTOWY come as empty strings, not NULL.
        /// </summary>
        public string SelectSql =>
            @"
                SELECT
                    CAST(CD.ID AS NUMERIC(18,0)) AS ID_ADRESY_FIRMY,
                    CAST(CD.ID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(IIF(ISNULL(CD.COUNTRY, '') IN ('', 'Polska'), 'PL', NULL) AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(CD.STARTDATE AS DATE)) AS INT) AS DATA_OD,
                    CAST(CD.PROVINCE AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(CD.DISTRICT AS VARCHAR(40)) AS POWIAT,
                    CAST(CD.COMMUNE AS VARCHAR(40)) AS GMINA,
                    CAST(ISNULL(CD.CITY, '') AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(ISNULL(CD.ZIPCODE, '') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(CD.POSTOFFICE AS VARCHAR(40)) AS POCZTA,
                    CAST(CD.STREET AS VARCHAR(40)) AS ULICA,
                    CAST(CD.HOUSENUMBER AS VARCHAR(10)) AS NR_DOMU,
                    CAST(CD.APARTMENTNUMBER AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(CD.PHONE AS VARCHAR(50)) AS TELEFON,
                    CAST(CD.FAX AS VARCHAR(50)) AS FAKS,
                    CAST(CD.EMAIL AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(10)) AS SKRYTKA,
                    CAST(NULL AS TINYINT) AS AKTYWNY,
                    CAST('S' AS CHAR(1)) AS TYP_ADRESU,
                    CAST(GETDATE() AS DATETIME) AS KP_DATA_OD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_URZEDU_SKARBOWEGO,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST(ISNULL(NULLIF(CD.COUNTRY, ''), 'Polska') AS VARCHAR(50)) AS KRAJ,
                    CAST(NULL AS TINYINT) AS ZAKONCZENIE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM SSCOMMON.STCOMPANYDATA AS CD
                WHERE CD.ID = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Values arrive shaped by SelectSql. COUNTRY 'Niemcy' gives SYM_KRAJU NULL and KRAJ
            // 'Niemcy', while NULL or '' gives PL and 'Polska'. DATA_OD drops STARTDATE's time, so
            // 1801-01-01 14:00 gives 4, but KP_DATA_OD keeps the run's full date and time.
            // SKRYTKA, AKTYWNY, ID_URZEDU_SKARBOWEGO, TELEX and ZAKONCZENIE are always NULL. The
            // VARCHAR casts cut longer text, e.g. an e-mail past 50 characters. Each getter
            // follows its column's CAST type (NUMERIC to decimal, INT to int, TINYINT to byte,
            // CHAR and VARCHAR to string, DATETIME to DateTime, UNIQUEIDENTIFIER to Guid).
            tableData
                .CreateRow()
                .AddColumn("ID_ADRESY_FIRMY", ReaderHelper.GetDecimal(reader, "ID_ADRESY_FIRMY"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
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
                .AddColumn("TYP_ADRESU", ReaderHelper.GetString(reader, "TYP_ADRESU"))
                .AddColumn("KP_DATA_OD", ReaderHelper.GetDateTime(reader, "KP_DATA_OD"))
                .AddColumn("ID_URZEDU_SKARBOWEGO", ReaderHelper.GetDecimal(reader, "ID_URZEDU_SKARBOWEGO"))
                .AddColumn("TELEX", ReaderHelper.GetString(reader, "TELEX"))
                .AddColumn("KRAJ", ReaderHelper.GetString(reader, "KRAJ"))
                .AddColumn("ZAKONCZENIE", ReaderHelper.GetByte(reader, "ZAKONCZENIE"))
                .AddColumn("GUID_RODO_ADRESY_FIRMY", ReaderHelper.GetGuid(reader, "GUID_RODO_ADRESY_FIRMY"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the instance it was given rather than a new one.
            return tableData;
        }
    }
}
