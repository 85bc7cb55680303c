/*
 * Produces the rows of a category-by-price table by running one SQL query and copying each result
 * row into a shared row collection. The query first builds the list of price levels that have a
 * name, numbered by slot from one to ten, then pairs each of them with each product group. The
 * caller runs SelectSql against the source database and then calls MapRow once per row of the
 * reader, passing the same TableData each time. The column aliases in the query and the column
 * names in MapRow must match exactly, because MapRow reads each value by name.
 */
namespace InsertGTImportPlugin.Definitions.Magazyn.Cena
{
    using Microsoft.Data.SqlClient;
    using Shared.DataStructures;
    using Shared.PluginCore.Helpers;
    using Shared.PluginCore.TableDefinition;

    /// <summary>
    /// Supplies the three members of ISqlTableDefinition: a fixed name, the query text and a
    /// per-row mapper. The class holds no fields, so an instance carries no state between MapRow
    /// calls; all accumulated rows live in the TableData the caller passes in.
    /// </summary>
    public class CenaKategorii : ISqlTableDefinition
    {
        /// <summary>
        /// Constant identifier returned to the caller for this table definition; it is not used
        /// inside the query or by MapRow.
        /// </summary>
        public string Name => "CENA_KATEGORII";

        /// <summary>
        /// Runs as one batch: the FirmaID lookup must end in a semicolon because a WITH clause has
        /// to start a new statement. CTE_CENY unions ten branches, one per price slot, and each
        /// branch yields a row only where its name is neither NULL nor empty. Trailing-space
        /// padding in SQL Server comparisons means a name made only of spaces also equals the empty
        /// string and is skipped. ID_CENY is the slot number, so gaps stay: names in slots 1, 2 and
        /// 5 give ids 1, 2 and 5. If tw_Parametr has several rows, each branch emits one row per
        /// parameter row.
        /// </summary>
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
                ), 
                CTE_KATEGORIE AS (
                    SELECT
                    grt_Id AS ID_KATEGORII
                    FROM dbo.sl_GrupaTw
                )
                SELECT
                    CAST(ID_KATEGORII AS NUMERIC(18,0)) AS ID_KATEGORII,
                    CAST(ID_CENY AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS NUMERIC(18,0)) AS DOMYSLNY_NARZUT,
                    CAST(1 AS NUMERIC(18,0)) AS AKT_CEN_PRZY_DOSTAWIE
                FROM CTE_KATEGORIE
                CROSS JOIN CTE_CENY
                ORDER BY ID_KATEGORII, ID_CENY;";

        /// <summary>
        /// Called once for each row the reader is positioned on, and appends exactly one row to
        /// tableData. It reads all four columns through ReaderHelper.GetDecimal because the query
        /// casts every output column to NUMERIC(18,0), which SqlClient returns as System.Decimal.
        /// With three groups and names in slots 1, 2 and 5, the cross join yields nine rows, so
        /// MapRow runs nine times. It does not advance the reader or check for missing columns. A
        /// renamed alias in the query would surface only as a failed read here.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // CreateRow starts a new row, each AddColumn attaches one named value, and Insert
            // commits it to the collection. Insert must come last so that the row is committed
            // with all four columns set. The columns come in the order of the SELECT list:
            // ID_KATEGORII is the group id, and ID_CENY is the slot number from 1 to 10.
            // DOMYSLNY_NARZUT and AKT_CEN_PRZY_DOSTAWIE are constants from the query, 0 and 1 on
            // every row, so they vary only if the SQL is changed. Because the query orders by
            // group and then by price id, rows are inserted in that order.
            tableData.CreateRow()
                .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
                .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
                .AddColumn("DOMYSLNY_NARZUT", ReaderHelper.GetDecimal(reader, "DOMYSLNY_NARZUT"))
                .AddColumn("AKT_CEN_PRZY_DOSTAWIE", ReaderHelper.GetDecimal(reader, "AKT_CEN_PRZY_DOSTAWIE"))
                .Insert();

            // Returns the same instance it received rather than a copy, so the caller can keep
            // passing it back for the next reader row and collect every row in one object.
            // Replacing it with a new TableData here would drop the rows added by earlier calls.
            return tableData;
        }
    }
}
