using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Maps the document definitions of CDN.DokDefinicje into DEFINICJA_NUMERACJI, one row per
    /// definition of a transferred document kind. Only the kinds whose numbering switch is on are
    /// read: trade documents, warehouse documents and orders each have their own switch.
    /// </summary>
    public class DefinicjaNumeracji : ISqlTableDefinition
    {
        public string Name => "DEFINICJA_NUMERACJI";

        /// <summary>
        /// DDf_Klasa gives the document kind: 302 sales invoice, 301 purchase invoice, 305 receipt,
        /// 308 customer order (reservation), 309 supplier order, 304 RW, 303 PW, 307 PZ and 306 WZ.
        /// Optima keeps corrections of invoices in the invoice classes, so a 301/302 definition
        /// whose symbol starts with 'K' (KOR, KFZ, …) is taken as a correction. FORMAT is the
        /// target symbol plus '######', followed by '/*', '/@@' and '/$$$$' when the Optima scheme
        /// (DDf_Numeracja) holds a series, month or year segment. ID_ZASOBU is the highest number
        /// given this year on documents of the definition, or 0. A switch is on only when its
        /// value is the text 'true' in any letter case.
        /// </summary>
        public string SelectSql => $@"
                DECLARE @TransferTradeDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferTradeDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferWarehouseDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferWarehouseDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferOrdersDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferOrdersDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @RokKal NVARCHAR(20) = '$$$$';
                DECLARE @Miesiac CHAR(2) = '@@';
                DECLARE @Magazyn NVARCHAR(5) = '*';

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                WITH CTE_DEFINICJE AS 
                (
                    SELECT 
                        DDf_DDfID,
                        DDf_Numeracja,
                        CASE 
                            WHEN DDf_Klasa = 302 AND DDf_Symbol LIKE 'K%' THEN 'KFS'
                            WHEN DDf_Klasa = 302 THEN 'FS'
                            WHEN DDf_Klasa = 301 AND DDf_Symbol LIKE 'K%' THEN 'KFZ'
                            WHEN DDf_Klasa = 301 THEN 'FZ'
                            WHEN DDf_Klasa = 305 THEN 'PA'
                            WHEN DDf_Klasa = 308 THEN 'ZK'
                            WHEN DDf_Klasa = 309 THEN 'ZD'
                            WHEN DDf_Klasa = 304 THEN 'RW'
                            WHEN DDf_Klasa = 303 THEN 'PW'
                            WHEN DDf_Klasa = 307 THEN 'PZ'
                            WHEN DDf_Klasa = 306 THEN 'WZ'
                        END AS SYMBOL
                    FROM 
                        CDN.DokDefinicje
                    WHERE 
                        (@TransferTradeDocumentsNumbering = 1 AND DDf_Klasa IN (301, 302, 305))
                        OR
                        (@TransferWarehouseDocumentsNumbering = 1 AND DDf_Klasa IN (303, 304, 306, 307))
                        OR
                        (@TransferOrdersDocumentsNumbering = 1 AND DDf_Klasa IN (308, 309))
                )

                SELECT 
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(CASE SYMBOL
                            WHEN 'FS' THEN 1
                            WHEN 'KFS' THEN 3
                            WHEN 'PA' THEN 6
                            WHEN 'FZ' THEN 2
                            WHEN 'KFZ' THEN 4
                            WHEN 'ZK' THEN 12
                            WHEN 'ZD' THEN 13
                            WHEN 'RW' THEN 19
                            WHEN 'PW' THEN 20
                            WHEN 'PZ' THEN 2
                            WHEN 'WZ' THEN 1
                        END AS NUMERIC(18,0)) AS ID_TYPU,
                    CAST(CASE 
                            WHEN SYMBOL IN ('FS', 'KFS', 'PA', 'FZ', 'KFZ') THEN 4
                            WHEN SYMBOL IN ('ZK', 'ZD') THEN 2
                            ELSE 1
                        END AS TINYINT) AS DOKUMENT,
                    CAST(ISNULL((SELECT MAX(TrN_NumerNr) FROM CDN.TraNag WHERE TrN_DDfId = DDf_DDfID AND YEAR(TrN_DataDok) = YEAR(GETDATE())), 0) AS NUMERIC(18,0)) AS ID_ZASOBU,
                    CAST(SYMBOL + ' ' + '######'
                        + CASE WHEN DDf_Numeracja LIKE '%@seria%' OR DDf_Numeracja LIKE '%@magazyn%' THEN '/' + @Magazyn ELSE '' END
                        + CASE WHEN DDf_Numeracja LIKE '%@miesiac%' THEN '/' + @Miesiac ELSE '' END
                        + CASE WHEN DDf_Numeracja LIKE '%@rok%' THEN '/' + @RokKal ELSE '' END
                        AS VARCHAR(50)) AS FORMAT,
                    CAST(0 AS TINYINT) AS OKRESNUMERACJI,
                    CAST(0 AS TINYINT) AS PARAMETR1,
                    CAST(0 AS TINYINT) AS PARAMETR2
                FROM 
                    CTE_DEFINICJE;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_FIRMY",                 reader.GetDecimal("ID_FIRMY"))
                .AddColumn("DOKUMENT",                 reader.GetByte("DOKUMENT"))
                .AddColumn("ID_TYPU",                  reader.GetDecimal("ID_TYPU"))
                .AddColumn("ID_ZASOBU",                reader.GetDecimal("ID_ZASOBU"))
                .AddColumn("FORMAT",                   reader.GetString("FORMAT"))
                .AddColumn("OKRESNUMERACJI",           reader.GetByte("OKRESNUMERACJI"))
                .AddColumn("PARAMETR1",                reader.GetByte("PARAMETR1"))
                .AddColumn("PARAMETR2",                reader.GetByte("PARAMETR2"))
                .Insert();

            return tableData;
        }
    }
}
