/*
 * Produces the REM_ARTYKUL rows, one for each stock entry that the source procedure reports for an
 * article and warehouse pair. SelectSql runs as a single batch. It walks tw_Stan with a cursor,
 * calls spSub_InfTwStany for every pair and collects the output in a temp table tagged with that
 * pair. It then joins the collected rows to the article and its purchase VAT rate and casts each
 * column to a fixed name and type. MapRow reads one result row by those column names and appends
 * it to the TableData. The aliases and casts in the final SELECT and the getters in MapRow must
 * therefore change together.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Text;

namespace InsertGTImportPlugin.Definitions.Stan
{
    /// <summary>
    /// Several output columns are constants: ID_DOK_MAGAZYNOWEGO, ID_KATEGORII and ID_DOK_MAG_OLD
    /// are 1, and STAN and WYKONANY are 0. Both index columns hold the article id as text. NAZWA
    /// keeps at most 40 characters, because CAST to VARCHAR(40) cuts longer names. VAT_ZAKUPU turns
    /// the rate into text; for example, a rate of 23 gives '23 ', padded to CHAR(3).
    /// </summary>
    public class RemArtykul : ISqlTableDefinition
    {
        public string Name => "REM_ARTYKUL";

        public string SelectSql => $@" 
                    DECLARE @MaxID NUMERIC(18,0) = 0;
                    DECLARE @FirmaID INT;
                    SELECT @FirmaID = pd_Id
                    FROM dbo.pd__Podmiot;

                    DROP TABLE IF EXISTS #TempTable;
                    DROP TABLE IF EXISTS #ProcResult;

                    CREATE TABLE #TempTable
                    (
                        TowId INT,
                        MagId INT,

                        dok_Id INT,
                        dok_DataWyst DATETIME,
                        dok_NrPelny NVARCHAR(100),
                        NUMER_PELNY_ORYG NVARCHAR(100),
                        Nazwa NVARCHAR(255),
                        mr_Ilosc DECIMAL(18,2),
                        mr_Pozostalo DECIMAL(18,2),
                        mr_Cena DECIMAL(18,2),
                        ob_NumerSeryjny NVARCHAR(100),
                        ob_Opis NVARCHAR(255),
                        mr_Termin DATETIME
                    );

                    CREATE TABLE #ProcResult
                    (
                        dok_Id INT,
                        dok_DataWyst DATETIME,
                        dok_NrPelny NVARCHAR(100),
                        NUMER_PELNY_ORYG NVARCHAR(100),
                        Nazwa NVARCHAR(255),
                        mr_Ilosc DECIMAL(18,2),
                        mr_Pozostalo DECIMAL(18,2),
                        mr_Cena DECIMAL(18,2),
                        ob_NumerSeryjny NVARCHAR(100),
                        ob_Opis NVARCHAR(255),
                        mr_Termin DATETIME
                    );

                    DECLARE @TowId INT;
                    DECLARE @MagId INT;

                    DECLARE cur CURSOR LOCAL FAST_FORWARD FOR
                    SELECT st_TowId, st_MagId
                    FROM tw_Stan;

                    OPEN cur;
                    FETCH NEXT FROM cur INTO @TowId, @MagId;

                    WHILE @@FETCH_STATUS = 0
                    BEGIN
                        TRUNCATE TABLE #ProcResult;

                        INSERT INTO #ProcResult
                        EXEC spSub_InfTwStany @TowId, @MagId, '', 1;

                        INSERT INTO #TempTable
                        SELECT 
                            @TowId,
                            @MagId,
                            *
                        FROM #ProcResult;

                        FETCH NEXT FROM cur INTO @TowId, @MagId;
                    END

                    CLOSE cur;
                    DEALLOCATE cur;

                    WITH JednostkiCTE AS
                    (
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
                    ),

                    CTE_JM AS (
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
                        FROM JednostkiCTE
                    )

                    SELECT
                        CAST(ROW_NUMBER() OVER (ORDER BY TowId, MagId) AS NUMERIC(18,0)) AS [ID_POZYCJI],
                        CAST(1 AS NUMERIC(18,0)) AS [ID_DOK_MAGAZYNOWEGO],
                        CAST(TowId AS NUMERIC(18,0)) AS [ID_ARTYKULU],
                        CAST(MagId AS NUMERIC(18,0)) AS [ID_MAGAZYNU],
                        CAST(1 AS NUMERIC(18,0)) AS [ID_KATEGORII],
                        CAST(CAST(VAT_ZAKUPU.vat_Stawka AS INT) AS CHAR(3)) AS [VAT_ZAKUPU],
                        CAST(tw_Nazwa AS VARCHAR(40)) AS [NAZWA],
                        CAST(NULL AS VARCHAR(40)) AS [NAZWA2],
                        CAST(TowId AS VARCHAR(20)) AS [INDEKS_KATALOGOWY],
                        CAST(TowId AS VARCHAR(20)) AS [INDEKS_HANDLOWY],
                        CAST('Towar' AS VARCHAR(10)) AS [RODZAJ],
                        CAST(ROUND(mr_Cena, 2) AS DECIMAL(18,4)) AS [CENA_ZAKUPU_NETTO],
                        CAST(ROUND(mr_Cena * (1 + ISNULL(VAT_ZAKUPU.vat_Stawka, 1) / 100), 2) AS DECIMAL(18,4)) AS [CENA_ZAKUPU_BRUTTO],   
                        CAST(0 AS DECIMAL(18,6)) AS [STAN],
                        CAST(mr_Pozostalo AS DECIMAL(18,6)) AS [STAN_PO],
                        CAST(tw_JednMiary AS VARCHAR(10)) AS [JEDNOSTKA],
                        CAST(IIF(tw_JednMiary = tw_JednMiary,1.000000,1/1) AS FLOAT) AS [PRZELICZNIK],
                        CAST(1 AS NUMERIC(18,0)) AS [ID_DOK_MAG_OLD],
                        CAST(ob_NumerSeryjny AS VARCHAR(50)) AS [NR_SERII],
                        CAST(DATEDIFF(DAY, '1800-12-28', mr_Termin) AS INT) AS DATA_WAZNOSCI,
                        CAST(NULL AS NUMERIC(18,0)) AS [ID_POZ_DOK_MAG],
                        CAST(DATEDIFF(DAY, '1800-12-28', dok_DataWyst) AS INT) AS [DATA],
                        CAST(NULL AS VARCHAR(30)) AS [NR_DOSTAWY],
                        CAST(0 AS TINYINT) AS [WYKONANY]
                    FROM #TempTable
                    JOIN tw__Towar ON tw_Id = TowId
                    LEFT JOIN sl_StawkaVAT AS VAT_ZAKUPU ON tw_IdVatZak = VAT_ZAKUPU.vat_Id";


        /// <summary>
        /// Reads only the reader's current row and never calls Read, so advancing through the
        /// result is left to the caller. It writes the same 24 column names that the query emits.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Each getter follows the SQL cast of its column: NUMERIC uses GetDecimal, VARCHAR and
            // CHAR use GetString, FLOAT uses GetDouble, INT uses GetInt and TINYINT uses GetByte.
            // Renaming an alias or changing a cast in SelectSql means changing the matching line
            // here.
            tableData.CreateRow()
                .AddColumn("ID_POZYCJI", ReaderHelper.GetDecimal(reader, "ID_POZYCJI"))
                .AddColumn("ID_DOK_MAGAZYNOWEGO", ReaderHelper.GetDecimal(reader, "ID_DOK_MAGAZYNOWEGO"))
                .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
                .AddColumn("ID_MAGAZYNU", ReaderHelper.GetDecimal(reader, "ID_MAGAZYNU"))
                .AddColumn("ID_KATEGORII", ReaderHelper.GetDecimal(reader, "ID_KATEGORII"))
                .AddColumn("VAT_ZAKUPU", ReaderHelper.GetString(reader, "VAT_ZAKUPU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("NAZWA2", ReaderHelper.GetString(reader, "NAZWA2"))
                .AddColumn("INDEKS_KATALOGOWY", ReaderHelper.GetString(reader, "INDEKS_KATALOGOWY"))
                .AddColumn("INDEKS_HANDLOWY", ReaderHelper.GetString(reader, "INDEKS_HANDLOWY"))
                .AddColumn("RODZAJ", ReaderHelper.GetString(reader, "RODZAJ"))
                .AddColumn("CENA_ZAKUPU_NETTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_NETTO"))
                .AddColumn("CENA_ZAKUPU_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_ZAKUPU_BRUTTO"))
                .AddColumn("STAN", ReaderHelper.GetDecimal(reader, "STAN"))
                .AddColumn("STAN_PO", ReaderHelper.GetDecimal(reader, "STAN_PO"))
                .AddColumn("JEDNOSTKA", ReaderHelper.GetString(reader, "JEDNOSTKA"))
                .AddColumn("PRZELICZNIK", ReaderHelper.GetDouble(reader, "PRZELICZNIK"))
                .AddColumn("ID_DOK_MAG_OLD", ReaderHelper.GetDecimal(reader, "ID_DOK_MAG_OLD"))
                .AddColumn("NR_SERII", ReaderHelper.GetString(reader, "NR_SERII"))
                .AddColumn("DATA_WAZNOSCI", ReaderHelper.GetInt(reader, "DATA_WAZNOSCI"))
                .AddColumn("ID_POZ_DOK_MAG", ReaderHelper.GetDecimal(reader, "ID_POZ_DOK_MAG"))
                .AddColumn("DATA", ReaderHelper.GetInt(reader, "DATA"))
                .AddColumn("NR_DOSTAWY", ReaderHelper.GetString(reader, "NR_DOSTAWY"))
                .AddColumn("WYKONANY", ReaderHelper.GetByte(reader, "WYKONANY"))
                .Insert();

            // Returns the same TableData instance it received, so the caller keeps using one table
            // across all rows.
            return tableData;
        }

    }
}
