using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Kategoria
{
    /// <summary>
    /// Rebuilds the article group tree of CDN.TwrGrupy (TwG_GIDTyp = -16, parent in TwG_GrONumer)
    /// as KATEGORIA_ARTYKULU_TREE, repeated for every transferred warehouse. ID_KATEGORII_TREE is
    /// TwG_GIDNumer, the number Twr_TwGGIDNumer of an article points to.
    /// </summary>
    public class KategoriaArtykuluTree : ISqlTableDefinition
    {
        public string Name => "KATEGORIA_ARTYKULU_TREE";

        /// <summary>
        /// A group whose parent is not another group is a root at POZIOM 0. NAZWA is the group's
        /// name, or its code when the name is empty, as in KATEGORIA_ARTYKULU. KOD_TREE gives three
        /// digits per level, numbered among the siblings by code: the second child of the first
        /// root is '001002'. The warehouses are the ones MAGAZYN transfers, under the same
        /// $SkipInactiveWarehouses test.
        /// </summary>
        public string SelectSql => @"
                DECLARE @SkipInactiveWarehouses BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveWarehouses') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                WITH CTE_GRUPY AS
                (
                    SELECT 
                        TwG_GIDNumer,
                        TwG_GrONumer,
                        TwG_Kod,
                        CASE WHEN LEN(LTRIM(RTRIM(TwG_Nazwa))) > 0 THEN TwG_Nazwa ELSE TwG_Kod END AS NAZWA
                    FROM CDN.TwrGrupy
                    WHERE TwG_GIDTyp = -16
                ),
                CTE_DRZEWO AS
                (
                    SELECT 
                        g.TwG_GIDNumer,
                        g.NAZWA,
                        CAST(RIGHT('000' + CAST(ROW_NUMBER() OVER (ORDER BY g.TwG_Kod, g.TwG_GIDNumer) AS VARCHAR(3)), 3) AS VARCHAR(30)) AS KOD_TREE,
                        CAST(0 AS INT) AS POZIOM
                    FROM CTE_GRUPY g
                    WHERE NOT EXISTS (SELECT 1 FROM CTE_GRUPY p WHERE p.TwG_GIDNumer = g.TwG_GrONumer AND p.TwG_GIDNumer <> g.TwG_GIDNumer)

                    UNION ALL

                    SELECT 
                        g.TwG_GIDNumer,
                        g.NAZWA,
                        CAST(d.KOD_TREE + RIGHT('000' + CAST(ROW_NUMBER() OVER (PARTITION BY g.TwG_GrONumer ORDER BY g.TwG_Kod, g.TwG_GIDNumer) AS VARCHAR(3)), 3) AS VARCHAR(30)) AS KOD_TREE,
                        CAST(d.POZIOM + 1 AS INT) AS POZIOM
                    FROM CTE_GRUPY g
                    JOIN CTE_DRZEWO d ON d.TwG_GIDNumer = g.TwG_GrONumer
                    WHERE g.TwG_GIDNumer <> g.TwG_GrONumer
                )

                SELECT 
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(Mag_MagId AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(TwG_GIDNumer AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,
                    CAST(NAZWA AS VARCHAR(50)) AS NAZWA,
                    KOD_TREE,
                    POZIOM,
                    CAST(1 AS INT) AS ROZWIN_ZWIN,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_KATEGORIA_TREE
                FROM CTE_DRZEWO
                CROSS JOIN CDN.Magazyny
                WHERE 
                    @SkipInactiveWarehouses = 0
                    OR Mag_Nieaktywny = 0
                    OR EXISTS
                    (
                        SELECT 1
                        FROM CDN.TraNag
                        WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                              AND TrN_Anulowany = 0
                              AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                              AND TrN_MagZrdId = Mag_MagId
                    )
                ORDER BY Mag_MagId, KOD_TREE;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_MAGAZYNU",              reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII_TREE",        reader.GetDecimal("ID_KATEGORII_TREE"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("KOD_TREE",                 reader.GetString("KOD_TREE"))
                .AddColumn("POZIOM",                   reader.GetInt("POZIOM"))
                .AddColumn("ROZWIN_ZWIN",              reader.GetInt("ROZWIN_ZWIN"))
                .AddColumn("GUID_KATEGORIA_TREE",      reader.GetGuid("GUID_KATEGORIA_TREE"))
                .Insert();

            return tableData;
        }
    }
}
