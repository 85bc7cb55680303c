/*
 * Builds an extract of product pictures. A SQL query selects picture rows joined to their product
 * and keeps only products that pass a date or document filter. MapRow copies one reader row into a
 * TableData under the same column names. SelectSql's aliases and MapRow's column names must
 * therefore change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Magazyn.Artykul
{

    public class ArtykulBlob : ISqlTableDefinition
    {
        public string Name { get => "ARTYKUL_BLOB"; }

        /// <summary>
        /// The date is parsed from the text in the quoted literal. Text that does not parse becomes
        /// NULL and falls back to a year-1900 date, which switches the date filter off and keeps
        /// every picture. Otherwise a picture is kept when its product has a document line issued
        /// from that date up to today, or, at any date, a line on a document of type 15 or 16 with
        /// status 5 or 6. NAZWA prefixes the symbol with a running number, so several pictures of
        /// one product get distinct names. NEWID gives each row a fresh GUID on every run.
        /// </summary>
        public string SelectSql
            => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
    
                SELECT
                    CAST(zd_Id AS NUMERIC(18,0)) AS ID_BLOBA,
                    CAST(tw_Id AS VARCHAR(20)) AS INDEKS_KATALOGOWY,
                    CAST(zd_Zdjecie AS VARBINARY(MAX)) AS ZDJECIE,
                    CAST(CAST(ROW_NUMBER() OVER (ORDER BY zd_IdTowar) AS VARCHAR) + '_' + tw_Symbol AS VARCHAR(100)) AS NAZWA,
                    CAST(zd_Glowne AS TINYINT) AS DOMYSLNE,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_ARTYKUL_BLOB,
                    CAST(NULL AS IMAGE) AS ZDJECIE_TMP,
                    CAST(0 AS TINYINT) AS DOMYSLNE_AUKCJE,
                    CAST(0 AS TINYINT) AS DOMYSLNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_ABSTORE,
                    CAST(1 AS TINYINT) AS DOSTEPNE_AUKCJE
                FROM tw_ZdjecieTw
                JOIN tw__Towar ON tw_Id = zd_IdTowar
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
        /// Reads each aliased column with the ReaderHelper getter matching its SQL cast: NUMERIC as
        /// decimal, VARBINARY and IMAGE as binary, TINYINT as byte. It then appends the row with
        /// Insert. Each AddColumn name repeats a SELECT alias exactly, so renaming only one side
        /// breaks the mapping.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {            
            tableData.CreateRow()
                .AddColumn("ID_BLOBA", ReaderHelper.GetDecimal(reader, "ID_BLOBA"))
                .AddColumn("INDEKS_KATALOGOWY", ReaderHelper.GetString(reader, "INDEKS_KATALOGOWY"))
                .AddColumn("ZDJECIE", ReaderHelper.GetBinary(reader, "ZDJECIE"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))                
                .AddColumn("DOMYSLNE", ReaderHelper.GetByte(reader, "DOMYSLNE"))
                .AddColumn("GUID_ARTYKUL_BLOB", ReaderHelper.GetGuid(reader, "GUID_ARTYKUL_BLOB"))
                .AddColumn("ZDJECIE_TMP", ReaderHelper.GetBinary(reader, "ZDJECIE_TMP"))
                .AddColumn("DOMYSLNE_AUKCJE", ReaderHelper.GetByte(reader, "DOMYSLNE_AUKCJE"))
                .AddColumn("DOMYSLNE_ABSTORE", ReaderHelper.GetByte(reader, "DOMYSLNE_ABSTORE"))
                .AddColumn("DOSTEPNE_ABSTORE", ReaderHelper.GetByte(reader, "DOSTEPNE_ABSTORE"))
                .AddColumn("DOSTEPNE_AUKCJE", ReaderHelper.GetByte(reader, "DOSTEPNE_AUKCJE"))
                .Insert();

            // Returns the same TableData instance it was given, now holding the inserted row, so
            // one table can be filled across all rows of a reader.
            return tableData;
        }

    }

}
