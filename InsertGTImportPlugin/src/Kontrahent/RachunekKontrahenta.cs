using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent;
/// <summary>
/// Table definition that reads customer bank accounts (rb_TypObiektu = 1) for the
/// RACHUNEK_KONTRAHENTA export table. It uses the same date, tax-id and active-status tokens as the
/// delivery-address query.
/// </summary>
public class RachunekKontrahenta : ISqlTableDefinition
{
    public string Name => "RACHUNEK_KONTRAHENTA";

    /// <summary>
    /// The account number is split by position. If it starts with two letters, those letters are
    /// skipped and characters 3-4 become LK, with the rest from position 5 becoming NUMER_RACHUNKU.
    /// Otherwise the first two characters are LK and the rest from position 3 is the number. For
    /// example, "PL12345..." gives LK "12" and a number starting "345". NUMER_RB is the number
    /// without the two letters, so "PL12345..." gives "12345...". NAME falls back to the full
    /// normalised number when no bank name is set. The date token only serves to detect 1900 here:
    /// no branch compares document issue dates, so any other date leaves only the finance branch
    /// and the document branch. As in the other queries, those two branches ignore the tax-id and
    /// active flags. The customer match runs per address row inside EXISTS, so an account is
    /// returned once however many addresses the customer has.
    /// </summary>
    public string SelectSql =>
        @"
        DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
        DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
        DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

        SELECT
            CAST(rb_Id AS NUMERIC(18,0)) AS ID_RACHUNKU,
            CAST(rb_IdObiektu AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
            CAST(CASE 
                    WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                        THEN SUBSTRING(rb_NumerZnormalizowany, 5, LEN(rb_NumerZnormalizowany))
                    ELSE SUBSTRING(rb_NumerZnormalizowany, 3, LEN(rb_NumerZnormalizowany))
                END AS VARCHAR(100)) AS NUMER_RACHUNKU,
            CAST(IIF(rb_IdWaluty = '', 'PLN', rb_IdWaluty) AS VARCHAR(3)) AS SYM_WALUTY,
            CAST(0 AS NUMERIC(18,0)) AS ID_BANKU,
            CAST(CASE 
                    WHEN rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%' 
                        THEN SUBSTRING(rb_NumerZnormalizowany, 3, 2)
                    ELSE LEFT(rb_NumerZnormalizowany, 2)
                END AS VARCHAR(2)) AS LK,
            CAST(1 AS TINYINT) AS AKTYWNY,
            CAST(IIF(ISNULL(rb_Bank, '') = '', rb_NumerZnormalizowany, rb_Bank)AS VARCHAR(50)) AS NAZWA,
            CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_RACHUNEK_KONTRAHENTA,
            CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
            CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY,
            CAST(0 AS TINYINT) AS PP_BLOKADA,
            CAST(rb_IBAN AS TINYINT) AS NRB,
            CAST(IIF(rb_NumerZnormalizowany LIKE '[A-Z][A-Z]%', SUBSTRING(rb_NumerZnormalizowany, 3, LEN(rb_NumerZnormalizowany)), rb_NumerZnormalizowany) AS VARCHAR(26)) AS NUMER_RB,
            CAST(0 AS TINYINT) AS RACHUNEK_VAT
        FROM  
            rb__RachBankowy
        WHERE 
            rb_TypObiektu = 1 
            AND EXISTS
            (
                SELECT *
                FROM dbo.kh__Kontrahent
                JOIN dbo.adr__Ewid ON adr_IdObiektu = kh_Id
                WHERE 
                rb_IdObiektu = kh_Id 
                AND  
                (
                    (
                        (
                            YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                            AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                            AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                        )
                        OR  
                        EXISTS 
                        (
                            SELECT 1
                            FROM dbo.nz__Finanse
                            WHERE adr_IdObiektu = kh_Id and nzf_TypObiektu = 1
                            AND nzf_Typ in (39, 40)
                            AND nzf_Wartosc <> 0
                            AND nzf_IdAdresu = adr_Id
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
                                (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
                    ) 
                )
            )";

    /// <summary>
    /// Column names must match the aliases in SelectSql. NRB is read as a byte because the query
    /// casts rb_IBAN to TINYINT.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
            .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
            .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
            .AddColumn("NUMER_RACHUNKU", ReaderHelper.GetString(reader, "NUMER_RACHUNKU"))
            .AddColumn("SYM_WALUTY", ReaderHelper.GetString(reader, "SYM_WALUTY"))
            .AddColumn("ID_BANKU", ReaderHelper.GetDecimal(reader, "ID_BANKU"))
            .AddColumn("LK", ReaderHelper.GetString(reader, "LK"))
            .AddColumn("AKTYWNY", ReaderHelper.GetByte(reader, "AKTYWNY"))
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("GUID_RODO_RACHUNEK_KONTRAHENTA", ReaderHelper.GetGuid(reader, "GUID_RODO_RACHUNEK_KONTRAHENTA"))
            .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
            .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
            .AddColumn("PP_BLOKADA", ReaderHelper.GetByte(reader, "PP_BLOKADA"))
            .AddColumn("NRB", ReaderHelper.GetByte(reader, "NRB"))
            .AddColumn("NUMER_RB", ReaderHelper.GetString(reader, "NUMER_RB"))
            .AddColumn("RACHUNEK_VAT", ReaderHelper.GetByte(reader, "RACHUNEK_VAT"))
            .Insert();

        // Returns the same tableData so rows accumulate across calls.
        return tableData;
    }
}
