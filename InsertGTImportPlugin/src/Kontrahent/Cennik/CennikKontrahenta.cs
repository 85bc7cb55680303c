using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Cennik;

/// <summary>
/// A contractor's own prices: what the contractor last paid for each article.
/// </summary>
public class CennikKontrahenta : ISqlTableDefinition
{
    public string Name => "CENNIK_KONTRAHENTA";

    /// <summary>
    /// The last sale price of each article per contractor, from the lines of sales invoices and
    /// receipts (dok_Typ 2, 21) taken newest first: the net and gross price of that line and its
    /// discount.
    /// </summary>
    public string SelectSql => @"
                WITH CENY AS
                (
                    SELECT dok_OdbiorcaId AS KLUCZ, ob_TowId, ob_Id, ob_CenaNetto, ob_CenaBrutto, ob_Rabat,
                        ROW_NUMBER() OVER (PARTITION BY dok_OdbiorcaId, ob_TowId ORDER BY dok_DataWyst DESC, ob_Id DESC) AS RN
                    FROM dbo.dok__Dokument
                    JOIN dbo.dok_Pozycja ON dok_Id = ob_DokHanId
                    WHERE dok_Typ IN (2, 21)
                )
                SELECT
                    CAST(KLUCZ AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(ob_TowId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(1 AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(tw_Symbol AS VARCHAR(20)) AS INDEKS,
                    CAST(tw_Nazwa AS VARCHAR(230)) AS NAZWA_ARTYKULU,
                    CAST(NULL AS VARCHAR(500)) AS UWAGI,
                    CAST(0 AS TINYINT) AS TRYB,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WAL,
                    CAST(ob_CenaNetto AS DECIMAL(18,4)) AS CENA_NETTO,
                    CAST(ob_CenaBrutto AS DECIMAL(18,4)) AS CENA_BRUTTO,
                    CAST(ISNULL(ob_Rabat, 0) AS DECIMAL(8,4)) AS UPUST,
                    CAST(0 AS TINYINT) AS SPRZEDAZ_ZAKUP,
                    CAST(ob_Id AS NUMERIC(18,0)) AS ID_CENNIK_KONTRAHENTA
                FROM CENY
                JOIN dbo.tw__Towar ON tw_Id = ob_TowId
                WHERE RN = 1;";

    /// <summary>
    /// Builds one CENNIK_KONTRAHENTA row. ID columns and prices are read as decimals. TRYB and
    /// SPRZEDAZ_ZAKUP are read as bytes, so the query casts them to TINYINT.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
         .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
         .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
         .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
         .AddColumn("INDEKS", ReaderHelper.GetString(reader, "INDEKS"))
         .AddColumn("NAZWA_ARTYKULU", ReaderHelper.GetString(reader, "NAZWA_ARTYKULU"))
         .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
         .AddColumn("TRYB", ReaderHelper.GetByte(reader, "TRYB"))
         .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
         .AddColumn("CENA_NETTO", ReaderHelper.GetDecimal(reader, "CENA_NETTO"))
         .AddColumn("CENA_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO"))
         .AddColumn("UPUST", ReaderHelper.GetDecimal(reader, "UPUST"))
         .AddColumn("SPRZEDAZ_ZAKUP", ReaderHelper.GetByte(reader, "SPRZEDAZ_ZAKUP"))
         .AddColumn("ID_CENNIK_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_CENNIK_KONTRAHENTA"))
         .Insert();

        return tableData;
    }
}
