using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Builds the JEDNOSTKA rows from two sources. One is every distinct base unit Twr_JM of
    /// CDN.Towary, with no article, a factor of 1 and the text reused as the short name. The other
    /// is each auxiliary unit of CDN.TwrJm for the articles ARTYKUL keeps, whose short name gets a
    /// trailing ';' that keeps it apart from a base unit of the same name.
    /// </summary>
    public class Jednostka : ISqlTableDefinition
    {
        public string Name => "JEDNOSTKA";

        /// <summary>
        /// ID_JEDNOSTKI numbers the base units first, in name order, and the auxiliary units after
        /// them, so a base unit gets the same id that ARTYKUL and KOD_KRESKOWY work out from the
        /// base units alone, whichever articles the filters keep. The factor of an auxiliary unit
        /// is TwJ_PrzeliczL base units per TwJ_PrzeliczM auxiliary units, e.g. 12 and 1 for a box
        /// of 12. The articles are picked by the same $SkipInactiveArticles,
        /// $ArticlesTransactionsFromDate and unfulfilled-order test as in ARTYKUL.
        /// </summary>
        public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                DECLARE @SkipInactiveArticles BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveArticles') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE @FirmaID INT;

                SELECT 
                    @FirmaID = Baz_BazID
                FROM 
                    $ConfigurationDatabaseName.CDN.Bazy
                WHERE 
                    Baz_NazwaBazy = '@DatabaseName';

                SELECT
                    CAST(ROW_NUMBER() OVER (ORDER BY KOLEJNOSC, NAZWA, ID_ARTYKULU) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    ID_ARTYKULU,
                    ID_FIRMY,
                    NAZWA,
                    SKROT,
                    PRZELICZNIK,
                    PODZIELNA,
                    WZORZEC_INNEJ,
                    ARCHIWALNA
                FROM (
                    SELECT DISTINCT 
                        0 AS KOLEJNOSC,
                        CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(Twr_JM AS VARCHAR(20)) AS NAZWA,
                        CAST(Twr_JM AS VARCHAR(10)) AS SKROT,
                        CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM CDN.Towary

                    UNION ALL

                    SELECT
                        1 AS KOLEJNOSC,
                        CAST(TwJ_TwrID AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(TwJ_JmZ AS VARCHAR(20)) AS NAZWA,
                        CAST(CONCAT(TwJ_JmZ, ';') AS VARCHAR(10)) AS SKROT,
                        CAST(CAST(TwJ_PrzeliczL AS DECIMAL(16,6)) / NULLIF(TwJ_PrzeliczM, 0) AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM CDN.TwrJm
                    JOIN CDN.Towary ON Twr_TwrId = TwJ_TwrID
                    WHERE
                        (
                            (@SkipInactiveArticles = 0 OR Twr_NieAktywny = 0)
                            AND
                            (
                                YEAR(@ArticlesTransactionsFromDate) = 1900
                                OR
                                EXISTS
                                (
                                    SELECT 1
                                    FROM CDN.TraElem
                                    JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                                    WHERE TrE_TwrId = Twr_TwrId
                                          AND TrN_DataDok >= @ArticlesTransactionsFromDate
                                          AND TrN_DataDok <= CAST(GETDATE() AS DATE)
                                )
                            )
                        )
                        OR
                        EXISTS
                        (
                            SELECT 1
                            FROM CDN.TraElem
                            JOIN CDN.TraNag ON TrN_TrNID = TrE_TrNId
                            WHERE TrN_TypDokumentu IN (308, 309) -- 308 - rezerwacja odbiorcy, 309 - zamówienie u dostawcy
                                  AND TrN_Anulowany = 0
                                  AND TrN_Stan < 2 -- zamówienie niezrealizowane, od 2 - zrealizowane
                                  AND TrE_TwrId = Twr_TwrId
                        )
                ) AS JM;";

        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_JEDNOSTKI",               reader.GetDecimal("ID_JEDNOSTKI"))
                .AddColumn("ID_ARTYKULU",                reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_FIRMY",                   reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA",                      reader.GetString("NAZWA"))
                .AddColumn("SKROT",                      reader.GetString("SKROT"))
                .AddColumn("PRZELICZNIK",                reader.GetDecimal("PRZELICZNIK"))
                .AddColumn("PODZIELNA",                  reader.GetByte("PODZIELNA"))
                .AddColumn("WZORZEC_INNEJ",              reader.GetByte("WZORZEC_INNEJ"))
                .AddColumn("ARCHIWALNA",                 reader.GetByte("ARCHIWALNA"))
                .Insert();

            return tableData;
        }
    }
}
