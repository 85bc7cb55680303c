using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the KLASYFIKACJA_KONTRAHENTA table. Each element of the
    /// 'GRUPY KONTRAHENTÓW' dictionary gives one classification, with no account link and never
    /// marked as the default; Kontrahent points at it through the contractor's group.
    /// </summary>
    public class KlasyfikacjaKontrahenta : ISqlTableDefinition
    {
        public string Name => "KLASYFIKACJA_KONTRAHENTA";

        /// <summary>
        /// The element's title is its short name and the description, when filled, its full name.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_KLASYFIKACJI,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(EL.TITLE AS VARCHAR(50)) AS NAZWA,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK,
                    CAST(NULL AS TINYINT) AS ANALITYKA_KONTRAHENTA,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM SSCOMMON.STELEMENTS AS EL
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                WHERE ELK.NAME = N'GRUPY KONTRAHENTÓW';";

        /// <summary>
        /// The column names here must match the aliases in SelectSql exactly, because the reader
        /// looks each one up by name.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_KLASYFIKACJI", ReaderHelper.GetDecimal(reader, "ID_KLASYFIKACJI"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("KONTO_FK", ReaderHelper.GetString(reader, "KONTO_FK"))
                .AddColumn("ANALITYKA_KONTRAHENTA", ReaderHelper.GetByte(reader, "ANALITYKA_KONTRAHENTA"))
                .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
