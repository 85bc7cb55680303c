/*
 * Produces at most one company-address row. SelectSql runs two statements in order. The first
 * reads Baz_BazID from the Bazy table of the database named by the $ConfigurationDatabaseName
 * text, matching Baz_NazwaBazy to the quoted '@DatabaseName' text, and stores it in @FirmaID. The
 * second reads the current stamp from CDN.Pieczatki and uses @FirmaID for both id columns, so the
 * lookup must stay first. MapRow then copies each aliased column by name into a new row of the
 * TableData it is given and returns that same object.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Maps the address of the company's current stamp in CDN.Pieczatki into ADRESY_FIRMY as the
    /// company's seat ('S'). Optima keeps one current stamp, so the company has one address, keyed
    /// by the company id that FIRMA names as ID_ADRESU_DOMYSLNEGO.
    /// </summary>
    public class AdresyFirmy : ISqlTableDefinition
    {
        public string Name => "ADRESY_FIRMY";

        /// <summary>
        /// DATA_OD is the day count from 1800-12-28 to the date the stamp became valid. MIEJSCOWOSC
        /// and KOD_POCZTOWY become empty strings instead of NULL. An empty country is taken as
        /// 'Polska', and SYM_KRAJU is 'PL'. KP_DATA_OD and RODO_DATA take the server's clock, and
        /// GUID_RODO_ADRESY_FIRMY is new on every run.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName'

                SELECT TOP 1
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_ADRESY_FIRMY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(PC_DataOd AS DATE)) AS INT) AS DATA_OD,
                    CAST(PC_Wojewodztwo AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(PC_Powiat AS VARCHAR(40)) AS POWIAT,
                    CAST(PC_Gmina AS VARCHAR(40)) AS GMINA,
                    CAST(ISNULL(PC_Miasto, '') AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(ISNULL(PC_KodPocztowy, '') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(PC_Poczta AS VARCHAR(40)) AS POCZTA,
                    CAST(PC_Ulica AS VARCHAR(40)) AS ULICA,
                    CAST(PC_NrDomu AS VARCHAR(10)) AS NR_DOMU,
                    CAST(PC_NrLokalu AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(PC_Telefon AS VARCHAR(50)) AS TELEFON,
                    CAST(NULL AS VARCHAR(50)) AS FAKS,
                    CAST(PC_Email AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(10)) AS SKRYTKA,
                    CAST(NULL AS TINYINT) AS AKTYWNY,
                    CAST('S' AS CHAR(1)) AS TYP_ADRESU,
                    CAST(GETDATE() AS DATETIME) AS KP_DATA_OD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_URZEDU_SKARBOWEGO,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST(ISNULL(NULLIF(PC_Kraj, ''), 'Polska') AS VARCHAR(50)) AS KRAJ,
                    CAST(NULL AS TINYINT) AS ZAKONCZENIE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_ADRESY_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
                FROM 
                    CDN.Pieczatki
                WHERE 
                    PC_DataDo = CONVERT(DATETIME, '2999-12-31 00:00:00.000', 120);";

        /// <summary>
        /// Marks the column-name literals below as text not meant for translation.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // If no Bazy row matches, @FirmaID stays NULL and both id columns are NULL. If several
            // rows match, the assigning SELECT leaves the value from one of them. If no stamp has
            // the fixed PC_DataDo value, the query returns nothing and no row is built. When
            // several stamps match, TOP 1 has no ORDER BY, so which one is read is not fixed.
            // DATA_OD counts whole days because PC_DataOd is cast to DATE first, dropping its
            // time. FAKS, SKRYTKA, AKTYWNY, ID_URZEDU_SKARBOWEGO, TELEX and ZAKONCZENIE are always
            // NULL. KP_DATA_OD, the one DATETIME column, goes through ReaderHelper.GetDateTime,
            // while the other columns use reader methods.
            tableData.CreateRow()
                .AddColumn("ID_ADRESY_FIRMY",              reader.GetDecimal("ID_ADRESY_FIRMY"))
                .AddColumn("ID_FIRMY",                     reader.GetDecimal("ID_FIRMY"))
                .AddColumn("SYM_KRAJU",                    reader.GetString("SYM_KRAJU"))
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
                .AddColumn("TYP_ADRESU",                   reader.GetString("TYP_ADRESU"))
                .AddColumn("KP_DATA_OD",                   ReaderHelper.GetDateTime(reader, "KP_DATA_OD"))
                .AddColumn("ID_URZEDU_SKARBOWEGO",         reader.GetDecimal("ID_URZEDU_SKARBOWEGO"))
                .AddColumn("TELEX",                        reader.GetString("TELEX"))
                .AddColumn("KRAJ",                         reader.GetString("KRAJ"))
                .AddColumn("ZAKONCZENIE",                  reader.GetByte("ZAKONCZENIE"))
                .AddColumn("GUID_RODO_ADRESY_FIRMY",       reader.GetGuid("GUID_RODO_ADRESY_FIRMY"))
                .AddColumn("RODO_DATA",                    reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",          reader.GetByte("RODO_ZANONIMIZOWANY"))
                .Insert();

            // The same TableData comes back, now with the single address row that Insert added.
            return tableData;
        }
    }
}
