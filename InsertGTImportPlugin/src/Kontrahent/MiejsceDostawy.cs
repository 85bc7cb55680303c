/*
 * Builds delivery-address rows for MIEJSCE_DOSTAWY from two sources joined by UNION inside
 * CTE_MIEJSCE_DOSTAWY: the customer's own adr__Ewid records, and addresses reached through
 * kh_AdresyDostawy and adr_Historia. Both branches share one inclusion test and one column shape,
 * so a change to a column or to the filter has to be made in both. The outer SELECT replaces the
 * source ids with a fresh sequence ordered by them, e.g. source ids 3 and 7 become 1 and 2. MapRow
 * then copies each resulting row into tableData by alias. Three literals starting with $ set the
 * date floor and the two skip flags.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Data;

namespace InsertGTImportPlugin.Definitions.Kontrahent;
/// <summary>
/// Table definition that reads customer delivery addresses for the MIEJSCE_DOSTAWY export table. It
/// draws on two sources: the customer's own address records of types 1 and 11, and the delivery
/// addresses linked through the address-history table.
/// </summary>
public class MiejsceDostawy : ISqlTableDefinition
{
    /// <summary>
    /// Target table name for the rows MapRow adds.
    /// </summary>
    public string Name => "MIEJSCE_DOSTAWY";

    /// <summary>
    /// The date literal goes through TRY_CAST, so any text that is not a date falls back to
    /// 1900-01-01, which switches the date test off. Each skip flag is 1 only for 'true' in any
    /// letter case. An address passes when the flags allow it and either no date is set or the
    /// customer has a document issued from that date up to today. It also passes, regardless of the
    /// flags, when nz__Finanse holds a nonzero type 39 or 40 value for it, or when the customer is
    /// on a type 15 or 16 document with status 5 or 6.
    /// </summary>
    public string SelectSql =>
    @"
        DECLARE @CustomersTransactionsFromlDate DATE = TRY_CAST(ISNULL(TRY_CONVERT(DATE, TRY_CAST('$CustomersTransactionsFromlDate' AS DATE), 104), '1900-01-01') AS DATE);
        DECLARE @SkipContractorsWithoutTaxId BIT = TRY_CAST(CASE WHEN LOWER('$SkipContractorsWithoutTaxId') = 'true' THEN 1 ELSE 0 END AS BIT);
        DECLARE @SkipInactiveContractors BIT = TRY_CAST(CASE WHEN LOWER('$SkipInactiveContractors') = 'true' THEN 1 ELSE 0 END AS BIT);

        WITH CTE_MIEJSCE_DOSTAWY AS 
        (
            SELECT
                CAST(adr_Id AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY,
                CAST(adr_IdObiektu AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                CAST(IIF(pa_KodPanstwaISO = '', IIF(pa_Nazwa = 'Polska', 'PL',pa_KodPanstwaISO), pa_KodPanstwaISO) AS VARCHAR(3)) AS SYM_KRAJU,
                CAST(adr_Kod AS VARCHAR(20)) AS KOD_POCZTOWY,
                CAST(adr_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                CAST(CONCAT(LTRIM(RTRIM(adr_Ulica)), ' ', IIF(LTRIM(RTRIM(adr_NrDomu)) <> '', LTRIM(RTRIM(adr_NrDomu)),''), IIF(LTRIM(RTRIM(adr_NrLokalu)) <> '', ', '+LTRIM(RTRIM(adr_NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                CAST(IIF(LTRIM(RTRIM(adr_Nazwa)) = '', LTRIM(RTRIM(adr_Symbol)), LTRIM(RTRIM(adr_Nazwa))) AS VARCHAR(100)) AS FIRMA,
                CAST('' AS VARCHAR(100)) AS ODBIORCA,
                CAST(IIF(LTRIM(RTRIM(adr_Telefon)) = '', LTRIM(RTRIM(adr_Telefon)), LTRIM(RTRIM(adr_Telefon))) AS VARCHAR(100)) AS TEL,
                CAST(LTRIM(RTRIM(ISNULL(am_Email, ''))) AS VARCHAR(50)) AS EMAIL,
                CAST('' AS VARCHAR(500)) AS OPIS,
                CAST(0 AS INT) AS TYP_ADRESU,
                CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY_MIEJSCA,
                CAST('' AS VARCHAR(30)) AS KOD_OPERATORA,
                CAST('' AS VARCHAR(20)) AS KOD_PUNKTU,
                CAST('' AS TINYINT) AS ARCHIWALNE,
                CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_MIEJSCE_DOSTAWY,
                CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
            FROM kh__Kontrahent
            JOIN dbo.adr__Ewid ON kh_id = adr_IdObiektu
            LEFT JOIN adr_Email ON am_IdAdres = adr_Id
            LEFT JOIN dbo.sl_Panstwo ON adr_IdPanstwo = pa_Id
            LEFT JOIN dbo.sl_Wojewodztwo ON adr_IdWojewodztwo = woj_Id
            WHERE 
            adr_TypAdresu IN (1, 11)
            AND adr_Kod <> ''
        AND 
            (
                (
                    YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                    AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                    AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                )
                OR
                (
                    EXISTS
                    (
                        SELECT 1
                        FROM dok__Dokument
                        WHERE (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
                          AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                          AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                    )
                    AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                    AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                )
                OR  
                EXISTS 
                (
                    SELECT 1
                    FROM dbo.nz__Finanse
                    WHERE nzf_IdAdresu = adr_Id AND nzf_TypObiektu = adr_TypAdresu
                          AND
                          nzf_Typ in (39, 40)
                          AND nzf_Wartosc <> 0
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

            UNION 
                                    
            SELECT
                CAST(adrh_Id AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY,
                CAST(adr_IdObiektu AS NUMERIC(18,0)) AS ID_KONTRAHENTA,
                CAST(IIF(pa_KodPanstwaISO = '', IIF(pa_Nazwa = 'Polska', 'PL',pa_KodPanstwaISO), pa_KodPanstwaISO) AS VARCHAR(3)) AS SYM_KRAJU,
                CAST(adrh_Kod AS VARCHAR(20)) AS KOD_POCZTOWY,
                CAST(adrh_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                CAST(CONCAT(LTRIM(RTRIM(adrh_Ulica)), ' ', IIF(LTRIM(RTRIM(adrh_NrDomu)) <> '', LTRIM(RTRIM(adrh_NrDomu)),''), IIF(LTRIM(RTRIM(adrh_NrLokalu)) <> '', ', '+LTRIM(RTRIM(adrh_NrLokalu)),'')) AS VARCHAR(50)) AS ULICA_LOKAL,
                CAST(IIF(LTRIM(RTRIM(adrh_Nazwa)) = '', LTRIM(RTRIM(adrh_Symbol)), LTRIM(RTRIM(adrh_Nazwa))) AS VARCHAR(100)) AS FIRMA,
                CAST('' AS VARCHAR(100)) AS ODBIORCA,
                CAST(IIF(LTRIM(RTRIM(adrh_Telefon)) = '', LTRIM(RTRIM(adrh_Telefon)), LTRIM(RTRIM(adrh_Telefon))) AS VARCHAR(100)) AS TEL,
                CAST(LTRIM(RTRIM(ISNULL(am_Email, ''))) AS VARCHAR(50)) AS EMAIL,
                CAST('' AS VARCHAR(500)) AS OPIS,
                CAST(0 AS INT) AS TYP_ADRESU,
                CAST(0 AS NUMERIC(18,0)) AS ID_FIRMY_MIEJSCA,
                CAST('' AS VARCHAR(30)) AS KOD_OPERATORA,
                CAST('' AS VARCHAR(20)) AS KOD_PUNKTU,
                CAST('' AS TINYINT) AS ARCHIWALNE,
                CAST(NEWID() AS UNIQUEIDENTIFIER) AS GUID_RODO_MIEJSCE_DOSTAWY,
                CAST(DATEDIFF(DAY, '1800-12-28', GETDATE()) AS INT) AS RODO_DATA,
                CAST(0 AS TINYINT) AS RODO_ZANONIMIZOWANY
            FROM kh__Kontrahent
            JOIN kh_AdresyDostawy ON adk_IdKhnt = kh_Id
            JOIN dbo.adr_Historia ON adk_IdAdresuHist = adrh_Id
            JOIN dbo.adr__Ewid ON adrh_IdAdresu = adr_Id
            LEFT JOIN adr_Email ON am_IdAdres = adrh_Id
            LEFT JOIN dbo.sl_Panstwo ON adrh_IdPanstwo = pa_Id
            LEFT JOIN dbo.sl_Wojewodztwo ON adrh_IdWojewodztwo = woj_Id
            WHERE  adrh_Kod <> ''
            AND
            (
                (
                    YEAR(TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)) = 1900
                    AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                    AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                )
                OR
                (
                    EXISTS
                    (
                        SELECT 1
                        FROM dok__Dokument
                        WHERE (dok_PlatnikId = kh_Id OR dok_OdbiorcaId = kh_Id)
                          AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) <= CAST(GETDATE() AS DATE)
                          AND TRY_CAST(TRY_CONVERT(DATE, dok_DataWyst, 104) AS DATE) >= TRY_CAST(TRY_CONVERT(DATE, @CustomersTransactionsFromlDate, 104) AS DATE)
                    )
                    AND (@SkipContractorsWithoutTaxId = 0 OR ISNULL(adr_NIP,'') <> '')
                    AND (@SkipInactiveContractors = 0 OR kh_Zablokowany = 0)
                )
                OR  
                EXISTS 
                (
                    SELECT 1
                    FROM dbo.nz__Finanse
                    WHERE nzf_IdAdresu = adr_Id AND nzf_TypObiektu = 1
                          AND
                          nzf_Typ in (39, 40)
                          AND nzf_Wartosc <> 0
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
        )
        SELECT
            CAST(ROW_NUMBER() OVER (ORDER BY ID_MIEJSCA_DOSTAWY) AS NUMERIC(18,0)) AS ID_MIEJSCA_DOSTAWY,
            ID_KONTRAHENTA,
            SYM_KRAJU,
            KOD_POCZTOWY,
            MIEJSCOWOSC,
            ULICA_LOKAL,
            FIRMA,
            ODBIORCA,
            TEL,
            EMAIL,
            OPIS,
            TYP_ADRESU,
            ID_FIRMY_MIEJSCA,
            KOD_OPERATORA,
            KOD_PUNKTU,
            ARCHIWALNE,
            GUID_RODO_MIEJSCE_DOSTAWY,
            RODO_DATA,
            RODO_ZANONIMIZOWANY
        FROM CTE_MIEJSCE_DOSTAWY";

    /// <summary>
    /// Adds one export row per reader row. The column names must match the aliases in SelectSql
    /// exactly, since each value is looked up by name.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // ID_FIRMY_MIEJSCA is always 0 in the query (no company of its own), as the staging column
        // takes no NULL.
        tableData.CreateRow()
        .AddColumn("ID_MIEJSCA_DOSTAWY", ReaderHelper.GetDecimal(reader, "ID_MIEJSCA_DOSTAWY"))
        .AddColumn("ID_KONTRAHENTA", ReaderHelper.GetDecimal(reader, "ID_KONTRAHENTA"))
        .AddColumn("SYM_KRAJU", ReaderHelper.GetString(reader, "SYM_KRAJU"))
        .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
        .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
        .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
        .AddColumn("FIRMA", ReaderHelper.GetString(reader, "FIRMA"))
        .AddColumn("ODBIORCA", ReaderHelper.GetString(reader, "ODBIORCA"))
        .AddColumn("TEL", ReaderHelper.GetString(reader, "TEL"))
        .AddColumn("EMAIL", ReaderHelper.GetString(reader, "EMAIL"))
        .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
        .AddColumn("TYP_ADRESU", ReaderHelper.GetInt(reader, "TYP_ADRESU"))
        .AddColumn("ID_FIRMY_MIEJSCA", ReaderHelper.GetDecimal(reader, "ID_FIRMY_MIEJSCA"))
        .AddColumn("KOD_OPERATORA", ReaderHelper.GetString(reader, "KOD_OPERATORA"))
        .AddColumn("KOD_PUNKTU", ReaderHelper.GetString(reader, "KOD_PUNKTU"))
        .AddColumn("ARCHIWALNE", ReaderHelper.GetByte(reader, "ARCHIWALNE"))
        .AddColumn("GUID_RODO_MIEJSCE_DOSTAWY", ReaderHelper.GetGuid(reader, "GUID_RODO_MIEJSCE_DOSTAWY"))
        .AddColumn("RODO_DATA", ReaderHelper.GetInt(reader, "RODO_DATA"))
        .AddColumn("RODO_ZANONIMIZOWANY", ReaderHelper.GetByte(reader, "RODO_ZANONIMIZOWANY"))
        .Insert();

        // The same tableData instance comes back with the new row inserted, so calls can be
        // chained across rows.
        return tableData;
    }
}
