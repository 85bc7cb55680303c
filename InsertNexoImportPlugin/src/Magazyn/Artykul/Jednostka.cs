/*
 * Builds JEDNOSTKA unit rows in two parts joined by UNION: every general unit of measure, then
 * per-article units that have a conversion entry. The query first reads the highest general unit
 * id and the owning company's id into variables, and both parts use them. MapRow copies each
 * result row into tableData under the query's aliases.
 */
using Shared.PluginCore.Helpers;
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Magazyn.Artykul;

public class Jednostka : ISqlTableDefinition
{
    public string Name => "JEDNOSTKA";

    public string SelectSql => @"
                DECLARE @ArticlesTransactionsFromDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$ArticlesTransactionsFromDate' AS DATE), 104), '1900-01-01') AS DATE);
                
                DECLARE @MaxID NUMERIC(18,0);

                SELECT @MaxID = ISNULL(MAX(JednostkiMiar.Id), 0)
                FROM [ModelDanychContainer].[JednostkiMiar]

                DECLARE @FirmaID INT;
                SELECT @FirmaID = Podmioty.Id
                FROM [ModelDanychContainer].[Podmioty] 
                WHERE [Podmioty].[Typ] = 2 -- Firma
			        AND [Podmioty].[Podtyp] = 11 -- Moja firma 
                    AND [Podmioty].[Aktywny] = 1

                SELECT DISTINCT 
                        CAST(JednostkiMiar.Id AS NUMERIC(18,0)) AS ID_JEDNOSTKI,    
                        CAST(NULL AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(JednostkiMiar.Nazwa AS VARCHAR(20)) AS NAZWA,
                        CAST(JednostkiMiar.Symbol AS VARCHAR(10)) AS SKROT,
                        CAST(1 AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        GETDATE() AS LAST_MODIFIED,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM [ModelDanychContainer].[JednostkiMiar]

                    UNION

                    SELECT
                        CAST(ROW_NUMBER() OVER (ORDER BY JednostkiMiarAsortymentow.Id) + @MaxID AS NUMERIC(18,0)) AS ID_JEDNOSTKI,  
                        CAST(JednostkiMiarAsortymentow.Asortyment_Id AS NUMERIC(18,0)) AS ID_ARTYKULU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(JednostkiMiar.Nazwa AS VARCHAR(20)) AS NAZWA,
                        CAST(CONCAT(JednostkiMiar.Symbol, ';') AS VARCHAR(10)) AS SKROT,
                        CAST(LiczbaJednostkiNadrzednej AS DECIMAL(16,6)) AS PRZELICZNIK,
                        CAST(1 AS TINYINT) AS PODZIELNA,
                        CAST(0 AS TINYINT) AS WZORZEC_INNEJ,
                        GETDATE() AS LAST_MODIFIED,
                        CAST(0 AS TINYINT) AS ARCHIWALNA
                    FROM [ModelDanychContainer].[JednostkiMiarAsortymentow]
                    JOIN [ModelDanychContainer].[JednostkiMiar] ON JednostkiMiarAsortymentow.JednostkaMiary_Id = JednostkiMiar.Id
                    JOIN [ModelDanychContainer].[PrzelicznikiJednostekMiarAsortymentu] ON JednostkiMiarAsortymentow.Id = PrzelicznikiJednostekMiarAsortymentu.JednostkaPodrzedna_Id
                    WHERE JednostkiMiarAsortymentow.AsortymentPodstawowej_Id IS NULL";

    /// <summary>
    /// Copies the current reader row into a new tableData row by alias and returns the tableData it
    /// received. ID_ARTYKULU is NULL for general units and holds the article id for article units.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Every AddColumn name must match a SelectSql alias, so the two must change together.
        tableData.CreateRow()
            .AddColumn("ID_JEDNOSTKI", ReaderHelper.GetDecimal(reader, "ID_JEDNOSTKI"))
            .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
            .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("SKROT", ReaderHelper.GetString(reader, "SKROT"))
            .AddColumn("PRZELICZNIK", ReaderHelper.GetDecimal(reader, "PRZELICZNIK"))
            .AddColumn("PODZIELNA", ReaderHelper.GetByte(reader, "PODZIELNA"))
            .AddColumn("WZORZEC_INNEJ", ReaderHelper.GetByte(reader, "WZORZEC_INNEJ"))
            .AddColumn("ARCHIWALNA", ReaderHelper.GetByte(reader, "ARCHIWALNA"))
            .Insert();

        // The same instance is handed back, now holding the inserted row.
        return tableData;
    }
}
