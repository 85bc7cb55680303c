using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Maps the payment forms of CDN.FormyPlatnosci one to one into FORMA_PLATNOSCI, with ID_FIRMY
    /// and ID_PLATNIKA fixed at 0.
    /// </summary>
    public class FormaPlatnosci : ISqlTableDefinition
    {
        public string Name => "FORMA_PLATNOSCI";

        /// <summary>
        /// FPl_Termin fills both the receivable and the payable days. KOD is the name cut to 3
        /// characters, so names sharing their first 3 letters get the same code. AKTYWNA is the
        /// inverse of FPl_NieAktywny.
        /// </summary>
        public string SelectSql => $@"
                SELECT
                    CAST(FPl_FPlId AS NUMERIC(18,0)) AS ID_FORMY,
                    CAST(FPl_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(0 AS TINYINT) AS SYSTEMOWY,
                    CAST(ISNULL(FPl_Termin, 0) AS INT) AS DNI_NALEZNOSCI,
                    CAST(ISNULL(FPl_Termin, 0) AS INT) AS DNI_ZOBOWIAZAN,
                    CAST(0 AS TINYINT) AS GEN_AUTO_ROZLICZ,
                    CAST(0 AS TINYINT) AS WLICZAJ_DO_LIMITU,
                    CAST(ISNULL(FPl_TerminalPlatniczy, 0) AS TINYINT) AS TERMINAL,
                    CAST(FPl_Nazwa AS VARCHAR(3)) AS KOD,
                    CAST(0 AS TINYINT) AS PROSTY_DETAL,
                    CAST('' AS VARCHAR(20)) AS LINKI_PLATNOSCI,
                    CAST(0 AS TINYINT) AS MA_NR_TRANSAKCJI,
                    CAST(IIF(FPl_NieAktywny = 1, 0, 1) AS TINYINT) AS AKTYWNA,
                    CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_PLATNIKA
                FROM 
                    CDN.FormyPlatnosci;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_FORMY",                 reader.GetDecimal("ID_FORMY"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("SYSTEMOWY",                reader.GetByte("SYSTEMOWY"))
                .AddColumn("DNI_NALEZNOSCI",           reader.GetInt("DNI_NALEZNOSCI"))
                .AddColumn("DNI_ZOBOWIAZAN",           reader.GetInt("DNI_ZOBOWIAZAN"))
                .AddColumn("GEN_AUTO_ROZLICZ",         reader.GetByte("GEN_AUTO_ROZLICZ"))
                .AddColumn("WLICZAJ_DO_LIMITU",        reader.GetByte("WLICZAJ_DO_LIMITU"))
                .AddColumn("TERMINAL",                 reader.GetByte("TERMINAL"))
                .AddColumn("KOD",                      reader.GetString("KOD"))
                .AddColumn("PROSTY_DETAL",             reader.GetByte("PROSTY_DETAL"))
                .AddColumn("LINKI_PLATNOSCI",          reader.GetString("LINKI_PLATNOSCI"))
                .AddColumn("MA_NR_TRANSAKCJI",         reader.GetByte("MA_NR_TRANSAKCJI"))
                .AddColumn("AKTYWNA",                  reader.GetByte("AKTYWNA"))
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_PLATNIKA",              reader.GetDecimal("ID_PLATNIKA"))
                .Insert();

            return tableData;
        }
    }
}
