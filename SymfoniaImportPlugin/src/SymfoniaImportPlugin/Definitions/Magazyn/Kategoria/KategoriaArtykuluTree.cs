using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Magazyn.Kategoria
{
    /// <summary>
    /// Import definition for the KATEGORIA_ARTYKULU_TREE table: the tree node of the single
    /// category of KATEGORIA_ARTYKULU, one root node (id 1, code "001") in every warehouse.
    /// </summary>
    public class KategoriaArtykuluTree : ISqlTableDefinition
    {
        public string Name => "KATEGORIA_ARTYKULU_TREE";

        /// <summary>
        /// The warehouses are picked as in MAGAZYN and KATEGORIA_ARTYKULU, so every node has its
        /// warehouse and every warehouse its node.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                SELECT
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(EL.ELEMENTID AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(1 AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,
                    CAST('Towary' AS VARCHAR(50)) AS NAZWA,
                    CAST('001' AS VARCHAR(3)) AS KOD_TREE,
                    CAST(0 AS INT) AS POZIOM,
                    CAST(1 AS INT) AS ROZWIN_ZWIN,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_KATEGORIA_TREE
                FROM SSCOMMON.STELEMENTS AS EL
                JOIN SSCOMMON.STELEMENTKINDS AS ELK ON ELK.ELEMENTKINDID = EL.ELEMENTKINDID
                WHERE ELK.NAME = 'MAGAZYNY'
                  AND (
                        @SkipInactiveWarehouses = 0
                        OR EL.ACTIVE = 1
                        OR EXISTS (
                            SELECT 1
                            FROM HM.ZP
                            JOIN HM.ZO ON ZO.ID = ZP.SUPER
                            JOIN HM.TR ON TR.OWNER_ID = ISNULL(ZO.IDDOKKORYG, ZO.ID) AND TR.TYP = 0 AND TR.OWNER_BASE = IIF(ZO.TYP = 203, 46, 45)
                            JOIN HM.OP ON OP.ID_TRANSAKCJI = TR.ID AND OP.OWNER_ID = ZP.ID
                            WHERE ZO.MAGAZYN = EL.ELEMENTID AND ZP.IDPOZKORYG IS NULL
                              AND ((ZO.TYP = 203 AND ZO.SUBTYP IN (104, 87)) OR (ZO.TYP = 1 AND ZO.SUBTYP IN (103, 86)))
                              AND ABS(ZP.ILOSC) - OP.ILOSC_ROZL > 0
                        )
                      );";

        /// <summary>
        /// POZIOM and ROZWIN_ZWIN are INT in the query and are read with GetInt; the ids are
        /// NUMERIC and are read with GetDecimal.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII_TREE", ReaderHelper.GetDecimal(reader, "ID_KATEGORII_TREE"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KOD_TREE", ReaderHelper.GetString(reader, "KOD_TREE"))
                .AddColumn("POZIOM", ReaderHelper.GetInt(reader, "POZIOM"))
                .AddColumn("ROZWIN_ZWIN", ReaderHelper.GetInt(reader, "ROZWIN_ZWIN"))
                .AddColumn("GUID_KATEGORIA_TREE", ReaderHelper.GetGuid(reader, "GUID_KATEGORIA_TREE"))
                .Insert();

            return tableData;
        }
    }
}
