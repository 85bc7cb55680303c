using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent
{
    /// <summary>
    /// Import definition for the GRUPA_KONTRAHENTA table. Each element of the
    /// 'GRUPY KONTRAHENTÓW' dictionary gives one group, with no price level or mark-up of its own;
    /// CennikIndywidualny hangs the group prices on these IDs.
    /// </summary>
    public class GrupaKontrahenta : ISqlTableDefinition
    {
        public string Name => "GRUPA_KONTRAHENTA";

        /// <summary>
        /// The title goes into NAZWA (50 characters) and the description, or the title when it is
        /// empty, into OPIS (200 characters).
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS DECIMAL(8,4)) AS NARZUT,
                    CAST(EL.TITLE AS VARCHAR(50)) AS NAZWA,
                    CAST(IIF(ISNULL(EL.DESCRIPTION, '') = '', EL.TITLE, EL.DESCRIPTION) AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM SSCOMMON.STELEMENTS AS EL
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                WHERE ELK.NAME = N'GRUPY KONTRAHENTÓW';";

        /// <summary>
        /// ID_CENY and SEMAFOR are always NULL in the SQL; GetDecimal turns them into null.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_GRUPY", ReaderHelper.GetDecimal(reader, "ID_GRUPY"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("NARZUT", ReaderHelper.GetDecimal(reader, "NARZUT"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
                .Insert();

            return tableData;
        }
    }
}
