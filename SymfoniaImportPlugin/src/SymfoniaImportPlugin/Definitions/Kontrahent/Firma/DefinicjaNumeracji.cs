using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SymfoniaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Import definition for the DEFINICJA_NUMERACJI table: one numbering definition per document
    /// kind whose numbering the user chose to carry over, with the last number the source gave that
    /// kind this year.
    /// </summary>
    public class DefinicjaNumeracji : ISqlTableDefinition
    {
        public string Name => "DEFINICJA_NUMERACJI";

        /// <summary>
        /// TYPY pairs each source document symbol with the target's document type (ID_TYPU,
        /// DOKUMENT) and its number prefix; GRUPA says which switch covers it: 1 trade documents
        /// (HM.DK), 2 warehouse documents (HM.MG), 3 orders (HM.ZO). ID_ZASOBU is the highest
        /// NUMER of this year's documents whose KOD starts with the symbol and a space, or 0. With
        /// all three switches off the query returns no rows.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @TransferTradeDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferTradeDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferWarehouseDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferWarehouseDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferOrdersDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferOrdersDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @RokKal NVARCHAR(20) = '$$$$';
                DECLARE @FirmaID NUMERIC(18,0) = (SELECT TOP 1 ID FROM SSCOMMON.STCOMPANYDATA WHERE ENDDATE = '9999-12-31 00:00:00.000');

                WITH TYPY AS
                (
                    SELECT *
                    FROM (VALUES
                        ('FVS', 1, 4, 'FS ', 1),
                        ('KFVS', 3, 4, 'KFS ', 1),
                        ('PA', 6, 4, 'PA ', 1),
                        ('FVZ', 2, 4, 'FZ ', 1),
                        ('KFVZ', 4, 4, 'KFZ ', 1),
                        ('WZ', 1, 1, 'WZ ', 2),
                        ('PZ', 2, 1, 'PZ ', 2),
                        ('RW', 19, 1, 'RW ', 2),
                        ('PW', 20, 1, 'PW ', 2),
                        ('ZO', 12, 2, 'ZK ', 3),
                        ('ZD', 13, 2, 'ZD ', 3)
                    ) AS T (SYMBOL, ID_TYPU, DOKUMENT, PREFIKS, GRUPA)
                ),
                DOKUMENTY AS
                (
                    SELECT KOD, NUMER, DATA, 1 AS GRUPA FROM HM.DK
                    UNION ALL
                    SELECT KOD, NUMER, DATA, 2 AS GRUPA FROM HM.MG
                    UNION ALL
                    SELECT KOD, NUMER, DATA, 3 AS GRUPA FROM HM.ZO
                )

                SELECT
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(T.ID_TYPU AS NUMERIC(18,0)) AS ID_TYPU,
                    CAST(T.DOKUMENT AS TINYINT) AS DOKUMENT,
                    CAST((SELECT ISNULL(MAX(D.NUMER), 0)
                          FROM DOKUMENTY AS D
                          WHERE D.GRUPA = T.GRUPA AND D.KOD LIKE T.SYMBOL + ' %' AND YEAR(D.DATA) = YEAR(GETDATE())) AS NUMERIC(18,0)) AS ID_ZASOBU,
                    CAST(T.PREFIKS + '######/' + @RokKal AS VARCHAR(50)) AS FORMAT,
                    CAST(0 AS TINYINT) AS OKRESNUMERACJI,
                    CAST(0 AS TINYINT) AS PARAMETR1,
                    CAST(0 AS TINYINT) AS PARAMETR2
                FROM TYPY AS T
                WHERE (@TransferTradeDocumentsNumbering = 1 AND T.GRUPA = 1)
                   OR (@TransferWarehouseDocumentsNumbering = 1 AND T.GRUPA = 2)
                   OR (@TransferOrdersDocumentsNumbering = 1 AND T.GRUPA = 3);";

        /// <summary>
        /// Copies one numbering row. Column names must match the SelectSql aliases. DOKUMENT is
        /// read as a byte because the query casts it to TINYINT.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData
                .CreateRow()
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("DOKUMENT", ReaderHelper.GetByte(reader, "DOKUMENT"))
                .AddColumn("ID_TYPU", ReaderHelper.GetDecimal(reader, "ID_TYPU"))
                .AddColumn("ID_ZASOBU", ReaderHelper.GetDecimal(reader, "ID_ZASOBU"))
                .AddColumn("FORMAT", ReaderHelper.GetString(reader, "FORMAT"))
                .AddColumn("OKRESNUMERACJI", ReaderHelper.GetByte(reader, "OKRESNUMERACJI"))
                .AddColumn("PARAMETR1", ReaderHelper.GetByte(reader, "PARAMETR1"))
                .AddColumn("PARAMETR2", ReaderHelper.GetByte(reader, "PARAMETR2"))
                .Insert();

            return tableData;
        }
    }
}
