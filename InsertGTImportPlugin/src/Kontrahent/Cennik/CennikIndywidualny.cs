using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Cennik;

/// <summary>
/// A contractor group's individual prices: what the group's contractors last paid for each article.
/// </summary>
public class CennikIndywidualny : ISqlTableDefinition
{
    public string Name => "CENNIK_INDYWIDUALNY";

    /// <summary>
    /// The last sale price of each article per contractor group, from the lines of sales invoices and
    /// receipts (dok_Typ 2, 21) taken newest first: the net and gross price of that line and its
    /// discount.
    /// </summary>
    public string SelectSql => @"
                WITH CENY AS
                (
                    SELECT kh_IdGrupa AS KLUCZ, ob_TowId, ob_Id, ob_CenaNetto, ob_CenaBrutto, ob_Rabat,
                        ROW_NUMBER() OVER (PARTITION BY kh_IdGrupa, ob_TowId ORDER BY dok_DataWyst DESC, ob_Id DESC) AS RN
                    FROM dbo.dok__Dokument
                    JOIN dbo.dok_Pozycja ON dok_Id = ob_DokHanId
                    JOIN dbo.kh__Kontrahent ON kh_Id = dok_OdbiorcaId
                    WHERE dok_Typ IN (2, 21)
                        AND kh_IdGrupa IS NOT NULL
                )
                SELECT
                    CAST(KLUCZ AS NUMERIC(18,0)) AS ID_GRUPY,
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
                    CAST(ob_Id AS NUMERIC(18,0)) AS ID_CENNIK_INDYWIDUALNY
                FROM CENY
                JOIN dbo.tw__Towar ON tw_Id = ob_TowId
                WHERE RN = 1;";

    /// <summary>
    /// Builds one CENNIK_INDYWIDUALNY row. ID_GRUPY, ID_ARTYKULU and ID_CENY are read as decimals.
    /// TRYB and SPRZEDAZ_ZAKUP are read as bytes, so the query casts them to TINYINT.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
         .AddColumn("ID_GRUPY", ReaderHelper.GetDecimal(reader, "ID_GRUPY"))
         .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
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
         .AddColumn("ID_CENNIK_INDYWIDUALNY", ReaderHelper.GetDecimal(reader, "ID_CENNIK_INDYWIDUALNY"))
         .Insert();

        return tableData;
    }
}
