/*
 * Builds the JEDNOSTKA table of units of measure from two sources. The distinct base units named
 * on tw__Towar get no article id and a factor of 1. The per-article extra units come from
 * tw_JednMiary with their own conversion factors. Base units are always included, while the extra
 * units are narrowed by a date parameter and by document activity. The combined set is given
 * sequential ids inside the query, and MapRow then copies each row into TableData by alias.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{
    public class Jednostka : ISqlTableDefinition
    {
        public string Name => "JEDNOSTKA";

        /// <summary>
        /// If the date token does not parse as a date, it falls back to a date in year 1900, which
        /// the WHERE clause treats as keeping every extra unit. Otherwise an extra unit is kept
        /// only if its article appears on a document position issued between that date and today.
        /// It is also kept if its article is on any type 15 or 16 document with status 5 or 6,
        /// whatever the date. UNION drops rows that are identical across both branches. Extra units
        /// get a trailing ';' in SKROT.
        /// </summary>
        public string SelectSql =>
            @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                
                DECLARE @MaxID NUMERIC(18,0) = 0;

				DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT
                    CAST(@MaxID + ROW_NUMBER() OVER (ORDER BY NAZWA) AS NUMERIC(18,0)) AS ID_JEDNOSTKI,
                    ID_ARTYKULU,
                    ID_FIRMY,
                    NAZWA,
                    SKROT,
                    PRZELICZNIK,
                    PODZIELNA,
                    WZORZEC_INNEJ,
                    LAST_MODIFIED,
                    ARCHIWALNA
                FROM (
                    SELECT DISTINCT 
                        CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(tw_JednMiary AS VARCHAR(20)) AS NAZWA,
                        CAST(tw_JednMiary AS VARCHAR(10)) AS SKROT,
                        CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        GETDATE() AS LAST_MODIFIED,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM tw__Towar

                    UNION

                    SELECT
                        CAST(jm_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(jm_IdJednMiary AS VARCHAR(20)) AS NAZWA,
                        CAST(CONCAT(jm_IdJednMiary, ';') AS VARCHAR(10)) AS SKROT,
                        CAST(jm_Przelicznik AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        GETDATE() AS LAST_MODIFIED,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM dbo.tw_JednMiary
                    WHERE
                    (
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                            OR 
                            EXISTS
                                (
                                    SELECT 1 
                                    FROM dok__Dokument
                                    JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                    WHERE jm_IdTowar = ob_TowId
                                        AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                                        AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)
                                )
                        )
                    )
                    OR
                    EXISTS
                    (
                        SELECT 1 
                        FROM dok__Dokument
                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                        WHERE dok_Typ IN (15, 16) 
                              AND
                              dok_Status IN (5,6)
                              AND
                              jm_IdTowar = ob_TowId
                    )
                ) x;";

        /// <summary>
        /// Reads the reader's current row and adds a row built from it to tableData. It returns the
        /// same tableData instance, so one object gathers every unit.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_JEDNOSTKI is @MaxID plus the row number in NAZWA order. With @MaxID at 0 and the
            // names 'kg', 'm' and 'szt', the ids are 1, 2 and 3. Equal names have no fixed order
            // between them, and any change to the set of units shifts the ids after it.
            tableData
                .CreateRow()
                .AddColumn("ID_JEDNOSTKI", reader.GetDecimal("ID_JEDNOSTKI"))
                .AddColumn("ID_ARTYKULU", reader.GetDecimal("ID_ARTYKULU"))
                .AddColumn("ID_FIRMY", reader.GetDecimal("ID_FIRMY"))
                .AddColumn("NAZWA", reader.GetString("NAZWA"))
                .AddColumn("SKROT", reader.GetString("SKROT"))
                .AddColumn("PRZELICZNIK", reader.GetDecimal("PRZELICZNIK"))
                .AddColumn("PODZIELNA", reader.GetByte("PODZIELNA"))
                .AddColumn("WZORZEC_INNEJ", reader.GetByte("WZORZEC_INNEJ"))
                .AddColumn("ARCHIWALNA", reader.GetByte("ARCHIWALNA"))
                .Insert();

            return tableData;
        }
    }
}
