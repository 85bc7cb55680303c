/*
 * Turns the source's active bank registers into company bank account rows. SelectSql looks up the
 * current company once into @FirmaID, which is NULL if no company row has the open end date. It
 * cleans each account number in the R step and derives the other columns from it. MapRow then
 * reads one result record by its aliases and appends it to the TableData it receives. For example,
 * 'DE12 3456 7890' becomes NR 'DE1234567890', LK '12' and number '34567890', while 'PL12 3456'
 * gives LK '12' and number '3456'.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the RACHUNEK_FIRMY table. It copies the active bank registers of HM.BK
    /// (TYP 1) that carry an account number, under the current company's ID.
    /// </summary>
    public class RachunekFirmy : ISqlTableDefinition
    {
        /// <summary>
        /// The target table that the columns added in MapRow belong to.
        /// </summary>
        public string Name => "RACHUNEK_FIRMY";

        /// <summary>
        /// NR is the account number without 'PL', hyphens and spaces. If it still starts with two
        /// letters (a foreign IBAN), characters 3-4 are LK and the number starts at character 5;
        /// otherwise the first two characters are LK. An empty currency counts as PLN.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                WITH R AS
                (
                    SELECT BK.ID, BK.NAZWA, IIF(ISNULL(BK.WALUTA, '') = '', 'PLN', BK.WALUTA) AS WALUTA,
                           REPLACE(REPLACE(REPLACE(BK.NRRACHUNKU, 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM HM.BK AS BK
                    WHERE BK.TYP = 1 AND BK.AKTYWNY = 1 AND ISNULL(BK.NRRACHUNKU, '') <> ''
                )

                SELECT
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(R.WALUTA AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 5, LEN(R.NR)), SUBSTRING(R.NR, 3, LEN(R.NR))) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 3, 2), LEFT(R.NR, 2)) AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(ROW_NUMBER() OVER (ORDER BY R.ID) AS INT) AS KOD_RACHUNKU,
                    CAST(ISNULL(R.NAZWA, '') AS VARCHAR(50)) AS NAZWA,
                    CAST('' AS VARCHAR(70)) AS KONTO_FK,
                    CAST(IIF(R.WALUTA <> 'PLN', 1, 0) AS TINYINT) AS RAP_WALUTOWE,
                    CAST(0 AS TINYINT) AS DOMYSLNY_WAL,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS PP_RACHUNEK_VAT,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM R;";

        /// <summary>
        /// Reads the current record by the aliases in SelectSql, so renaming an alias or changing
        /// its CAST type there needs the matching name or ReaderHelper getter changed here. For
        /// example, KOD_RACHUNKU is read with GetInt because the query casts it to INT.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // KOD_RACHUNKU numbers the registers 1..n by ascending ID: IDs 7, 3 and 12 get codes
            // 2, 1 and 3, so a new register with a lower ID shifts the codes on the next run. The
            // GUID comes from NEWID per row, so each run yields new GUIDs. RODO_DATA is today's
            // date as days since 1800-12-28.
            tableData
                .CreateRow()
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
                .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
                .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
                .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("KOD_RACHUNKU", ReaderHelper.GetInt(reader, "KOD_RACHUNKU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KONTO_FK", ReaderHelper.GetString(reader, "KONTO_FK"))
                .AddColumn("RAP_WALUTOWE", ReaderHelper.GetByte(reader, "RAP_WALUTOWE"))
                .AddColumn("DOMYSLNY_WAL", ReaderHelper.GetByte(reader, "DOMYSLNY_WAL"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
                .AddColumn("GUID_RODO_RACHUNEK_FIRMY", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_FIRMY"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_RACHUNEK_VAT", ReaderHelper.GetByte(reader, "PP_RACHUNEK_VAT"))
                .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
                .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
                .Insert();

            // Returns the same TableData it was given, now holding one more row.
            return tableData;
        }
    }
}
