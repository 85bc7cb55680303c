/*
 * Reads firm addresses from dbo.adr__Ewid and turns each one into a row of the ADRESY_FIRMY table.
 * SelectSql does all shaping in SQL. It keeps only addresses with adr_TypAdresu 8 and inner-joins
 * the country, voivodeship and dbo.pd__Podmiot tables, so an address lacking a match in any of
 * them yields no row. It also casts each column to a fixed type and width. MapRow runs once per
 * reader row and copies every aliased column by name with the ReaderHelper getter that matches its
 * SQL type, so a renamed alias or a changed cast in the query has to be mirrored there.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// REJWAT
    /// ADRESY_FIRMY Tabela zawierająca adresy firm.
    /// </summary>
    public class AdresyFirmy : ISqlTableDefinition  
    {
        /// <summary>
        /// Name, SelectSql and MapRow together form the ISqlTableDefinition contract; the column
        /// aliases produced by the query are the keys MapRow reads back.
        /// </summary>
        public string Name => "ADRESY_FIRMY";

        /// <summary>
        /// Lokalizacja: dbo.adr__Ewid
        /// </summary>
        public string SelectSql => @"
	            SELECT
                    CAST(adr_Id AS NUMERIC(18,0)) AS ID_ADRESY_FIRMY,
                    CAST(adr_IdObiektu AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(pa_KodPanstwaISO AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(DATEDIFF(DAY, '1800-12-28', CAST(adr_DataZmiany AS DATE)) AS INT) AS DATA_OD,
                    CAST(woj_Nazwa AS VARCHAR(30)) AS WOJEWODZTWO,
                    CAST(adr_Powiat AS VARCHAR(40)) AS POWIAT,
                    CAST(adr_Gmina AS VARCHAR(40)) AS GMINA,
                    CAST(ISNULL(adr_Miejscowosc,'') AS VARCHAR(40)) AS MIEJSCOWOSC,
                    CAST(ISNULL(adr_Kod,'') AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(adr_Poczta AS VARCHAR(40)) AS POCZTA,
                    CAST(adr_Ulica AS VARCHAR(40)) AS ULICA,
                    CAST(adr_NrDomu AS VARCHAR(10)) AS NR_DOMU,
                    CAST(adr_NrLokalu AS VARCHAR(10)) AS NR_LOKALU,
                    CAST(adr_Telefon AS VARCHAR(50)) AS TELEFON,
                    CAST(NULL AS VARCHAR(50)) AS FAKS,
                    CAST(pd_Email AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS VARCHAR(10)) AS SKRYTKA,
                    CAST(NULL AS TINYINT) AS AKTYWNY,
                    CAST('S' AS CHAR(1)) AS TYP_ADRESU,
                    CAST(GETDATE() AS DATETIME) AS KP_DATA_OD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_URZEDU_SKARBOWEGO,
                    CAST(NULL AS VARCHAR(50)) AS TELEX,
                    CAST(pa_Nazwa AS VARCHAR(50)) AS KRAJ,
                    CAST(NULL AS TINYINT) AS ZAKONCZENIE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) GUID_RODO_ADRESY_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
	            FROM dbo.adr__Ewid
                JOIN dbo.sl_Panstwo ON adr_IdPanstwo = pa_Id
                JOIN dbo.sl_Wojewodztwo ON adr_IdWojewodztwo = woj_Id
	            JOIN dbo.pd__Podmiot ON adr_IdObiektu = pd_Id 
	            WHERE adr_TypAdresu = 8; -- Adres podmiotu";

        /// <summary>
        /// Mapping wiersza z SQL do TableData
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Values arrive already shaped. VARCHAR(n) casts cut longer text to n characters, and
            // MIEJSCOWOSC and KOD_POCZTOWY come as empty strings instead of NULL. DATA_OD is the
            // day count from the query's fixed base date to the date part of adr_DataZmiany, so a
            // change one day after that base gives 1 and a NULL change date gives NULL.
            // KP_DATA_OD, RODO_DATA and GUID_RODO_ADRESY_FIRMY are produced at query time, so each
            // run brings fresh GUIDs and the current date. FAKS, SKRYTKA, AKTYWNY, TELEX,
            // ZAKONCZENIE and ID_URZEDU_SKARBOWEGO are always NULL, and TYP_ADRESU is always 'S'.
            tableData.CreateRow()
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
            // Returns the same TableData instance that was passed in, after the row built above
            // has been inserted, so the caller keeps filling one collection across reader rows.
            return tableData;
        }
    }
}
