using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Stan
{
    /// <summary>
    /// Stock-count line definition. There is one REM_ARTYKUL row per delivery of CDN.TwrZasoby that
    /// still holds a quantity, so the stock is carried over delivery by delivery, with its purchase
    /// price, date, delivery document and, where chosen, its serial number and expiry date.
    /// </summary>
    public class RemArtykul : ISqlTableDefinition
    {
        public string Name => "REM_ARTYKUL";

        /// <summary>
        /// $IDAttributeSerialNumber and $IDAttributeExpiryDate are the CDN.DefAtrybuty ids picked in
        /// the two combos ('0' for none, which no attribute has): the delivery's value of that
        /// attribute is read from CDN.DokAtrybuty by the document line the delivery came from
        /// (TwZ_TrEId). The expiry date is stored as text and turned into a day count from
        /// 1800-12-28; text that is no date gives NULL. The net price is the delivery's value
        /// divided by its quantity, the gross one adds the article's purchase VAT rate. ID_ARTYKULU
        /// is Twr_TwrId, the id ARTYKUL carries in POLE10. Whether the count is approved
        /// ($ApproveInventory) is decided when the stock-count document is generated, not here.
        /// </summary>
        public string SelectSql => @"
                DECLARE @IDAttributeExpiryDate INT = ISNULL(TRY_CAST('$IDAttributeExpiryDate' AS INT), 0);
                DECLARE @IDAttributeSerialNumber INT = ISNULL(TRY_CAST('$IDAttributeSerialNumber' AS INT), 0);

                SELECT
                    CAST(TwZ_TwZId AS NUMERIC(18,0)) AS [ID_POZYCJI],
                    CAST(1 AS NUMERIC(18,0)) AS [ID_DOK_MAGAZYNOWEGO],
                    CAST(TwZ_TwrId AS NUMERIC(18,0)) AS [ID_ARTYKULU],
                    CAST(TwZ_MagId AS NUMERIC(18,0)) AS [ID_MAGAZYNU],
                    CAST(Twr_TwGGIDNumer AS NUMERIC(18,0)) AS [ID_KATEGORII],
                    CAST(CASE
                            WHEN Twr_FlagaZak = 1 THEN 'ZW' -- zwolniona
                            WHEN Twr_FlagaZak = 4 THEN 'NP' -- nie podlega
                            ELSE CAST(CAST(Twr_StawkaZak AS INT) AS VARCHAR(3))
                    END AS CHAR(3)) AS [VAT_ZAKUPU],
                    CAST(Twr_Nazwa AS VARCHAR(40)) AS [NAZWA],
                    CAST(NULL AS VARCHAR(40)) AS [NAZWA2],
                    CAST(IIF(Twr_Kod = '' OR LEN(Twr_Kod) > 20, CAST(Twr_TwrId AS VARCHAR(20)), Twr_Kod) AS VARCHAR(20)) AS [INDEKS_KATALOGOWY],
                    CAST(IIF(Twr_Kod = '' OR LEN(Twr_Kod) > 20, CAST(Twr_TwrId AS VARCHAR(20)), Twr_Kod) AS VARCHAR(20)) AS [INDEKS_HANDLOWY],
                    CAST('Towar' AS VARCHAR(10)) AS [RODZAJ],
                    CAST(ROUND(TwZ_Wartosc / NULLIF(TwZ_Ilosc, 0), 2) AS DECIMAL(18,4)) AS [CENA_ZAKUPU_NETTO],
                    CAST(ROUND(TwZ_Wartosc / NULLIF(TwZ_Ilosc, 0) * (1 + Twr_StawkaZak / 100.0), 2) AS DECIMAL(18,4)) AS [CENA_ZAKUPU_BRUTTO],
                    CAST(0 AS DECIMAL(18,6)) AS [STAN],
                    CAST(TwZ_Ilosc AS DECIMAL(18,6)) AS [STAN_PO],
                    CAST(Twr_JM AS VARCHAR(10)) AS [JEDNOSTKA],
                    CAST(1 AS FLOAT) AS [PRZELICZNIK],
                    CAST(TwZ_TrNId AS NUMERIC(18,0)) AS [ID_DOK_MAG_OLD],
                    CAST(NR_SERII.DAt_WartoscTxt AS VARCHAR(50)) AS [NR_SERII],
                    CAST(DATEDIFF(DAY, '1800-12-28', TRY_CAST(DATA_WAZNOSCI.DAt_WartoscTxt AS DATE)) AS INT) AS [DATA_WAZNOSCI],
                    CAST(NULL AS NUMERIC(18,0)) AS [ID_POZ_DOK_MAG],
                    CAST(DATEDIFF(DAY, '1800-12-28', TrN_DataDok) AS INT) AS [DATA],
                    CAST(TrN_NumerPelny AS VARCHAR(30)) AS [NR_DOSTAWY],
                    CAST(0 AS TINYINT) AS [WYKONANY]
                FROM CDN.TwrZasoby
                JOIN CDN.Towary ON Twr_TwrId = TwZ_TwrId
                LEFT JOIN CDN.TraNag ON TrN_TrNID = TwZ_TrNId
                LEFT JOIN CDN.DokAtrybuty AS NR_SERII ON NR_SERII.DAt_TrEID = TwZ_TrEId AND NR_SERII.DAt_DeAID = @IDAttributeSerialNumber
                LEFT JOIN CDN.DokAtrybuty AS DATA_WAZNOSCI ON DATA_WAZNOSCI.DAt_TrEID = TwZ_TrEId AND DATA_WAZNOSCI.DAt_DeAID = @IDAttributeExpiryDate
                WHERE TwZ_Ilosc > 0
                ORDER BY TwZ_TwrId, TwZ_MagId, TwZ_TwZId;";

        /// <summary>
        /// PRZELICZNIK is FLOAT in the query, so it is read as a double; the day counts are INT.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_POZYCJI",                 reader.GetDecimal("ID_POZYCJI"))
                .AddColumn("ID_DOK_MAGAZYNOWEGO",        reader.GetDecimal("ID_DOK_MAGAZYNOWEGO"))
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_MAGAZYNU",                reader.GetDecimal("ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII",               reader.GetDecimal("ID_KATEGORII"))
                .AddColumn("VAT_ZAKUPU",                 reader.GetString("VAT_ZAKUPU"))
                .AddColumn("NAZWA",                      reader.GetString("NAZWA"))
                .AddColumn("NAZWA2",                     reader.GetString("NAZWA2"))
                .AddColumn("INDEKS_KATALOGOWY",          reader.GetString("INDEKS_KATALOGOWY"))
                .AddColumn("INDEKS_HANDLOWY",            reader.GetString("INDEKS_HANDLOWY"))
                .AddColumn("RODZAJ",                     reader.GetString("RODZAJ"))
                .AddColumn("CENA_ZAKUPU_NETTO",          reader.GetDecimal("CENA_ZAKUPU_NETTO"))
                .AddColumn("CENA_ZAKUPU_BRUTTO",         reader.GetDecimal("CENA_ZAKUPU_BRUTTO"))
                .AddColumn("STAN",                       reader.GetDecimal("STAN"))
                .AddColumn("STAN_PO",                    reader.GetDecimal("STAN_PO"))
                .AddColumn("JEDNOSTKA",                  reader.GetString("JEDNOSTKA"))
                .AddColumn("PRZELICZNIK",                ReaderHelper.GetDouble(reader, "PRZELICZNIK"))
                .AddColumn("ID_DOK_MAG_OLD",             reader.GetDecimal("ID_DOK_MAG_OLD"))
                .AddColumn("NR_SERII",                   reader.GetString("NR_SERII"))
                .AddColumn("DATA_WAZNOSCI",              reader.GetInt("DATA_WAZNOSCI"))
                .AddColumn("ID_POZ_DOK_MAG",             reader.GetDecimal("ID_POZ_DOK_MAG"))
                .AddColumn("DATA",                       reader.GetInt("DATA"))
                .AddColumn("NR_DOSTAWY",                 reader.GetString("NR_DOSTAWY"))
                .AddColumn("WYKONANY",                   reader.GetByte("WYKONANY"))
                .Insert();

            return tableData;
        }
    }
}
