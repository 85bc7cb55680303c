using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Cennik
{
    /// <summary>
    /// Maps the contractor-group/article discounts of CDN.Rabaty (Rab_Typ 5) into
    /// CENNIK_INDYWIDUALNY, one row per group and article. ID_GRUPY is the group's number in name
    /// order, as GRUPA_KONTRAHENTA numbers the groups (Knt_Grupa), and ID_ARTYKULU is Twr_TwrId,
    /// the id ARTYKUL carries in POLE10.
    /// </summary>
    public class CennikIndywidualny : ISqlTableDefinition
    {
        public string Name => "CENNIK_INDYWIDUALNY";

        /// <summary>
        /// A discount for a group no contractor belongs to has no group row and is left out. A
        /// discount with a fixed price (Rab_Cena other than 0) gives TRYB 0 and that price as
        /// CENA_NETTO, with the gross price worked out at the article's sales VAT rate; any other
        /// gives TRYB 1 and its percentage as UPUST. ID_CENY is the article's default price kind
        /// (Twr_TwCNumer), the id of the kind in CENA. An empty currency is 'PLN'. Every row is a
        /// sales price.
        /// </summary>
        public string SelectSql => $@"
                SELECT
                    CAST(GRUPY.ID_GRUPY AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(Twr_TwrId AS NUMERIC(18,0)) AS ID_ARTYKULU,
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
                    CAST(Rab_RabId AS NUMERIC(18,0)) AS ID_CENNIK_INDYWIDUALNY
                FROM 
                    CDN.Rabaty
                JOIN CDN.Towary ON Twr_TwrId = Rab_TowarId
                JOIN 
                (
                    SELECT Knt_Grupa AS GRUPA, ROW_NUMBER() OVER (ORDER BY Knt_Grupa) AS ID_GRUPY
                    FROM CDN.Kontrahenci
                    WHERE ISNULL(Knt_Grupa, '') <> ''
                    GROUP BY Knt_Grupa
                ) AS GRUPY ON GRUPY.GRUPA = Rab_PodmiotGrupa
                WHERE 
                    Rab_Typ = 5; -- grupa kontrahentów / towar";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_GRUPY",                 reader.GetDecimal("ID_GRUPY"))
                .AddColumn("ID_ARTYKULU",              reader.GetDecimal("ID_ARTYKULU"))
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
                .AddColumn("ID_CENNIK_INDYWIDUALNY",   reader.GetDecimal("ID_CENNIK_INDYWIDUALNY"))
                .Insert();

            return tableData;
        }
    }
}
