/*
 * Turns the company's own bank accounts in rb__RachBankowy into rows for RACHUNEK_FIRMY. SelectSql
 * does all selection and derivation in SQL, and MapRow copies one reader row into tableData by
 * column alias. Only accounts with rb_Status 'N' are read: ordinary ones (rb_TypObiektu 0, not
 * individual tax) or individual tax accounts with rb_TypObiektu 3. The account number is split
 * into a two-character LK and the remaining digits, and an empty currency becomes PLN. Each row
 * gets a fresh GUID and a KOD_RACHUNKU numbered 1..n by rb_Id, and tableData carries every row
 * between calls.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Firma
{
    /// <summary>
    /// Copies active company bank accounts, including tax micro-accounts, into RACHUNEK_FIRMY under
    /// the one company id from pd__Podmiot.
    /// </summary>
    public class RachunekFirmy : ISqlTableDefinition
    {
        /// <summary>
        /// Target table name for the rows MapRow adds.
        /// </summary>
        public string Name => "RACHUNEK_FIRMY";

        // SELECT z wieloma kilkukrotnie powtarzającymi się kolumnami z perspektywy SQLa ale nie z perspektywy programu rozliczającego - ma to sens
        public string SelectSql => @"
                    DECLARE @FirmaID INT;
                    SELECT @FirmaID = pd_Id
                    FROM dbo.pd__Podmiot

                    SELECT 
                        CAST(rb_Id AS NUMERIC(18,0)) AS ID_RACHUNKU,
                        CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                        CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
                        CAST( 
                                CASE 
                                WHEN rb_IdWaluty = '' THEN 'PLN'
                                ELSE rb_IdWaluty END
                        AS VARCHAR(3)) AS SYM_WALUTY,
                        CAST(CASE 
                                WHEN REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                    THEN SUBSTRING(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', ''), 5, LEN(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', '')))
                                ELSE SUBSTRING(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', ''), 3, LEN(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', '')))
                        END AS VARCHAR(100)) AS NUMER_RACHUNKU,
                        CAST(CASE 
                                WHEN REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', '') LIKE '[A-Z][A-Z]%' 
                                    THEN SUBSTRING(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', ''), 3, 2)
                                ELSE LEFT(REPLACE(REPLACE(REPLACE(rb_Numer, 'PL', ''), '-', ''), ' ', ''), 2)
                        END AS VARCHAR(2)) AS LK,
                        CAST(
                                CASE
                                WHEN rb_Status = 'N' THEN 1 
                                ELSE 0 END
                        AS TINYINT) AS AKTYWNY,
                        CAST(ROW_NUMBER() OVER (ORDER BY CAST(rb_Id AS INT)) AS INT) AS KOD_RACHUNKU,
                        CAST(CASE 
                             WHEN rb_Nazwa = '' AND rb_IndywidualnyPodatkowy = 1 THEN 'Mikrorachunek'
                             ELSE rb_Nazwa
                        END AS VARCHAR(50)) AS NAZWA,
                        CAST('' AS VARCHAR(70)) AS KONTO_FK,
                        CAST(IIF(rb_IdWaluty <> 'PLN' AND rb_IdWaluty <> '', 1, 0) AS TINYINT) AS RAP_WALUTOWE,
                        CAST(0 AS TINYINT) AS DOMYSLNY_WAL,
                        CAST('PL' AS VARCHAR(3)) AS SYM_KRAJU,
                        CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_FIRMY,
                        CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                        CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
                        CAST(rb_RachunekVAT AS TINYINT) AS PP_RACHUNEK_VAT,
                        CAST(0 AS TINYINT) AS NRB,
                        CAST(IIF(rb_IndywidualnyPodatkowy = 1, 1, 0) AS TINYINT) AS RODZAJ_RACHUNKU -- 1 = Mikrorachunek
                    FROM rb__RachBankowy
                    WHERE (
                            rb_TypObiektu = 0 AND rb_IndywidualnyPodatkowy = 0 
                            OR  
                            rb_TypObiektu = 3 AND rb_IndywidualnyPodatkowy = 1
                          ) 
                          AND rb_Status='N';";

        /// <summary>
        /// The GetByte, GetInt and GetGuid calls follow the TINYINT, INT and UNIQUEIDENTIFIER casts
        /// in SelectSql, so a cast change needs a matching reader call here.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // Every value arrives already derived by SelectSql, so nothing is computed here.
            // NUMER_RACHUNKU and LK come from rb_Numer with 'PL', dashes and spaces removed. If
            // what is left starts with two letters, LK is characters 3–4 and the number starts at
            // 5. Otherwise LK is the first two characters and the number starts at 3. Example:
            // 'PL12-3456 7890' becomes '1234567890', giving LK '12' and NUMER_RACHUNKU '34567890',
            // while 'DE89 3704 0044' gives LK '89' and '37040044'. AKTYWNY is 1 on every row,
            // since the query keeps only status 'N'. ID_FIRMY is NULL when pd__Podmiot has no row.
            tableData.CreateRow()
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
                .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
                .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
                .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
                .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
                .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
                .AddColumn("KOD_RACHUNKU", ReaderHelper.GetInt(reader, "KOD_RACHUNKU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KONTO_FK", ReaderHelper.GetString(reader, "KONTO_FK"))
                .AddColumn("RAP_WALUTOWE", ReaderHelper.GetByte(reader, "RAP_WALUTOWE"))
                .AddColumn("DOMYSLNY_WAL", ReaderHelper.GetByte(reader, "DOMYSLNY_WAL"))
                .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
                .AddColumn("GUID_RODO_RACHUNEK_FIRMY", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_FIRMY"))
                .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
                .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
                .AddColumn("PP_RACHUNEK_VAT", ReaderHelper.GetByte(reader, "PP_RACHUNEK_VAT"))
                .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
                .AddColumn("RODZAJ_RACHUNKU", ReaderHelper.GetByte(reader, "RODZAJ_RACHUNKU"))
                .Insert();

            // Returns the same tableData it was given, now holding one more row, so the caller
            // keeps a single collection across all reader rows. RODO_DATA in that row is the day
            // count from 1800-12-28 to the server's current date.
            return tableData;
        }
    }
}
