/*
 * Builds ADRESY_PRACOWNIKA rows from employee address records and their country and region
 * lookups. It keeps three address types and reshapes each into the target column layout. MapRow
 * then copies each reader record into the TableData it receives. Names and getter types in MapRow
 * must stay in step with the aliases and casts in SelectSql.
 */
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Dates are written as whole day counts from one fixed base date, because DATEDIFF counts day
    /// boundaries crossed. A change date ten days after the base gives DATA_OD 10, a NULL
    /// adr_DataZmiany gives NULL, and RODO_DATA is today's count on the same scale.
    /// </summary>
    public class AdresyPracownika : ISqlTableDefinition
    {
        public string Name => "ADRESY_PRACOWNIKA";

        /// <summary>
        /// The inner joins drop any address that has no matching pr_Pracownik, sl_Panstwo or
        /// sl_Wojewodztwo row. Address type 3 becomes M, 9 becomes Z and 4 becomes K, and the
        /// CHAR(1) cast keeps the code to a single character. NEWID runs once per row, so each
        /// address gets a distinct GUID, and both it and RODO_DATA change every time the query is
        /// run.
        /// </summary>
        public string SelectSql => @"
                SELECT
                    CAST(adr_Id AS NUMERIC(18,0)) AS ID_ADRESY_PRAC,
                    CAST(DATEDIFF(DAY, '1800-12-28', adr_DataZmiany) AS INT) AS DATA_OD,
                    CAST(woj_Nazwa AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(adr_Powiat AS VARCHAR(40)) AS POWIAT,
                    CAST(adr_Gmina AS VARCHAR(40)) AS GMINA,
                    CAST(adr_Miejscowosc AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(adr_Kod AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(adr_Poczta AS VARCHAR(40)) AS POCZTA,
                    CAST(adr_Ulica AS VARCHAR(40)) AS ULICA,
                    CAST(adr_NrDomu AS VARCHAR(10)) AS NR_DOMU,
                    CAST(adr_NrLokalu AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(adr_Telefon AS VARCHAR(50)) AS TELEFON,
                    CAST(adr_Faks AS VARCHAR(50)) AS FAKS,
                    CAST(pr_EMail AS VARCHAR(50)) AS E_MAIL,
                    CAST(adr_Skrytka AS VARCHAR(10)) AS SKRYTKA,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(adr_IdObiektu AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST(pa_KodPanstwaISO AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NULL AS DATETIME) AS KP_DATA_OD,
                    CAST(0 AS NUMERIC(18,0)) AS KP_ID_URZEDU_SKARBOWEGO,
                    CAST(CASE
                         WHEN adr_TypAdresu = 3 THEN 'M' 
                         WHEN adr_TypAdresu = 9 THEN 'Z' 
                         WHEN adr_TypAdresu = 4 THEN 'K' 
                         ELSE ''
                    END AS CHAR(1)) AS TYP_ADRESU,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST(pa_Nazwa AS VARCHAR(50)) AS KRAJ,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM dbo.pr_Pracownik 
                JOIN dbo.adr__Ewid ON pr_Id = adr_IdObiektu
                JOIN dbo.sl_Panstwo ON adr_IdPanstwo = pa_Id
                JOIN dbo.sl_Wojewodztwo ON adr_IdWojewodztwo = woj_Id
                WHERE adr_TypAdresu IN (3, 4, 9)
";

        /// <summary>
        /// Appends one row built from the reader's current record and returns the same TableData
        /// instance it was given.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The getters follow the query's casts: NUMERIC(18,0) is read as decimal, INT as int,
            // TINYINT as byte and UNIQUEIDENTIFIER as Guid. Changing a cast without its getter, or
            // an alias without its name here, breaks the read.
            tableData.CreateRow()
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

            return tableData;
        }
    }
}
