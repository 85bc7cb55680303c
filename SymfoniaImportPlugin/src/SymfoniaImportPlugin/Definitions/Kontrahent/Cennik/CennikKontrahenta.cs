using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Cennik
{
    /// <summary>
    /// Import definition for the CENNIK_KONTRAHENTA table: the special sale prices and discounts
    /// that HM.UP gives one contractor (IDKH) on one article (IDTW).
    /// </summary>
    public class CennikKontrahenta : ISqlTableDefinition
    {
        public string Name => "CENNIK_KONTRAHENTA";

        /// <summary>
        /// The target allows one price per article, contractor and direction, so of several rows
        /// for the same pair only the newest (highest ID) is kept. The prices hang on the first
        /// price level of HM.TC, the one Cena gives the lowest ID. The gross price adds the
        /// article's sale VAT rate, and a rate that is not a number (e.g. zw) adds nothing. The
        /// export joins the rows to the transferred contractors and articles, so rows of skipped
        /// ones drop out there.
        /// </summary>
        public string SelectSql =>
            @"
                WITH UPUSTY AS
                (
                    SELECT UP.*, ROW_NUMBER() OVER (PARTITION BY UP.IDKH, UP.IDTW ORDER BY UP.ID DESC) AS RN
                    FROM HM.UP AS UP
                    WHERE UP.IDKH > 0 AND UP.IDTW > 0
                )

                SELECT
                    CAST(UP.IDTW AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(UP.IDKH AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST((SELECT MIN(RODZAJ) FROM HM.TC) AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(TW.KOD AS VARCHAR(20)) AS INDEKS,
                    CAST(TW.NAZWA AS VARCHAR(230)) AS NAZWA_ARTYKULU,
                    CAST(NULL AS VARCHAR(500)) AS UWAGI,
                    CAST(0 AS TINYINT) AS TRYB,
                    CAST('PLN' AS VARCHAR(3)) AS SYM_WAL,
                    CAST(UP.CENA AS DECIMAL(18,4)) AS CENA_NETTO,
                    CAST(ROUND(UP.CENA * (1 + CASE WHEN V.Value LIKE '%[A-Za-z]%' THEN 0 ELSE CAST(REPLACE(V.Value, ',', '.') AS DECIMAL(5,2)) END), 2) AS DECIMAL(18,4)) AS CENA_BRUTTO,
                    CAST(ISNULL(UP.UPUST, 0) AS DECIMAL(8,4)) AS UPUST,
                    CAST(0 AS TINYINT) AS SPRZEDAZ_ZAKUP,
                    CAST(UP.ID AS NUMERIC(18,0)) AS ID_CENNIK_KONTRAHENTA
                FROM UPUSTY AS UP
                JOIN HM.TW AS TW ON TW.ID = UP.IDTW
                LEFT JOIN HM.VATRATE AS V ON V.ID = TW.VATSP
                WHERE UP.RN = 1;";

        /// <summary>
        /// Builds one CENNIK_KONTRAHENTA row. ID columns and prices are read as decimals, TRYB and
        /// SPRZEDAZ_ZAKUP as bytes, following the casts in SelectSql.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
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
}
