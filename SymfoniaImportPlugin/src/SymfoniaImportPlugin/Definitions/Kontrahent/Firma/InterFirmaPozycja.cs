using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the INTERFIRMAPOZYCJA table: per-company setting rows, identified by
    /// ID_POZYCJI, for the current company in SSCOMMON.STCOMPANYDATA.
    /// </summary>
    public class InterFirmaPozycja : ISqlTableDefinition
    {
        public string Name => "INTERFIRMAPOZYCJA";

        /// <summary>
        /// Setting 2 (stock issue rule) is fixed at FIFO: the query reads no issue rule from the
        /// source. Setting 7 (place of issue on invoices) is the company's town, or 'Warszawa' when
        /// it is empty.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                WITH CTE_PARAMETRY_FIRMY AS
                (
                    -- 2 - FIFO_LIFO - Zasada zdejmowania ze stanu magazynowego
                    SELECT CAST(2 AS NUMERIC(18,0)) AS ID_POZYCJI,
                           CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                           CAST('FIFO' AS VARCHAR(200)) AS WARTOSC

                    UNION ALL

                    -- 7 - MiejWystFak/Rach - Miejsce wystawienia na fakturze/rachunku
                    SELECT CAST(7 AS NUMERIC(18,0)) AS ID_POZYCJI,
                           CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                           CAST(ISNULL(NULLIF(LTRIM(RTRIM(CD.CITY)), ''), 'Warszawa') AS VARCHAR(200)) AS WARTOSC
                    FROM SSCOMMON.STCOMPANYDATA AS CD
                    WHERE CD.ID = @FirmaID
                )

                SELECT CAST(ROW_NUMBER() OVER (ORDER BY ID_POZYCJI) AS NUMERIC(18,0)) AS ID,
                       ID_POZYCJI,
                       ID_FIRMY,
                       WARTOSC
                FROM CTE_PARAMETRY_FIRMY;";

        /// <summary>
        /// Appends one setting row per result row.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID", ReaderHelper.GetDecimal(reader, "ID"))
                .AddColumn("ID_POZYCJI", ReaderHelper.GetDecimal(reader, "ID_POZYCJI"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("WARTOSC", ReaderHelper.GetString(reader, "WARTOSC"))
                .Insert();

            return tableData;
        }
    }
}
