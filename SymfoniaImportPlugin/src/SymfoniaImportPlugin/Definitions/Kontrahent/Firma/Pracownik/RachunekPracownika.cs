using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma.Pracownik
{
    /// <summary>
    /// Import definition for the RACHUNEK_PRACOWNIKA table. An employee in HM.PR holds one account
    /// number, so each employee with a number gives one account row under the employee's own ID,
    /// the ID that Pracownik puts in ID_RACHUNKU.
    /// </summary>
    public class RachunekPracownika : ISqlTableDefinition
    {
        public string Name => "RACHUNEK_PRACOWNIKA";

        /// <summary>
        /// NR is the number without 'PL', hyphens and spaces. If it still starts with two letters
        /// (a foreign IBAN), characters 3-4 are LK and the number starts at character 5; otherwise
        /// the first two characters are LK. The owner is the employee's first name and surname.
        /// </summary>
        public string SelectSql =>
            @"
                WITH R AS
                (
                    SELECT PR.ID, PR.IMIE, PR.NAZWISKO, PR.BANK,
                           REPLACE(REPLACE(REPLACE(PR.NRRACHUNKU, 'PL', ''), '-', ''), ' ', '') AS NR
                    FROM HM.PR AS PR
                    WHERE ISNULL(PR.NRRACHUNKU, '') <> ''
                )

                SELECT
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(R.ID AS NUMERIC(18,0)) AS ID_PRACOWNIKA,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 5, LEN(R.NR)), SUBSTRING(R.NR, 3, LEN(R.NR))) AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(IIF(R.NR LIKE '[A-Z][A-Z]%', SUBSTRING(R.NR, 3, 2), LEFT(R.NR, 2)) AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(LTRIM(RTRIM(CONCAT(R.IMIE, ' ', R.NAZWISKO))) AS VARCHAR(100)) AS WLASCICIEL_RACHUNKU,
                    CAST(ISNULL(R.BANK, '') AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_PRACOWNIKA,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(IIF(R.NR LIKE '[0-9][0-9]%' AND LEN(R.NR) = 26, 1, 0) AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM R;";

        /// <summary>
        /// Column names and reader types must match the aliases and CAST types in SelectSql.
        /// GetGuid gives a new GUID for the NULL GUID_RODO_RACHUNEK_PRACOWNIKA.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_PRACOWNIKA", ReaderHelper.GetDecimal(reader, "ID_PRACOWNIKA"))
                .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
                .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
                .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
                .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("WLASCICIEL_RACHUNKU", ReaderHelper.GetString(reader, "WLASCICIEL_RACHUNKU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("GUID_RODO_RACHUNEK_PRACOWNIKA", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_PRACOWNIKA"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
                .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
                .Insert();

            return tableData;
        }
    }
}
