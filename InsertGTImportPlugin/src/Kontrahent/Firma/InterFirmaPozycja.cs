/*
 * Builds the INTERFIRMAPOZYCJA rows, a short list of company settings, each holding a position id
 * and a text value tied to the company id read from pd__Podmiot. SelectSql yields at most two
 * rows: the stock issue rule at position 2 and the place of issue at position 7. MapRow copies the
 * reader's current record into a new row of tableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma
{
    internal class InterFirmaPozycja : ISqlTableDefinition
	{
		public string Name => "INTERFIRMAPOZYCJA";

		public string SelectSql => @"
	           	DECLARE @FirmaID INT;
                SELECT @FirmaID = pd_Id
                FROM dbo.pd__Podmiot;

                WITH CTE_PARAMETRY_FIRMY AS 
                (
                     -- 2 - FIFO_LIFO - Zasada zdejmowania ze stanu magazynowego -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(2 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmaID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE
				                WHEN su_Algorytm = 0 THEN 'FIFO'
				                WHEN su_Algorytm = 1 THEN 'LIFO'
				                ELSE 'FIFO' END, 
		                   'FIFO' )AS VARCHAR(200)) AS [WARTOSC]  -- Wartości: 0 | 1  -- Metoda magazynowa: 1 - FIFO | 2 - LIFO 
	                FROM dbo.su_Parametr
					WHERE su_Id = 1

                    UNION ALL
		            -- 7 - MiejWystFak/Rach - Miejsce wystawienia na fakturze/rachunku -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(7 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmaID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL((SELECT TOP 1 CAST(ISNULL(adr_Miejscowosc,'') AS VARCHAR(40)) AS MIEJSCOWOSC                 
										 FROM dbo.pd__Podmiot
										 JOIN dbo.adr__Ewid ON adr_IdObiektu = pd_Id 
										 WHERE adr_TypAdresu = 8), 'Warszawa'
						   ) AS VARCHAR(200)) AS [WARTOSC]
                )

                SELECT CAST(ROW_NUMBER() OVER (ORDER BY [ID_POZYCJI]) AS NUMERIC(18,0)) AS [ID],
	                   [ID_POZYCJI],
	                   [ID_FIRMY],
	                   [WARTOSC]
                FROM CTE_PARAMETRY_FIRMY;";

		public TableData MapRow(SqlDataReader reader, TableData tableData)
		{
			tableData.CreateRow().
					AddColumn( "ID" ,  ReaderHelper.GetDecimal(reader, "ID") ).
					AddColumn( "ID_POZYCJI" ,  ReaderHelper.GetDecimal(reader, "ID_POZYCJI") ).
					AddColumn( "ID_FIRMY" ,  ReaderHelper.GetDecimal(reader, "ID_FIRMY") ).
					AddColumn( "WARTOSC" ,  ReaderHelper.GetString(reader, "WARTOSC") ).
					Insert();

			return tableData;
		}
	}
}
