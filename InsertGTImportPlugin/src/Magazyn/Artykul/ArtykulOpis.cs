/*
 * Builds a product description extract. The query returns one row per product with its id and a
 * single text joining code, name and description. It uses the same date and document filters as
 * the picture extract. MapRow copies each result row into a TableData under the query's column
 * aliases.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{

    /// <summary>
    /// The WHERE clause matches ArtykulBlob's predicates. Keeping the two identical means
    /// descriptions and pictures are extracted for the same set of products, so a filter change
    /// belongs in both.
    /// </summary>
    public class ArtykulOpis : ISqlTableDefinition
    {
        public string Name { get => "ARTYKUL_OPIS"; }

        /// <summary>
        /// With SQL Server's default concatenation, a NULL tw_Symbol or tw_Nazwa makes the whole
        /// OPIS NULL; a NULL tw_Opis counts as empty text. The trimming only touches the fixed text at the ends.
        /// </summary>
        public string SelectSql
            => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);

                SELECT
                    CAST(tw_Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                    CAST(LTRIM(RTRIM('Kod towaru: ' + tw_Symbol + ' | Nazwa towaru: ' + tw_Nazwa + ' | Opis: ' + ISNULL(tw_Opis, ''))) AS NVARCHAR(MAX)) AS OPIS
                FROM 
                    dbo.tw__Towar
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
                                WHERE tw_Id = ob_TowId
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
                            tw_Id = ob_TowId
                )";

        /// <summary>
        /// Reads ID_ARTYKULU as a decimal, matching its NUMERIC(18,0) cast, and OPIS as a string.
        /// It then inserts one row into the supplied TableData. Both names must match the SELECT
        /// aliases.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
                .Insert();

            // Hands back the same instance it received, with the new row inserted.
            return tableData;
        }

    }

}
