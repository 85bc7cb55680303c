using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Cennik
{
    /// <summary>
    /// Maps the contractor/article discounts of CDN.Rabaty (Rab_Typ 3) into CENNIK_KONTRAHENTA,
    /// one row per contractor and article. ID_ARTYKULU is Twr_TwrId, the id ARTYKUL carries in
    /// POLE10, and ID_KONTRAHENTA is Knt_KntId, so the export meets only transferred articles and
    /// contractors.
    /// </summary>
    public class CennikKontrahenta : ISqlTableDefinition
    {
        public string Name => "CENNIK_KONTRAHENTA";

        /// <summary>
        /// A discount with a fixed price (Rab_Cena other than 0) gives TRYB 0 and that price as
        /// CENA_NETTO, with the gross price worked out at the article's sales VAT rate, e.g. 100.00
        /// at 23 gives 123.00. Any other discount gives TRYB 1 and its percentage as UPUST, with
        /// no price. ID_CENY is the article's default price kind (Twr_TwCNumer), the id of the
        /// kind in CENA. An empty currency is 'PLN'. Every row is a sales price.
        /// </summary>
        public string SelectSql => $@"
                SELECT
                    CAST(Twr_TwrId AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(Knt_KntId AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                    CAST(Twr_TwCNumer AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(Twr_Kod AS VARCHAR(20)) AS INDEKS,
                    CAST(Twr_Nazwa AS VARCHAR(230)) AS NAZWA_ARTYKULU,
                    CAST(NULL AS VARCHAR(1000)) AS UWAGI,
                    CAST(IIF(ISNULL(Rab_Cena, 0) <> 0, 0, 1) AS TINYINT) AS TRYB,
                    CAST(ISNULL(NULLIF(Rab_Waluta, ''), 'PLN') AS VARCHAR(3)) AS SYM_WAL,
                    CAST(NULLIF(Rab_Cena, 0) AS DECIMAL(14,4)) AS CENA_NETTO,
                    CAST(NULLIF(Rab_Cena, 0) * (1 + Twr_Stawka / 100.0) AS DECIMAL(14,4)) AS CENA_BRUTTO,
                    CAST(IIF(ISNULL(Rab_Cena, 0) <> 0, 0, Rab_Rabat) AS DECIMAL(8,4)) AS UPUST,
                    CAST(0 AS TINYINT) AS SPRZEDAZ_ZAKUP,
                    CAST(Rab_RabId AS NUMERIC(18,0)) AS ID_CENNIK_KONTRAHENTA
                FROM 
                    CDN.Rabaty
                JOIN CDN.Kontrahenci ON Knt_KntId = Rab_PodmiotId
                JOIN CDN.Towary ON Twr_TwrId = Rab_TowarId
                WHERE 
                    Rab_Typ = 3; -- kontrahent / towar";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_ARTYKULU",              reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_KONTRAHENTA",           reader.GetDecimal("ID_KONTRAHENTA"))
                .AddColumn("ID_CENY",                  reader.GetDecimal("ID_CENY"))
                .AddColumn("INDEKS",                   reader.GetString("INDEKS"))
                .AddColumn("NAZWA_ARTYKULU",           reader.GetString("NAZWA_ARTYKULU"))
                .AddColumn("UWAGI",                    reader.GetString("UWAGI"))
                .AddColumn("TRYB",                     reader.GetByte("TRYB"))
                .AddColumn("SYM_WAL",                  reader.GetString("SYM_WAL"))
                .AddColumn("CENA_NETTO",               reader.GetDecimal("CENA_NETTO"))
                .AddColumn("CENA_BRUTTO",              reader.GetDecimal("CENA_BRUTTO"))
                .AddColumn("UPUST",                    reader.GetDecimal("UPUST"))
                .AddColumn("SPRZEDAZ_ZAKUP",           reader.GetByte("SPRZEDAZ_ZAKUP"))
                .AddColumn("ID_CENNIK_KONTRAHENTA",    reader.GetDecimal("ID_CENNIK_KONTRAHENTA"))
                .Insert();

            return tableData;
        }
    }
}
