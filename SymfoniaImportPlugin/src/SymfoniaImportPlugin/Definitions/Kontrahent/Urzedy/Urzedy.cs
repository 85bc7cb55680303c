using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Urzedy
{
    /// <summary>
    /// Import definition for the URZEDY table. It copies the offices register HM.UR, one row per
    /// office with its address on the office row itself.
    /// </summary>
    public class Urzedy : ISqlTableDefinition
    {
        public string Name => "URZEDY";

        /// <summary>
        /// An office whose name mentions ZUS or Zakład Ubezpieczeń Społecznych becomes 'ZUS', any
        /// other 'US'. The account number goes to BANK_KONTO as written; the account rows themselves
        /// come from RachunekUrzedu, so the ID_RACHUNKU columns stay NULL.
        /// </summary>
        public string SelectSql =>
            @"
                SELECT
                    CAST(UR.ID AS NUMERIC(18,0)) AS ID_URZEDU,
                    CAST(UR.NAZWA AS VARCHAR(60)) AS NAZWA,
                    CAST(UR.KODPOCZ AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(UR.MIEJSCOWOSC AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(UR.ULICA AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(UR.TELEFON AS VARCHAR(50)) AS TELEFON,
                    CAST(UR.EMAIL AS VARCHAR(50)) AS E_MAIL,
                    CAST(IIF(UR.NAZWA LIKE '%ZUS%' OR UR.NAZWA LIKE N'%Zakład Ubezpieczeń Społecznych%', 'ZUS', 'US') AS CHAR(3)) AS TYP_URZEDU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_PD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_VAT,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(5)) AS DOS_KOD,
                    CAST(UR.NAZWA AS VARCHAR(100)) AS BANK_NAZWA,
                    CAST(UR.NRRACHUNKU AS VARCHAR(100)) AS BANK_KONTO,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_WN,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_MA,
                    CAST(UR.KOD AS VARCHAR(10)) AS KOD_US
                FROM HM.UR AS UR;";

        /// <summary>
        /// Copies one reader row into a new TableData row. Column names must match the aliases in
        /// SelectSql exactly.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_URZEDU", ReaderHelper.GetDecimal(reader, "ID_URZEDU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
                .AddColumn("TELEFON", ReaderHelper.GetString(reader, "TELEFON"))
                .AddColumn("E_MAIL", ReaderHelper.GetString(reader, "E_MAIL"))
                .AddColumn("TYP_URZEDU", ReaderHelper.GetString(reader, "TYP_URZEDU"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_RACHUNKU_PD", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU_PD"))
                .AddColumn("ID_RACHUNKU_VAT", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU_VAT"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("DOS_KOD", ReaderHelper.GetString(reader, "DOS_KOD"))
                .AddColumn("BANK_NAZWA", ReaderHelper.GetString(reader, "BANK_NAZWA"))
                .AddColumn("BANK_KONTO", ReaderHelper.GetString(reader, "BANK_KONTO"))
                .AddColumn("KONTO_WN", ReaderHelper.GetString(reader, "KONTO_WN"))
                .AddColumn("KONTO_MA", ReaderHelper.GetString(reader, "KONTO_MA"))
                .AddColumn("KOD_US", ReaderHelper.GetString(reader, "KOD_US"))
                .Insert();

            return tableData;
        }
    }
}
