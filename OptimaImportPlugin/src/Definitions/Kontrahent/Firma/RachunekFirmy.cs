/*
 * Produces RACHUNEK_FIRMY rows, the company's accounts, from one company database. SelectSql
 * resolves the company id from the configuration database's Bazy table by database name. It then
 * joins two sources with UNION ALL: the individual tax account stored in CDN.Firma, and each bank
 * account in CDN.BnkRachunki with BRa_Typ = 2 and a non-blank number. Both halves split the stored
 * account number the same way, into a two-character LK part and the remaining digits. MapRow reads
 * one result row into a new TableData row.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// The tax account half returns a row for each CDN.Firma entry with exactly that Fir_Opis and a
    /// non-empty value, always with KOD_RACHUNKU 1, ID_BANKU 0, RODZAJ_RACHUNKU 1 and
    /// PP_RACHUNEK_VAT 0. Bank rows take KOD_RACHUNKU from ROW_NUMBER ordered by BRa_BRaID plus
    /// one, so they start at 2: ids 3, 5 and 9 give 2, 3 and 4. A blank BRa_Waluta becomes PLN, an
    /// unmatched BnkNazwy join becomes ID_BANKU 0, and AKTYWNY is 1 only when BRa_Nieaktywny is 0.
    /// </summary>
    public class RachunekFirmy : ISqlTableDefinition
    {
        public string Name => "RACHUNEK_FIRMY";

        /// <summary>
        /// Every 'PL', '-' and space is first removed from the number. If two letters still lead,
        /// they are treated as a foreign country code: LK takes characters 3 and 4, and
        /// NUMER_RACHUNKU starts at character 5. Otherwise LK takes the first two characters and
        /// the number starts at character 3. For example, 'PL12 3456 7890' becomes '1234567890',
        /// giving LK '12' and number '34567890'. 'DE12 3456' becomes 'DE123456', giving LK '12' and
        /// number '3456'. NEWID and GETDATE are evaluated on each run, so the GUID and RODO_DATA
        /// differ on every import.
        /// </summary>
        public string SelectSql => $@"
				DECLARE @FirmaID INT;

				SELECT 
					@FirmaID = Baz_BazID
				FROM 
					$ConfigurationDatabaseName.CDN.Bazy
				WHERE 
					Baz_NazwaBazy = '@DatabaseName'
					
                SELECT 
                    CAST(Fir_Numer AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST((SELECT TOP 1 WNa_Symbol FROM $ConfigurationDatabaseName.CDN.WalNazwy WHERE WNA_Wnaid = 1) AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(CASE 
                            WHEN REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', ''), 5, LEN(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', '')))
                            ELSE SUBSTRING(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', ''), 3, LEN(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', '')))
                        END AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(CASE 
                            WHEN REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', ''), 3, 2)
                            ELSE LEFT(REPLACE(REPLACE(REPLACE(Fir_Wartosc, 'PL', ''), '-', ''), ' ', ''), 2)
                        END AS VARCHAR(2)) AS LK,
                    CAST(1 AS TINYINT) AS AKTYWNY,
                    CAST(1 AS INT) AS KOD_RACHUNKU,
                    CAST('Indywidualny rachunek podatkowy firmy' AS VARCHAR(50)) AS NAZWA,
                    CAST('' AS VARCHAR(70)) AS KONTO_FK,
                    CAST(0 AS TINYINT) AS RAP_WALUTOWE,
                    CAST(0 AS TINYINT) AS DOMYSLNY_WAL,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(0 AS TINYINT) AS PP_RACHUNEK_VAT,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(1 AS TINYINT) AS RODZAJ_RACHUNKU -- 1 = Mikrorachunek
                FROM 
                    CDN.Firma                      
                WHERE 
                    Fir_Opis IN ('Indywidualny rachunek podatkowy firmy - numer rachunku')
                    AND LEN(Fir_Wartosc)>0

                UNION ALL

                SELECT 
                    CAST(BRa_BRaID AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(ISNULL(BNa_BNaId, 0) AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST( 
                         CASE 
                         WHEN BRa_Waluta = '' THEN 'PLN'
                         ELSE BRa_Waluta END
                    AS VARCHAR(3)) AS SYM_WALUTY,
                    CAST(CASE 
                            WHEN REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', ''), 5, LEN(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', '')))
                            ELSE SUBSTRING(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', ''), 3, LEN(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', '')))
                    END AS VARCHAR(100)) AS NUMER_RACHUNKU,
                    CAST(CASE 
                            WHEN REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                THEN SUBSTRING(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', ''), 3, 2)
                            ELSE LEFT(REPLACE(REPLACE(REPLACE(BRa_RachunekNr, 'PL', ''), '-', ''), ' ', ''), 2)
                    END AS VARCHAR(2)) AS LK,
                    CAST(
                         CASE
                         WHEN BRa_Nieaktywny = 0 THEN 1 
                         ELSE 0 END
                    AS TINYINT) AS AKTYWNY,
                    CAST(ROW_NUMBER() OVER (ORDER BY CAST(BRa_BRaID AS INT)) + 1 AS INT) AS KOD_RACHUNKU,
                    CAST(BRa_Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST('' AS VARCHAR(70)) AS KONTO_FK,
                    CAST(0 AS TINYINT) AS RAP_WALUTOWE,
                    CAST(0 AS TINYINT) AS DOMYSLNY_WAL,
                    CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                    CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_FIRMY,
                    CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                    CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                    CAST(BRa_SplitPay AS TINYINT) AS PP_RACHUNEK_VAT,
                    CAST(0 AS TINYINT) AS NRB,
                    CAST(0 AS TINYINT) AS RODZAJ_RACHUNKU
                FROM CDN.BnkRachunki
                LEFT JOIN CDN.BnkNazwy ON BRa_BNaID = BNa_BNaId
                WHERE BRa_Typ = 2 AND BRa_RachunekNr <> '' -- Pobieramy tylko BANKI;";

        /// <summary>
        /// Each getter matches the CAST type of its alias in SelectSql: NUMERIC(18,0) to
        /// GetDecimal, TINYINT to GetByte, INT to GetInt and UNIQUEIDENTIFIER to GetGuid. Changing
        /// a CAST there needs the matching getter here. Columns are read by alias, so the order of
        /// the SELECT list does not matter.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // SYM_WALUTY of the tax account row comes from WalNazwy id 1; if that row is absent,
            // GetString returns null and the nullable column stays empty.
            tableData.CreateRow()
                .AddColumn("ID_RACHUNKU",                  reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_FIRMY",                     reader.GetDecimal("ID_FIRMY"))
                .AddColumn("ID_BANKU",                     reader.GetDecimal("ID_BANKU"))
                .AddColumn("SYM_WALUTY",                   reader.GetString("SYM_WALUTY"))
                .AddColumn("NUMER_RACHUNKU",               reader.GetString("NUMER_RACHUNKU"))
                .AddColumn("LK",                           reader.GetString("LK"))
                .AddColumn("AKTYWNY",                      reader.GetByte("AKTYWNY"))
                .AddColumn("KOD_RACHUNKU",                 reader.GetInt("KOD_RACHUNKU"))
                .AddColumn("NAZWA",                        reader.GetString("NAZWA"))
                .AddColumn("KONTO_FK",                     reader.GetString("KONTO_FK"))
                .AddColumn("RAP_WALUTOWE",                 reader.GetByte("RAP_WALUTOWE"))
                .AddColumn("DOMYSLNY_WAL",                 reader.GetByte("DOMYSLNY_WAL"))
                .AddColumn("SYM_KRAJU",                    reader.GetString("SYM_KRAJU"))
                .AddColumn("GUID_RODO_RACHUNEK_FIRMY",     reader.GetGuid("GUID_RODO_RACHUNEK_FIRMY"))
                .AddColumn("RODO_DATA",                    reader.GetInt("RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY",          reader.GetByte("RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_RACHUNEK_VAT",              reader.GetByte("PP_RACHUNEK_VAT"))
                .AddColumn("NRB",                          reader.GetByte("NRB"))
                .AddColumn("RODZAJ_RACHUNKU",              reader.GetByte("RODZAJ_RACHUNKU"))
                .Insert();

            // The caller gets back the same TableData instance it passed in, after Insert has been
            // called on the new row.
            return tableData;
        }
    }
}
