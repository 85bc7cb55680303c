/*
 * Builds article price rows from the source price table and turns each result row into a row of a
 * TableData set. SelectSql reads each price record and emits one row for every one of its ten
 * price slots that has a non-zero net price, provided the article passes the date and document
 * filters. MapRow is then handed a SqlDataReader positioned on one of those rows and copies its
 * ten columns by alias into a new row. The class keeps no state of its own, so the same instance
 * can serve any number of reads. The column aliases and SQL casts in SelectSql must stay in step
 * with the names and typed getters used in MapRow.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Implements ISqlTableDefinition by pairing a fixed name, a fixed query and a row mapper. It
    /// declares no fields and no constructor, so every member returns the same result on every
    /// call. Any column added to the query is only carried into TableData once MapRow also adds it
    /// under the same alias. A column removed from the query leaves MapRow asking the reader for an
    /// alias that no longer exists.
    /// </summary>
    public class CenaArtykulu : ISqlTableDefinition
    {
        /// <summary>
        /// Fixed identifier this definition reports through ISqlTableDefinition. It matches no
        /// table that SelectSql reads from, since the query draws on tw_Cena, dok__Dokument and
        /// dok_Pozycja. The rows it names carry exactly the ten aliases produced by the final
        /// SELECT below.
        /// </summary>
        public string Name => "CENA_ARTYKULU";

        /// <summary>
        /// Declares the from-date by reading the quoted token as a date. If the token does not
        /// parse, TRY_CAST gives NULL and ISNULL supplies 1900-01-01, and year 1900 lets every
        /// article through. The CTE stacks ten near-identical branches with UNION ALL, one per
        /// price slot 1 to 10, and ID_CENY carries the slot number. Each branch needs a non-zero
        /// net price. It also needs one of these: the 1900 default, a document line for the article
        /// dated from the from-date up to today, or a line on a document of type 15 or 16 with
        /// status 5 or 6. Any change to one branch must be repeated in all ten.
        /// </summary>
        public string SelectSql => @"
               DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

               WITH CTE_CENY_ARTYKULU AS
               (
                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(1 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta1 = '', 'PLN', tc_IdWaluta1) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto1 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto1 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto1 IS NOT NULL AND tc_CenaNetto1 IS NOT NULL AND tc_CenaNetto1 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )
                 
                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(2 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta2 = '', 'PLN', tc_IdWaluta2) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto2 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto2 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto2 IS NOT NULL AND tc_CenaNetto2 IS NOT NULL AND tc_CenaNetto2 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(3 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta3 = '', 'PLN', tc_IdWaluta3) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto3 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto3 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto3 IS NOT NULL AND tc_CenaNetto3 IS NOT NULL AND tc_CenaNetto3 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(4 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta4 = '', 'PLN', tc_IdWaluta4) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto4 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto4 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto4 IS NOT NULL AND tc_CenaNetto4 IS NOT NULL AND tc_CenaNetto4 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(5 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta5 = '', 'PLN', tc_IdWaluta5) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto5 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto5 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto5 IS NOT NULL AND tc_CenaNetto5 IS NOT NULL AND tc_CenaNetto5 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(6 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta6 = '', 'PLN', tc_IdWaluta6) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto6 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto6 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto6 IS NOT NULL AND tc_CenaNetto6 IS NOT NULL AND tc_CenaNetto6 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 
                    
                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(7 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta7 = '', 'PLN', tc_IdWaluta7) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto7 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto7 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto7 IS NOT NULL AND tc_CenaNetto7 IS NOT NULL AND tc_CenaNetto7 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(8 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta8 = '', 'PLN', tc_IdWaluta8) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto8 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto8 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto8 IS NOT NULL AND tc_CenaNetto8 IS NOT NULL AND tc_CenaNetto8 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(9 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta9 = '', 'PLN', tc_IdWaluta9) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto9 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto9 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto9 IS NOT NULL AND tc_CenaNetto9 IS NOT NULL AND tc_CenaNetto9 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )

                    UNION ALL 

                    SELECT 
                        CAST(tc_IdTowar AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(10 AS NUMERIC(18,0)) AS ID_CENY,
                        CAST(IIF(tc_IdWaluta10 = '', 'PLN', tc_IdWaluta10) AS VARCHAR(3)) AS SYM_WAL,
                        CAST(1 AS DECIMAL(14,8)) AS PRZELICZNIK_WAL,
                        CAST(0 AS TINYINT) AS OBL_WG_CEN_ZAK,
                        CAST(tc_CenaNetto10 AS DECIMAL(14,4)) AS CENA_NETTO,
                        CAST(tc_CenaBrutto10 AS DECIMAL(14,4)) AS CENA_BRUTTO,
                        CAST('' AS VARCHAR(50)) AS UWAGI,
                        CAST(1 AS TINYINT) AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(tc_Id AS NUMERIC(18,0)) AS ID_CENA_ARTYKULU
                    FROM tw_Cena
                    WHERE tc_CenaNetto10 IS NOT NULL AND tc_CenaNetto10 IS NOT NULL AND tc_CenaNetto10 <> 0
                    AND
                    (
                        (
                            (
                                YEAR(TRY_CAST(TRY_CONVERT(DATE, @ArticlesTransactionsFromDate, 104) AS DATE)) = '1900'
                                OR 
                                EXISTS
                                    (
                                        SELECT 1 
                                        FROM dok__Dokument
                                        JOIN dok_Pozycja ON dok_Id = ob_DokHanId OR dok_Id = ob_DokMagId
                                        WHERE tc_IdTowar = ob_TowId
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
                                  tc_IdTowar = ob_TowId
                        )
                    )
                )
                SELECT 
                        ID_ARTYKULU,
                        ID_CENY,
                        SYM_WAL,
                        PRZELICZNIK_WAL,
                        OBL_WG_CEN_ZAK,
                        CENA_NETTO,
                        CENA_BRUTTO,
                        UWAGI,
                        AKT_CEN_PRZY_DOSTAWIE,
                        CAST(ROW_NUMBER() OVER( ORDER BY ID_CENA_ARTYKULU) AS NUMERIC(18, 0)) AS ID_CENA_ARTYKULU
                FROM CTE_CENY_ARTYKULU
                ORDER BY ID_ARTYKULU, ID_CENY";

        /// <summary>
        /// Copies the current reader row into a new row of tableData, so the caller must already
        /// have advanced the reader onto a row. Every AddColumn uses the same alias as the query,
        /// and the ReaderHelper getter is chosen to match that column's SQL cast. Decimal getters
        /// read NUMERIC and DECIMAL columns, GetByte reads the TINYINT flags and GetString reads
        /// the VARCHAR columns. Changing a cast in SelectSql, for example turning a flag into INT,
        /// means changing the getter used here as well.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The fluent chain opens a row with CreateRow, adds the ten columns in the query's
            // output order and commits the row with Insert. A column added after Insert would not
            // belong to this row, so Insert has to stay last. ID_CENA_ARTYKULU read here is the
            // ROW_NUMBER value from the final SELECT, not the source tc_Id. For example, if two
            // rows come from tc_Id 40 and one from tc_Id 12, they are numbered 1 for tc_Id 12,
            // then 2 and 3 for tc_Id 40.
            tableData
                .CreateRow()
                    .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                    .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                    .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
                    .AddColumn("PRZELICZNIK_WAL", ReaderHelper.GetDecimal(reader, "PRZELICZNIK_WAL"))
                    .AddColumn("OBL_WG_CEN_ZAK", ReaderHelper.GetByte(reader, "OBL_WG_CEN_ZAK"))
                    .AddColumn("CENA_NETTO", ReaderHelper.GetDecimal(reader, "CENA_NETTO"))
                    .AddColumn("CENA_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO"))
                    .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
                    .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetByte(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                    .AddColumn("ID_CENA_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_CENA_ARTYKULU"))
                .Insert();

            // Returns the same TableData instance that was passed in, now holding one more row. A
            // caller can therefore chain or loop over reader rows while passing back the value it
            // received.
            return tableData;
        }
    }
}
