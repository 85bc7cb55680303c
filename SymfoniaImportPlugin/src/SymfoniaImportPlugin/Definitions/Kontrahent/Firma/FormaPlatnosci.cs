using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the FORMA_PLATNOSCI table. It copies the payment forms of HM.FP one
    /// to one, with ID_FIRMY and ID_PLATNIKA fixed at 0 as for forms shared by every company.
    /// </summary>
    public class FormaPlatnosci : ISqlTableDefinition
    {
        public string Name => "FORMA_PLATNOSCI";

        /// <summary>
        /// The form's term fills both receivable and payable days, and a NULL term gives 0. KOD is
        /// the name cut to 3 characters, so names sharing their first 3 letters get the same code.
        /// AKTYWNA follows the form's active flag.
        /// </summary>
        public string SelectSql =>
            @"
                SELECT
                    CAST(FP.ID AS NUMERIC(18,0)) AS ID_FORMY,
                    CAST(FP.NAZWA AS VARCHAR(50)) AS NAZWA,
                    CAST(0 AS TINYINT) AS SYSTEMOWY,
                    CAST(ISNULL(FP.TERMIN, 0) AS INT) AS DNI_NALEZNOSCI,
                    CAST(ISNULL(FP.TERMIN, 0) AS INT) AS DNI_ZOBOWIAZAN,
                    CAST(0 AS TINYINT) AS GEN_AUTO_ROZLICZ,
                    CAST(0 AS TINYINT) AS WLICZAJ_DO_LIMITU,
                    CAST(0 AS TINYINT) AS TERMINAL,
                    CAST(FP.NAZWA AS VARCHAR(3)) AS KOD,
                    CAST(0 AS TINYINT) AS PROSTY_DETAL,
                    CAST('' AS VARCHAR(20)) AS LINKI_PLATNOSCI,
                    CAST(0 AS TINYINT) AS MA_NR_TRANSAKCJI,
                    CAST(IIF(FP.AKTYWNY = 0, 0, 1) AS TINYINT) AS AKTYWNA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_PLATNIKA
                FROM HM.FP AS FP;";

        /// <summary>
        /// Appends one row per source payment form. The names read must match the SelectSql
        /// aliases.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_FORMY", ReaderHelper.GetDecimal(reader, "ID_FORMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("SYSTEMOWY", ReaderHelper.GetByte(reader, "SYSTEMOWY"))
                .AddColumn("DNI_NALEZNOSCI", ReaderHelper.GetInt(reader, "DNI_NALEZNOSCI"))
                .AddColumn("DNI_ZOBOWIAZAN", ReaderHelper.GetInt(reader, "DNI_ZOBOWIAZAN"))
                .AddColumn("GEN_AUTO_ROZLICZ", ReaderHelper.GetByte(reader, "GEN_AUTO_ROZLICZ"))
                .AddColumn("WLICZAJ_DO_LIMITU", ReaderHelper.GetByte(reader, "WLICZAJ_DO_LIMITU"))
                .AddColumn("TERMINAL", ReaderHelper.GetByte(reader, "TERMINAL"))
                .AddColumn("KOD", ReaderHelper.GetString(reader, "KOD"))
                .AddColumn("PROSTY_DETAL", ReaderHelper.GetByte(reader, "PROSTY_DETAL"))
                .AddColumn("LINKI_PLATNOSCI", ReaderHelper.GetString(reader, "LINKI_PLATNOSCI"))
                .AddColumn("MA_NR_TRANSAKCJI", ReaderHelper.GetByte(reader, "MA_NR_TRANSAKCJI"))
                .AddColumn("AKTYWNA", ReaderHelper.GetByte(reader, "AKTYWNA"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_PLATNIKA", ReaderHelper.GetDecimal(reader, "ID_PLATNIKA"))
                .Insert();

            return tableData;
        }
    }
}
