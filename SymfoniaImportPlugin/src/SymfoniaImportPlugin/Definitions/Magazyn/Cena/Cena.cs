using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Cena
{
    /// <summary>
    /// Import definition for the CENA table: one price level for every price kind that appears in
    /// the article prices (HM.TC), so that each CENA_ARTYKULU row finds its level.
    /// </summary>
    public class Cena : ISqlTableDefinition
    {
        public string Name => "CENA";

        /// <summary>
        /// The price kind number is both the id and the order of the level. The source keeps no
        /// name for it that this query reads, so the level is named after its number.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(TC.RODZAJ AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(CONCAT('Cena ', TC.RODZAJ) AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS VARCHAR(100)) AS OPIS,
                    CAST(1 AS TINYINT) AS DLA_WSZYSTKICH,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(2 AS INT) AS ZAOKR_CENY_ZAL,
                    CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                    CAST(0 AS NUMERIC(18,0)) AS ID_CENY_ZAL,
                    CAST(0 AS DECIMAL(8,4)) AS PROCENT_CENY_ZAL,
                    CAST(TC.RODZAJ AS NUMERIC(18,0)) AS KOLEJNOSC,
                    CAST(0 AS TINYINT) AS RODZAJ_ZAL,
                    CAST(0 AS DECIMAL(14,4)) AS KWOTA_CENY_ZAL
                FROM (SELECT DISTINCT RODZAJ FROM HM.TC) AS TC
                ORDER BY TC.RODZAJ;";

        /// <summary>
        /// Column names passed to the reader must match the aliases in SelectSql exactly: NUMERIC
        /// and DECIMAL are read as decimal, TINYINT as byte and INT as int.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("DLA_WSZYSTKICH", ReaderHelper.GetByte(reader, "DLA_WSZYSTKICH"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("ZAOKR_CENY_ZAL", ReaderHelper.GetInt(reader, "ZAOKR_CENY_ZAL"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetByte(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("ID_CENY_ZAL", ReaderHelper.GetDecimal(reader, "ID_CENY_ZAL"))
                .AddColumn("PROCENT_CENY_ZAL", ReaderHelper.GetDecimal(reader, "PROCENT_CENY_ZAL"))
                .AddColumn("KOLEJNOSC", ReaderHelper.GetDecimal(reader, "KOLEJNOSC"))
                .AddColumn("RODZAJ_ZAL", ReaderHelper.GetByte(reader, "RODZAJ_ZAL"))
                .AddColumn("KWOTA_CENY_ZAL", ReaderHelper.GetDecimal(reader, "KWOTA_CENY_ZAL"))
                .Insert();

            return tableData;
        }
    }
}
