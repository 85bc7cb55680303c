using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Urzedy
{
    /// <summary>
    /// Import definition for the RACHUNEK_URZEDU table. An office in HM.UR holds one account
    /// number, so each office with a number gives one account row under the office's own ID.
    /// </summary>
    public class RachunekUrzedu : ISqlTableDefinition
    {
        public string Name => "RACHUNEK_URZEDU";

        /// <summary>
        /// NR is the number without 'PL', hyphens and spaces, and only numbers that then start
        /// with two digits are read: LK is those two digits and the rest is NUMER_RACHUNKU. The
        /// currency is PLN, as for every tax or social-insurance account.
        /// </summary>
        public string SelectSql =>
            @"
                WITH R AS
                (
                    SELECT UR.ID, REPLACE(REPLACE(REPLACE(UR.NRRACHUNKU, 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM HM.UR AS UR
                    WHERE ISNULL(UR.NRRACHUNKU, '') <> ''
                )

                SELECT
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_URZEDU,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(SUBSTRING(R.NR, 3, LEN(R.NR)) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(R.NR AS VARCHAR(50)) AS NAZWA,
                    CAST(LEFT(R.NR, 2) AS VARCHAR(2)) AS LK,
                    CAST(IIF(LEN(R.NR) = 26, 1, 0) AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM R
                WHERE R.NR LIKE '[0-9][0-9]%';";

        /// <summary>
        /// Builds one export row from the named columns.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_URZEDU", ReaderHelper.GetDecimal(reader, "ID_URZEDU"))
                .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
                .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
                .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
                .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
                .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
                .Insert();

            return tableData;
        }
    }
}
