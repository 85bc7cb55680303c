/*
 * Collects a fixed set of company settings from an Optima database into INTERFIRMAPOZYCJA rows.
 * SelectSql builds one CTE of UNION ALL branches. Each branch yields the setting for one
 * ID_POZYCJI, taken from CDN.Firma entries picked by Fir_Numer, from the current stamp in
 * CDN.Pieczatki, from CDN.DefAtrybuty or from the unit groups in CDN.Grupy, and each row is tagged
 * with the company id found in the configuration database. The final SELECT numbers the collected
 * rows into ID, and MapRow copies the four columns of each reader row into one new table row.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Builds the company configuration rows for INTERFIRMAPOZYCJA, one row per setting, each keyed
    /// by ID_POZYCJI and tagged with the company id looked up in the configuration database by
    /// database name.
    /// </summary>
    internal class InterFirmaPozycja : ISqlTableDefinition
    {
        public string Name => "INTERFIRMAPOZYCJA";

        /// <summary>
        /// Branch row counts differ. Branches reading CDN.Firma by Fir_Numer yield one row per
        /// matching entry and none when the entry is missing, which no ISNULL can replace. Items 7,
        /// 41 and 135 have no FROM and always yield one row. Item 42 yields none when CDN.Grupy has
        /// no type 32 group. Items 395 and 396 read the same entry 1721, so they always carry the
        /// same value. ID is ROW_NUMBER by ID_POZYCJI, so with all eight items present, 2, 7, 40,
        /// 41, 42, 135, 395 and 396 get IDs 1 to 8. A missing item shifts every later ID down by
        /// one.
        /// </summary>
        public string SelectSql => $@"
	            DECLARE @FirmID INT;

				SELECT 
					@FirmID = Baz_BazID
				FROM 
					$ConfigurationDatabaseName.CDN.Bazy
				WHERE 
					Baz_NazwaBazy = '@DatabaseName';

                WITH CTE_PARAMETRY_FIRMY AS 
                (
                     -- 2 - FIFO_LIFO - Zasada zdejmowania ze stanu magazynowego -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(2 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE
			                WHEN Fir_Wartosc = '1' THEN 'FIFO'
			                WHEN Fir_Wartosc = '2' THEN 'LIFO'
			                ELSE 'FIFO' END, 
		                   'FIFO' )AS VARCHAR(200)) AS [WARTOSC]  -- Wartości: 1 | 2 | 3  -- Metoda magazynowa: 1 - FIFO | 2 - LIFO | 3 - AVCO -- W ralsavel nie ma takiego typu jak AVCO -- Jeżeli AVCO to ustawiamy FIFO

	                FROM CDN.Firma 
	                WHERE Fir_Numer = 1352 -- AND Fir_Opis = 'Metoda rozliczania kosztu Wlasnego'

	                UNION ALL

	                -- 395 - SystemKaucyjny - Obsługa systemu kaucyjnego -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(395 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE
			                WHEN Fir_Wartosc = '0' THEN 'Nie'
			                WHEN Fir_Wartosc = '1' THEN 'Tak'
			                ELSE 'Nie' END, 
		                   'Nie' )AS VARCHAR(200)) AS [WARTOSC]  -- Wartości: 0 | 1  -- Obsługa opakowań kaucjonowanych: 0 - Nie | 1 - Tak 
	                FROM CDN.Firma 
	                WHERE Fir_Numer = 1721 -- AND Fir_Opis = 'Obsługa opakowań kaucjonowanych'

	                UNION ALL

	                -- 396 - SystemKaucyjnyZam - System kaucyjny do zamówień -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(396 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE
			                WHEN Fir_Wartosc = '0' THEN 'Nie'
			                WHEN Fir_Wartosc = '1' THEN 'Tak'
			                ELSE 'Nie' END, 
		                   'Nie' )AS VARCHAR(200)) AS [WARTOSC]  -- Wartości: 0 | 1  -- Obsługa opakowań kaucjonowanych: 0 - Nie | 1 - Tak 
	                FROM CDN.Firma 
	                WHERE Fir_Numer = 1721 -- AND Fir_Opis = 'Obsługa opakowań kaucjonowanych'

	                UNION ALL
	
	                -- 40 - NumKodKres - Numeracja kodu kreskowego -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(40 AS NUMERIC(18,0)) AS [ID_POZYCJI], 
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE
			                WHEN Fir_Wartosc = '0' THEN 'ręczna'
			                WHEN Fir_Wartosc = '1' THEN 'automatyczna'
			                ELSE 'ręczna' END, 
		                   'ręczna' )AS VARCHAR(200)) AS [WARTOSC]  -- Wartości: 0 | 1  1  Generuj EAN przy dodawaniu nowej karty 0 - ręczna | 1 - automatyczna
	                FROM CDN.Firma 
	                WHERE Fir_Numer = 3054 -- AND Fir_Opis = 'Generuj EAN przy dodawaniu nowej karty'

	                UNION ALL
		            -- 41 - FormKodKres - Format kodu kreskowego nadawanego automatycznie -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(41 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL((SELECT
					                CASE EAN.Fir_Wartosc
						                WHEN 1 THEN '#######K'  -- EAN-8
						                WHEN 2 THEN CONCAT(OD.Fir_Wartosc, REPLICATE('#', 12 - LEN(OD.Fir_Wartosc)), 'K') -- EAN-13
						                WHEN 3 THEN CONCAT('#', OD.Fir_Wartosc, REPLICATE('#', 12 - LEN(OD.Fir_Wartosc)), 'K') -- EAN-14
						                ELSE '590#########K' -- domyślna maska
					                END
				                FROM CDN.Firma AS EAN
				                JOIN CDN.Firma AS OD ON OD.Fir_Numer = 2130 
										                --AND OD.Fir_Opis = 'Generowanie kodów EAN - Od'
				                WHERE EAN.Fir_Numer = 2129),
								                  --AND EAN.Fir_Opis = 'Generowanie kodów EAN. 1 - EAN-8, 2 - EAN-13, 3 - EAN-14';), 
		                   '590#########K') AS VARCHAR(200)) AS [WARTOSC]

                    UNION ALL
		            -- 7 - MiejWystFak/Rach - Miejsce wystawienia na fakturze/rachunku -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT CAST(7 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL((SELECT TOP 1 CAST(ISNULL(PC_Miasto,'') AS VARCHAR(40)) AS MIEJSCOWOSC                 
										FROM CDN.Pieczatki 
										WHERE PC_DataDo = CONVERT(DATETIME, '2999-12-31 00:00:00.000', 120)), 'Warszawa'
						   ) AS VARCHAR(200)) AS [WARTOSC]

	                UNION ALL

                    -- 135 - RemWRozbNaNrSerii - Obsługa numerów serii i dat ważności,
	                SELECT CAST(135 AS NUMERIC(18,0)) AS [ID_POZYCJI],
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CASE 
					                   WHEN EXISTS (SELECT * FROM CDN.DefAtrybuty WHERE DeA_CzyPrzenosicNaDostawy = 1 AND DeA_CzyObowiazkowyDostawy = 1) THEN 'Tak'
					                   ELSE 'Nie'
					                   END ,
		                   'Nie') AS VARCHAR(200)) AS [WARTOSC] 

	                UNION ALL

	                -- 42 - DomJedMag - Domyślna jednostka magazynowania -- ID W RALSAVEL POLA W TABELI POZYCJAKONFIG,
	                SELECT * FROM (SELECT TOP 1 CAST(42 AS NUMERIC(18,0)) AS [ID_POZYCJI], 
		                   CAST(@FirmID AS NUMERIC(18,0)) AS [ID_FIRMY],
		                   CAST(ISNULL(CAST(Gru_Nazwa AS VARCHAR(10)),'szt.' )AS VARCHAR(200)) AS [WARTOSC]  
	                FROM CDN.Grupy 
                    WHERE Gru_Typ = 32 --AND MIN(Gru_GruID)  -- Jednostki miar
	                ORDER BY Gru_GruID ASC) AS JEDNOSTKA
                )

                SELECT CAST(ROW_NUMBER() OVER (ORDER BY [ID_POZYCJI]) AS NUMERIC(18,0)) AS [ID],
	                   [ID_POZYCJI],
	                   [ID_FIRMY],
	                   [WARTOSC]
                FROM CTE_PARAMETRY_FIRMY
               ";

        /// <summary>
        /// In the query, item 41's EAN-13 mask for a prefix entry '590' is '590' plus nine '#' and
        /// 'K', 13 characters, and EAN-14 puts one more '#' in front. If entry 2129 or 2130 is
        /// missing, the subquery is NULL and the default mask is used. If the join gives more than
        /// one row, the scalar subquery raises an error for the whole query. Item 7 falls back to
        /// its default city only when no current stamp exists, since a stamp with a NULL city
        /// already yields ''.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // GetString on WARTOSC assumes it is never NULL. Every branch wraps its value in
            // ISNULL except item 41's inner CASE, whose NULL is also caught by the outer ISNULL.
            tableData.CreateRow()
                .AddColumn("ID",               reader.GetDecimal("ID"))
                .AddColumn("ID_POZYCJI",       reader.GetDecimal("ID_POZYCJI"))
                .AddColumn("ID_FIRMY",         reader.GetDecimal("ID_FIRMY"))
                .AddColumn("WARTOSC",          reader.GetString("WARTOSC"))
                .Insert();

            // Returns the TableData it was given with one row added for the current reader row, so
            // successive calls build up all setting rows in that one object.
            return tableData;
        }
    }
}
