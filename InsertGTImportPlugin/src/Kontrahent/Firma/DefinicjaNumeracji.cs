/*
 * Builds DEFINICJA_NUMERACJI rows that describe document numbering schemes, one per matching
 * parameter row in dbo.vwNrParametr. SelectSql maps each source document type np_Typ to a target
 * type id, a document group and a format string. It also attaches the highest document number
 * issued this year for that type. Which types are exported is decided by three flags embedded in
 * the query text as $-prefixed placeholders. MapRow copies the resulting columns by alias into a
 * TableData row.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Tabela DEFINICJA_NUMERACJI - Tabela zawierająca opis definicji numeracji dokumentów.
    /// </summary>
    public class DefinicjaNumeracji : ISqlTableDefinition  
    {
        /// <summary>
        /// Name identifies the target table; the columns MapRow writes are exactly those aliased in
        /// SelectSql.
        /// </summary>
        public string Name => "DEFINICJA_NUMERACJI";

        public string SelectSql => @"
                DECLARE @TransferTradeDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferTradeDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferWarehouseDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferWarehouseDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);
                DECLARE @TransferOrdersDocumentsNumbering BIT = TRY_CAST(CASE WHEN LOWER('$TransferOrdersDocumentsNumbering') = 'true' THEN 1 ELSE 0 END AS BIT);

                DECLARE	@RokKal NVARCHAR(20) = '$$$$';
				DECLARE	@Miesiac CHAR(2) = '@@';
				DECLARE	@RokObr NVARCHAR(5) = '';
				DECLARE	@Magazyn NVARCHAR(5) = '*';

                DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot

                SELECT CAST(@FirmaID AS NUMERIC(18,0)) AS [ID_FIRMY],
		               CAST(
		               CASE 
			                WHEN np_Typ = 2  THEN 1 -- F/######/$$  FV
			                WHEN np_Typ = 6  THEN 3 -- FK/######/$$ FVk
			                WHEN np_Typ = 21 THEN 6 -- P/######/$$ PR
			                WHEN np_Typ = 1  THEN 2 -- FZ/######/$$ FZ 
			                WHEN np_Typ = 5  THEN 4 -- FZk/######/$$ FZk
			                WHEN np_Typ = 16 THEN 12 -- ZO #####/$$ ZO 
			                WHEN np_Typ = 15 THEN 13 -- ZD #####/$$ ZD
			                WHEN np_Typ = 16 THEN 23 -- BZO #####/$$ BZO 
			                WHEN np_Typ = 15 THEN 24 -- BZD #####/$$ BZD 
			                WHEN np_Typ = 13 THEN 19 -- RW #####/$$ RW 
			                WHEN np_Typ = 12 THEN 20 -- PW #####/$$ PW 
			                WHEN np_Typ = 10 THEN 2 -- PZ ####/$$ PZ 
			                WHEN np_Typ = 11 THEN 1 -- WZ ####/$$ WZ 
			                ELSE -100
                       END AS NUMERIC(18,0)) AS ID_TYPU, 

		               CAST(CASE 
			                WHEN np_Typ = 2  THEN 4 -- F/######/$$  FV
			                WHEN np_Typ = 6  THEN 4 -- FK/######/$$ FVk
			                WHEN np_Typ = 21 THEN 4 -- P/######/$$ PR
			                WHEN np_Typ = 1  THEN 4 -- FZ/######/$$ FZ 
			                WHEN np_Typ = 5  THEN 4 -- FZk/######/$$ FZk
			                WHEN np_Typ = 16 THEN 2 -- ZO #####/$$ ZO 
			                WHEN np_Typ = 15 THEN 2 -- ZD #####/$$ ZD
			                WHEN np_Typ = 16 THEN 2 -- BZO #####/$$ BZO 
			                WHEN np_Typ = 15 THEN 2 -- BZD #####/$$ BZD 
			                WHEN np_Typ = 13 THEN 1 -- RW #####/$$ RW  
			                WHEN np_Typ = 12 THEN 1 -- PW #####/$$ PW 
			                WHEN np_Typ = 10 THEN 1 -- PZ ####/$$ PZ 
			                WHEN np_Typ = 11 THEN 1 -- WZ ####/$$ WZ 

			                ELSE -100
                       END AS TINYINT) AS DOKUMENT,
			           CAST((SELECT TOP 1 ISNULL(MAX(dok_Nr), 0) FROM dbo.dok__Dokument WHERE dok_Typ = np_Typ AND YEAR(dok_DataWyst) = YEAR(GETDATE())) AS NUMERIC(18,0)) AS [ID_ZASOBU], -- Tu wprowadzamy ostatni numer dokumentu w generatorze będzie to pole przetworzone
			           CAST(
                       CASE 
			                    WHEN np_Typ = 2  THEN 'FS ' -- F/######/$$  FV
			                    WHEN np_Typ = 6  THEN 'KFS ' -- FK/######/$$ FVk
			                    WHEN np_Typ = 21 THEN 'PA ' -- P/######/$$ PR
			                    WHEN np_Typ = 1  THEN 'FZ ' -- FZ/######/$$ FZ 
			                    WHEN np_Typ = 5  THEN 'KFZ ' -- FZk/######/$$ FZk
			                    WHEN np_Typ = 16 THEN 'ZK ' -- ZO #####/$$ ZO 
			                    WHEN np_Typ = 15 THEN 'ZD ' -- ZD #####/$$ ZD
			                    WHEN np_Typ = 16 THEN 'B' -- BZO #####/$$ BZO 
			                    WHEN np_Typ = 15 THEN 'B' -- BZD #####/$$ BZD 
			                    WHEN np_Typ = 13 THEN 'RW ' -- RW #####/$$ RW  
			                    WHEN np_Typ = 12 THEN 'PW ' -- PW #####/$$ PW 
			                    WHEN np_Typ = 10 THEN 'PZ ' -- PZ ####/$$ PZ 
			                    WHEN np_Typ = 11 THEN 'WZ ' -- WZ ####/$$ WZ 
                                END 
                                +
                                -- Numer kolejny
                                '######' +
                                -- Symbol użytkownika
                                CASE 
                                    WHEN np_NrSymbolRej = 1 
                                    THEN '/' + @Magazyn
                                    ELSE '' 
                                END +
                                -- Miesiąc
                                CASE 
                                    WHEN np_NrMiesiac = 1 
                                    THEN '/' + @Miesiac
                                    ELSE '' 
                                END +
                                -- Rok
                                CASE 
                                    WHEN np_NrRok = 1 
                                    THEN '/' + @RokKal
                                    ELSE '' 
                                END AS VARCHAR(50)) AS [FORMAT],
			            CAST(0 AS TINYINT) AS [OKRESNUMERACJI],
			            CAST(0 AS TINYINT) AS [PARAMETR1],
			            CAST(0 AS TINYINT) AS [PARAMETR2]
                FROM dbo.vwNrParametr
                WHERE
                dbo.fnNazwaDokumentu(np_Typ) IN (
                    'Faktura VAT sprzedaży',
                    'Faktura VAT zakupu',
                    'Paragon',
                    'Korekta faktury VAT sprzedaży',
                    'Korekta faktury VAT zakupu',
                    'Zamówienie od klienta',
                    'Zamówienie do dostawcy',
                    'Rozchód wewnętrzny',
                    'Przychód wewnętrzny',
                    'Przyjęcie zewnętrzne',
                    'Wydanie zewnętrzne'
                )
                AND 
                (
                    (@TransferTradeDocumentsNumbering = 1 AND np_Typ IN (1, 2, 5, 6, 21))
                    OR 
                    (@TransferWarehouseDocumentsNumbering = 1 AND np_Typ IN (10, 11, 12, 13))
                    OR
                    (@TransferOrdersDocumentsNumbering = 1 AND np_Typ IN (15, 16))
                )

          ";

        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Columns are read by alias. ID_TYPU and ID_ZASOBU come back as NUMERIC and are read
            // as decimals, while DOKUMENT and the three trailing columns come as TINYINT and are
            // read as bytes. OKRESNUMERACJI, PARAMETR1 and PARAMETR2 are always 0 from the query.
            tableData.CreateRow()
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("DOKUMENT", ReaderHelper.GetByte(reader, "DOKUMENT"))
                .AddColumn("ID_TYPU", ReaderHelper.GetDecimal(reader, "ID_TYPU"))
                .AddColumn("ID_ZASOBU", ReaderHelper.GetDecimal(reader, "ID_ZASOBU"))
                .AddColumn("FORMAT", ReaderHelper.GetString(reader, "FORMAT"))
                .AddColumn("OKRESNUMERACJI", ReaderHelper.GetByte(reader, "OKRESNUMERACJI"))
                .AddColumn("PARAMETR1", ReaderHelper.GetByte(reader, "PARAMETR1"))
                .AddColumn("PARAMETR2", ReaderHelper.GetByte(reader, "PARAMETR2"))
                .Insert();
            
            // Returns the caller's TableData, so rows from successive reader rows accumulate in
            // one instance.
            return tableData;
        }
    }
}
