/*
 * Defines the import of warehouses: each row of dbo.sl_Magazyn becomes one MAGAZYN record tied to
 * the company id read from dbo.pd__Podmiot. The SQL batch first stores that id in a variable. It
 * then carries over the warehouse id, name, symbol and description, and fills every other column
 * with a fixed NULL, empty string or zero. MapRow reads the aliased columns back from the reader
 * one by one and inserts them as a row of the supplied TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;

namespace InsertGTImportPlugin.Definitions.Magazyn;

/// <summary>
/// Warehouse definition whose ID_MAGAZYNU values are the same mag_Id values that the category
/// definitions cross join against, so the warehouse ids match across these imports.
/// </summary>
public class Magazyn : ISqlTableDefinition
{
    public string Name => "MAGAZYN";
    /// <summary>
    /// The company id comes from dbo.pd__Podmiot with no filter. If that table is empty, every
    /// ID_FIRMY is NULL; if it has several rows, the variable takes one of their values. Text
    /// columns are cast to fixed widths, so a longer mag_Nazwa, mag_Symbol or mag_Opis is cut to
    /// 50, 10 or 200 characters. STAN_MAGAZYNU is always 'Praca', and the mask columns are empty
    /// strings, unlike the category masks built from group names.
    /// </summary>
    public string SelectSql => @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT
                    CAST(mag_Id AS NUMERIC(18,0)) AS ID_MAGAZYNU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(mag_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(mag_Symbol AS VARCHAR(10)) AS SYMBOL,
                    CAST(NULL AS VARCHAR(100)) AS LOKALIZACJA,
                    CAST(mag_Opis AS VARCHAR(200)) AS OPIS,
                    CAST('Praca' AS VARCHAR(10)) AS STAN_MAGAZYNU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_MAGAZYNU,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_OPAKOWAN,
                    CAST(NULL AS VARCHAR(70)) AS KONTO_FK_TOWWDRODZE,
                    CAST(NULL AS VARCHAR(500)) AS NAGLOWEK,
                    CAST(NULL AS VARCHAR(50)) AS MIEJSCE_WYSTAWIENIA,
                    CAST('' AS VARCHAR(20)) AS WYROZNIK_SYNCHRONIZACJI,
                    CAST(0 AS NUMERIC(18,0)) AS ID_RACHUNKU,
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
                    CAST(0 AS TINYINT) AS REMANENT_CZASTKOWY,
                    CAST(0 AS TINYINT) AS WSPOLNA_NUM_INDEKSOW,
                    CAST('' AS VARCHAR(30)) AS MASKA_I_KATALOG,
                    CAST('' AS VARCHAR(30)) AS MASKA_I_HANDL,
                    CAST(0 AS TINYINT) AS WZORZEC_KAT_ART_TREE,
                    CAST(0 AS TINYINT) AS NIEAKTYWNY,
                    CAST(0 AS TINYINT) AS KOSZTOWY
                FROM 
                    dbo.sl_Magazyn";

    /// <summary>
    /// Each name passed to ReaderHelper must match an alias in SelectSql, and each getter follows
    /// the cast type: NUMERIC(18,0) columns are read as decimal and TINYINT flags as byte. The
    /// TableData passed in is returned after the new row is inserted.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
            .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
            .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("SYMBOL", ReaderHelper.GetString(reader, "SYMBOL"))
            .AddColumn("LOKALIZACJA", ReaderHelper.GetString(reader, "LOKALIZACJA"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .AddColumn("STAN_MAGAZYNU", ReaderHelper.GetString(reader, "STAN_MAGAZYNU"))
            .AddColumn("KONTO_FK_MAGAZYNU", ReaderHelper.GetString(reader, "KONTO_FK_MAGAZYNU"))
            .AddColumn("KONTO_FK_OPAKOWAN", ReaderHelper.GetString(reader, "KONTO_FK_OPAKOWAN"))
            .AddColumn("KONTO_FK_TOWWDRODZE", ReaderHelper.GetString(reader, "KONTO_FK_TOWWDRODZE"))
            .AddColumn("NAGLOWEK", ReaderHelper.GetString(reader, "NAGLOWEK"))
            .AddColumn("MIEJSCE_WYSTAWIENIA", ReaderHelper.GetString(reader, "MIEJSCE_WYSTAWIENIA"))
            .AddColumn("WYROZNIK_SYNCHRONIZACJI", ReaderHelper.GetString(reader, "WYROZNIK_SYNCHRONIZACJI"))
            .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))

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
            .AddColumn("REMANENT_CZASTKOWY", ReaderHelper.GetByte(reader, "REMANENT_CZASTKOWY"))
            .AddColumn("WSPOLNA_NUM_INDEKSOW", ReaderHelper.GetByte(reader, "WSPOLNA_NUM_INDEKSOW"))
            .AddColumn("MASKA_I_KATALOG", ReaderHelper.GetString(reader, "MASKA_I_KATALOG"))
            .AddColumn("MASKA_I_HANDL", ReaderHelper.GetString(reader, "MASKA_I_HANDL"))
            .AddColumn("WZORZEC_KAT_ART_TREE", ReaderHelper.GetByte(reader, "WZORZEC_KAT_ART_TREE"))
            .AddColumn("NIEAKTYWNY", ReaderHelper.GetByte(reader, "NIEAKTYWNY"))
            .AddColumn("KOSZTOWY", ReaderHelper.GetByte(reader, "KOSZTOWY"))
        .Insert();

        return tableData;
    }
}
