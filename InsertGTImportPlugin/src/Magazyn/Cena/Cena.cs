/*
 * Reads up to ten price-level names from the tw_Parametr table and turns each non-empty one into a
 * row for a CENA table. SelectSql first picks a company id from pd__Podmiot. It then unions ten
 * near-identical SELECTs, one per twp_NazwaCeny column, each filling the other columns with fixed
 * defaults, and orders the result by KOLEJNOSC. MapRow receives the reader on one result row and
 * copies each aliased column into a new row of the TableData it was given, by name and with a
 * getter that matches the column's SQL type. The aliases and casts in the query must stay in step
 * with the names and getters in MapRow.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

using System.Text;

namespace InsertGTImportPlugin.Definitions.Magazyn.Cena
{
    /// <summary>
    /// Pairs one source query with its row mapping through ISqlTableDefinition and holds no fields,
    /// so a single instance can map every row the query returns.
    /// </summary>
    public class Cena : ISqlTableDefinition
    {
        /// <summary>
        /// Fixed table name reported for this definition. It does not name a source table, because
        /// the data is built from tw_Parametr and pd__Podmiot.
        /// </summary>
        public string Name => "CENA";

        public string SelectSql => @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id 
                FROM dbo.pd__Podmiot;

                WITH CTE_CENY AS (
                    SELECT
                        CAST(1 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny1 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(1 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny1 <> ''

                    UNION ALL

                    SELECT
                        CAST(2 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny2 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(2 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny2 <> ''

                    UNION ALL

                    SELECT
                        CAST(3 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny3 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(3 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny3 <> ''

                    UNION ALL

                    SELECT
                        CAST(4 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny4 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(4 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny4 <> ''

                    UNION ALL

                    SELECT
                        CAST(5 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny5 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(5 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny5 <> ''

                    UNION ALL

                    SELECT
                        CAST(6 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny6 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(6 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny6 <> ''

                    UNION ALL

                    SELECT
                        CAST(7 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny7 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(7 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny7 <> ''

                    UNION ALL

                    SELECT
                        CAST(8 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny8 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(8 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny8 <> ''
    
                    UNION ALL

                    SELECT
                        CAST(9 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny9 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(9 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny9 <> ''

                    UNION ALL

                    SELECT
                        CAST(10 AS NUMERIC(18,0))      AS ID_CENY,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(twp_NazwaCeny10 AS VARCHAR(50)) AS NAZWA,
                        CAST(NULL AS VARCHAR(100))    AS OPIS,
                        CAST(1 AS TINYINT)            AS DLA_WSZYSTKICH,
                        CAST(NULL AS NUMERIC(18,0))   AS SEMAFOR,
                        CAST(0 AS TINYINT)            AS FLAGA_STANU,
                        CAST(2 AS INT)                AS ZAOKR_CENY_ZAL,
                        CAST(1 AS TINYINT)            AS AKT_CEN_PRZY_DOSTAWIE,
                        CAST(0 AS NUMERIC(18,0))      AS ID_CENY_ZAL,
                        CAST(0 AS DECIMAL(8,4))       AS PROCENT_CENY_ZAL,
                        CAST(10 AS NUMERIC(18,0))      AS KOLEJNOSC,
                        CAST(0 AS TINYINT)            AS RODZAJ_ZAL,
                        CAST(0 AS DECIMAL(14,4))      AS KWOTA_CENY_ZAL
                    FROM dbo.tw_Parametr
                    WHERE twp_NazwaCeny10 <> ''
                )
                SELECT *
                FROM CTE_CENY
                ORDER BY KOLEJNOSC;";

        /// <summary>
        /// Reads only the reader's current row and never calls Read, so the caller drives the loop
        /// over the result set. Each value is fetched by the alias the query produces, so renaming
        /// an alias in SelectSql means renaming it here as well.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // The getters follow the query's casts: NUMERIC(18,0) and DECIMAL columns use
            // GetDecimal, TINYINT columns use GetByte, and the INT column ZAOKR_CENY_ZAL uses
            // GetInt. Changing a CAST therefore means changing the matching getter. OPIS and
            // SEMAFOR are cast from NULL in every branch, so their getters always receive a
            // database null.
            tableData.CreateRow()
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .AddColumn("DLA_WSZYSTKICH", ReaderHelper.GetByte(reader, "DLA_WSZYSTKICH"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("ZAOKR_CENY_ZAL", ReaderHelper.GetInt(reader, "ZAOKR_CENY_ZAL"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetByte(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .AddColumn("ID_CENY_ZAL", ReaderHelper.GetDecimal(reader, "ID_CENY_ZAL"))
                .AddColumn("PROCENT_CENY_ZAL", ReaderHelper.GetDecimal(reader, "PROCENT_CENY_ZAL"))
                .AddColumn("KOLEJNOSC", ReaderHelper.GetDecimal(reader, "KOLEJNOSC"))
                .AddColumn("RODZAJ_ZAL", ReaderHelper.GetByte(reader, "RODZAJ_ZAL"))
                .AddColumn("KWOTA_CENY_ZAL", ReaderHelper.GetDecimal(reader, "KWOTA_CENY_ZAL"))
                .Insert();

            // Hands back the same TableData instance that was passed in, so the caller can pass it
            // on to the call for the next row.
            return tableData;
        }
    }
}
