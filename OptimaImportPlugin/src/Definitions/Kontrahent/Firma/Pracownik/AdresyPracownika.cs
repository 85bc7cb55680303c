/*
 * Builds ADRESY_PRACOWNIKA rows from one SELECT and a row mapper. Through CROSS APPLY, the query
 * takes for each CDN.PracIdx employee the CDN.PracEtaty record in force now and turns its address
 * fields into target columns. MapRow then copies each aliased column of one result row into a new
 * TableData row, so the column names and SQL types in the two members have to match one to one.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Maps the home address of each employee into ADRESY_PRACOWNIKA, taken from the same
    /// CDN.PracEtaty record that PRACOWNIK reads, so every transferred employee gets one address
    /// of type 'M'.
    /// </summary>
    public class AdresyPracownika : ISqlTableDefinition
    {
        /// <summary>
        /// ID_ADRESY_PRAC and ID_PRACOWNIKA both take PRI_PraId, so an address carries its
        /// employee's number. CROSS APPLY leaves out any employee with no record starting on or
        /// before now. If two records share the latest PRE_DataOd, TOP 1 does not fix which one is
        /// returned. The test PRE_DataOd &lt;= GETDATE() also rules out a NULL start date, so
        /// DATA_OD is never NULL. KRAJ becomes 'Polska' for NULL as well as for '', while a value
        /// such as 'Czechy' passes through. Text longer than its VARCHAR(n) is cut to n characters
        /// without an error.
        /// </summary>
        public string Name => "ADRESY_PRACOWNIKA";

        /// <summary>
        /// The record taken is the latest one that starts on or before today, and the address
        /// takes the employee id. DATA_OD is the day count from 1800-12-28 to the record's start
        /// date, so 1800-12-29 is 1. An empty country is taken as 'Polska', and SYM_KRAJU is 'PL'.
        /// RODO fields get a fresh NEWID and today's day count on every run.
        /// </summary>
        public string SelectSql => $@"
                SELECT
                    CAST(PRI_PraId AS NUMERIC(18,0)) AS ID_ADRESY_PRAC,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(PRE_DataOd AS DATE)) AS INT) AS DATA_OD,
                    CAST(PRE_Wojewodztwo AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(PRE_Powiat AS VARCHAR(40)) AS POWIAT,
                    CAST(PRE_Gmina AS VARCHAR(40)) AS GMINA,
                    CAST(PRE_Miasto AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(PRE_KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(PRE_Poczta AS VARCHAR(40)) AS POCZTA,
                    CAST(PRE_Ulica AS VARCHAR(40)) AS ULICA,
                    CAST(PRE_NrDomu AS VARCHAR(10)) AS NR_DOMU,
                    CAST(PRE_NrLokalu AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(NULL AS VARCHAR(50)) AS TELEFON,
                    CAST(NULL AS VARCHAR(50)) AS FAKS,
                    CAST(PRE_Email AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(10)) AS SKRYTKA,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(PRI_PraId AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NULL AS DATETIME) AS KP_DATA_OD,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_URZEDU_SKARBOWEGO,
                    CAST('M' AS CHAR(1)) AS TYP_ADRESU,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST(ISNULL(NULLIF(PRE_Kraj, ''), 'Polska') AS VARCHAR(50)) AS KRAJ,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM 
                    CDN.PracIdx
                CROSS APPLY 
                (
                    SELECT TOP 1 * 
                    FROM CDN.PracEtaty 
                    WHERE PRE_PraId = PRI_PraId AND PRE_DataOd <= GETDATE() 
                    ORDER BY PRE_DataOd DESC
                ) AS ETAT;";

        /// <summary>
        /// Each getter follows the query's cast: NUMERIC(18,0) uses GetDecimal, INT uses GetInt,
        /// TINYINT uses GetByte, UNIQUEIDENTIFIER uses GetGuid and DATETIME uses
        /// ReaderHelper.GetDateTime. A changed CAST in SelectSql needs a matching change of getter
        /// here.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // TELEFON, FAKS, SKRYTKA, TELEX and KP_DATA_OD are NULL on every row, so these reads
            // depend on the getters accepting NULL.
            tableData.CreateRow()
                .AddColumn("ID_ADRESY_PRAC",               reader.GetDecimal("ID_ADRESY_PRAC"))
                .AddColumn("DATA_OD",                      reader.GetInt("DATA_OD"))
                .AddColumn("WOJEWODZTWO",                  reader.GetString("WOJEWODZTWO"))
                .AddColumn("POWIAT",                       reader.GetString("POWIAT"))
                .AddColumn("GMINA",                        reader.GetString("GMINA"))
                .AddColumn("MIEJSCOWOSC",                  reader.GetString("MIEJSCOWOSC"))
                .AddColumn("KOD_POCZTOWY",                 reader.GetString("KOD_POCZTOWY"))
                .AddColumn("POCZTA",                       reader.GetString("POCZTA"))
                .AddColumn("ULICA",                        reader.GetString("ULICA"))
                .AddColumn("NR_DOMU",                      reader.GetString("NR_DOMU"))
                .AddColumn("NR_LOKALU",                    reader.GetString("NR_LOKALU"))
                .AddColumn("TELEFON",                      reader.GetString("TELEFON"))
                .AddColumn("FAKS",                         reader.GetString("FAKS"))
                .AddColumn("E_MAIL",                       reader.GetString("E_MAIL"))
                .AddColumn("SKRYTKA",                      reader.GetString("SKRYTKA"))
                .AddColumn("AKTYWNY",                      reader.GetByte("AKTYWNY"))
                .AddColumn("ID_PRACOWNIKA",                reader.GetDecimal("ID_PRACOWNIKA"))
                .AddColumn("SYM_KRAJU",                    reader.GetString("SYM_KRAJU"))
                .AddColumn("KP_DATA_OD",                   ReaderHelper.GetDateTime(reader, "KP_DATA_OD"))
                .AddColumn("KP_ID_URZEDU_SKARBOWEGO",      reader.GetDecimal("KP_ID_URZEDU_SKARBOWEGO"))
                .AddColumn("TYP_ADRESU",                   reader.GetString("TYP_ADRESU"))
                .AddColumn("TELEX",                        reader.GetString("TELEX"))
                .AddColumn("KRAJ",                         reader.GetString("KRAJ"))
                .AddColumn("GUID_RODO_ADRESY_PRACOWNIKA",  reader.GetGuid("GUID_RODO_ADRESY_PRACOWNIKA"))
                .AddColumn("RODO_DATA",                    reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",          reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // Returns the same TableData it was given, now holding the inserted row.
            return tableData;
        }
    }
}
