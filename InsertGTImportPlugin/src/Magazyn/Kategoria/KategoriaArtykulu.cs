/*
 * Builds two import definitions that read goods groups from sl_GrupaTw and produce one row for
 * every pairing of a group with a warehouse. One definition shapes each row as a flat category
 * record, the other as a one-level category tree. Each class pairs a SQL query with a MapRow
 * method. The query fixes column names, types and defaults, and MapRow copies those same aliased
 * columns from the current reader row into a new TableData row. The classes share no state; they
 * line up because both use grt_Id as the category id and cross join the same warehouse table.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;


namespace InsertGTImportPlugin.Definitions.Magazyn.Kategoria;

/// <summary>
/// Flat category definition: every group is repeated for every warehouse, and most columns hold
/// fixed defaults rather than source data.
/// </summary>
public class KategoriaArtykulu : ISqlTableDefinition
{
    public string Name => "KATEGORIA_ARTYKULU";
    /// <summary>
    /// Each mask is the first three upper-cased characters of the group name followed by six '#',
    /// so a group named 'Napoje' gives 'NAP######'; a shorter name gives a shorter prefix. NEWID()
    /// is evaluated per output row, so one group gets a different GUID in each warehouse. With no
    /// warehouses the cross join returns no rows.
    /// </summary>
    public string SelectSql =>
        @"
                SELECT
                    CAST(grt_Id AS NUMERIC(18,0)) AS ID_KATEGORII,    
                    CAST(mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(0 AS CHAR(3)) AS KOD_VAT,
                    CAST(CASE WHEN LEN(LTRIM(RTRIM(grt_Nazwa)))>0 THEN grt_Nazwa ELSE grt_Nazwa END AS VARCHAR(50)) AS NAZWA,
                    CAST(NULL AS INT) AS NUMER_DZIALU,
                    CAST(LEFT(UPPER(grt_Nazwa),3) + '######' AS VARCHAR(30)) AS MASKA_I_KATALOG,
                    CAST(LEFT(UPPER(grt_Nazwa),3) + '######' AS VARCHAR(30)) AS MASKA_I_HANDL,
                    CAST(0 AS NUMERIC(18,0)) AS ID_DOMYSLNEJ_CENY,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_KATEGORII,
                    CAST(0 AS CHAR(3)) AS KOD_VAT_ZAK,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_KATEGORIA,
                    CAST(NULL AS VARCHAR(100)) AS POLE1,
                    CAST(NULL AS VARCHAR(100)) AS POLE2,
                    CAST(NULL AS VARCHAR(100)) AS POLE3,
                    CAST(NULL AS VARCHAR(100)) AS POLE4,
                    CAST(NULL AS VARCHAR(100)) AS POLE5,
                    CAST(NULL AS VARCHAR(100)) AS POLE6,
                    CAST(NULL AS VARCHAR(100)) AS POLE7,
                    CAST(NULL AS VARCHAR(100)) AS POLE8,
                    CAST(NULL AS VARCHAR(100)) AS POLE9,
                    CAST(NULL AS VARCHAR(100)) AS POLE10,
                    CAST(0 AS TINYINT) AS DOMYSLNA,
                    CAST('' AS VARCHAR(255)) AS DOMYSLNY_KOD_JPK
                FROM dbo.sl_GrupaTw
                CROSS JOIN dbo.sl_Magazyn";
    /// <summary>
    /// Runs once per reader row. Each name passed to ReaderHelper must equal an alias in SelectSql,
    /// and each getter follows the SQL cast: NUMERIC to decimal, TINYINT to byte, INT to int. It
    /// returns the same TableData it received, after inserting the new row.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
            .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
            .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
            .AddColumn("KOD_VAT", ReaderHelper.GetString(reader, "KOD_VAT"))                
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("NUMER_DZIALU", ReaderHelper.GetInt(reader, "NUMER_DZIALU"))
            .AddColumn("MASKA_I_KATALOG", ReaderHelper.GetString(reader, "MASKA_I_KATALOG"))
            .AddColumn("MASKA_I_HANDL", ReaderHelper.GetString(reader, "MASKA_I_HANDL"))
            .AddColumn("ID_DOMYSLNEJ_CENY", ReaderHelper.GetDecimal(reader, "ID_DOMYSLNEJ_CENY"))
            .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
            .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
            .AddColumn("KONTO_FK_KATEGORII", ReaderHelper.GetString(reader, "KONTO_FK_KATEGORII"))
            .AddColumn("KOD_VAT_ZAK", ReaderHelper.GetString(reader, "KOD_VAT_ZAK"))
            .AddColumn("GUID_KATEGORIA", ReaderHelper.GetGuid(reader, "GUID_KATEGORIA"))
            .AddColumn("POLE1", ReaderHelper.GetString(reader, "POLE1"))
            .AddColumn("POLE2", ReaderHelper.GetString(reader, "POLE2"))
            .AddColumn("POLE3", ReaderHelper.GetString(reader, "POLE3"))
            .AddColumn("POLE4", ReaderHelper.GetString(reader, "POLE4"))
            .AddColumn("POLE5", ReaderHelper.GetString(reader, "POLE5"))
            .AddColumn("POLE6", ReaderHelper.GetString(reader, "POLE6"))
            .AddColumn("POLE7", ReaderHelper.GetString(reader, "POLE7"))
            .AddColumn("POLE8", ReaderHelper.GetString(reader, "POLE8"))
            .AddColumn("POLE9", ReaderHelper.GetString(reader, "POLE9"))
            .AddColumn("POLE10", ReaderHelper.GetString(reader, "POLE10"))
            .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
            .AddColumn("DOMYSLNY_KOD_JPK", ReaderHelper.GetString(reader, "DOMYSLNY_KOD_JPK"))
        .Insert();

        return tableData;
    }
}



/// <summary>
/// Category tree definition: each group becomes a top-level node (POZIOM 0) under every warehouse,
/// tagged with the company id.
/// </summary>
public class KategoriaArtykuluTree : ISqlTableDefinition
{
    public string Name => "KATEGORIA_ARTYKULU_TREE";
    /// <summary>
    /// The company id is assigned from dbo.pd__Podmiot with no filter, so it stays NULL if that
    /// table is empty; if the table has several rows, it takes one of their values. The semicolon
    /// after that SELECT is required because a WITH clause must follow a terminated statement.
    /// ROW_NUMBER runs in the CTE before the cross join, so a group keeps the same KOD_TREE in
    /// every warehouse: RN 7 becomes '0007', and RIGHT keeps '007'.
    /// </summary>
    public string SelectSql => @"                   
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id 
                FROM dbo.pd__Podmiot;

                WITH CTE_KATEGORIE AS
                (
                    SELECT
                        grt_Id,
                        grt_Nazwa,
                        ROW_NUMBER() OVER (ORDER BY grt_Id) AS RN
                    FROM dbo.sl_GrupaTw
                )

                SELECT 
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(mag.mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,   
                    CAST(k.grt_Id AS NUMERIC(18,0)) AS ID_KATEGORII_TREE,    
                    CAST(k.grt_Nazwa AS VARCHAR(50)) AS NAZWA,
                    RIGHT('000' + CAST(k.RN AS VARCHAR(3)), 3) AS KOD_TREE,
                    CAST(0 AS INT) AS POZIOM,
                    CAST(1 AS INT) AS ROZWIN_ZWIN,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_KATEGORIA_TREE
                FROM CTE_KATEGORIE k
                CROSS JOIN dbo.sl_Magazyn mag;";


    /// <summary>
    /// Copies the eight tree columns by their SelectSql aliases into a new row and returns the same
    /// TableData after inserting it.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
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
