/*
 * Exports office records from dbo.is__Instytucja, together with their address data from
 * dbo.adr__Ewid, into URZEDY rows. SelectSql shapes every column in SQL, and MapRow copies the
 * columns by alias into TableData, one row per reader row.
 */
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using Microsoft.Data.SqlClient;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Urzedy
{
    /// <summary>
    /// URZĘDY tabela pośrednia REJWAT
    /// Mapowane pola z sql: urzędy instytucji
    ///     is__Instytucja → dbo.is__Instytucja
    ///     adr__Ewid → dbo.adr__Ewid
    /// </summary>
    public class Urzedy : ISqlTableDefinition
    {
        public string Name => "URZEDY";

        /// <summary>
        /// The inner join keeps only institutions that have an address with adr_TypAdresu 5; an
        /// institution with several such addresses yields one row per address, all with the same
        /// ID_URZEDU. TYP_URZEDU is 'ZUS' only for is_Rodzaj 2; any other value, NULL included,
        /// gives 'US', padded by CHAR(3) to three characters. adr_NazwaPelna fills both NAZWA, cut
        /// to 60 characters, and BANK_NAZWA, cut to 100.
        /// </summary>
        public string SelectSql => @"
                SELECT 
                    CAST(is_Id AS NUMERIC(18,0)) AS ID_URZEDU,
                    CAST(adr_NazwaPelna AS VARCHAR(60)) AS NAZWA,
                    CAST(adr_Kod AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(adr_Miejscowosc AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(adr_Ulica AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(adr_Telefon AS VARCHAR(50)) AS TELEFON,
                    CAST(is_EMail AS VARCHAR(50)) AS E_MAIL,
                    CAST(
                        CASE 
                            WHEN is_Rodzaj = 2 THEN 'ZUS' 
                            ELSE 'US' 
                        END AS CHAR(3)
                    ) AS TYP_URZEDU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_PD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_VAT,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(5)) AS DOS_KOD,
                    CAST(adr_NazwaPelna AS VARCHAR(100)) AS BANK_NAZWA,
                    CAST(NULL AS VARCHAR(100)) AS BANK_KONTO,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_WN,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_MA,
                    CAST(is_KodUS AS VARCHAR(10)) AS KOD_US
                FROM dbo.is__Instytucja 
                JOIN dbo.adr__Ewid ON adr_IdObiektu = is_Id AND adr_TypAdresu = 5 -- 5 - Adresy urzędów";

        /// <summary>
        /// The account, bank account and ledger account columns, SEMAFOR and DOS_KOD are always
        /// NULL from the query, and FLAGA_STANU is always 0. Only the names, address, contact data,
        /// type and KOD_US vary from one office to the next.
        /// </summary>
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            tableData.CreateRow()
                .AddColumn("ID_URZEDU", ReaderHelper.GetDecimal(reader, "ID_URZEDU"))
                .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
                .AddColumn("KOD_POCZTOWY", ReaderHelper.GetString(reader, "KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC", ReaderHelper.GetString(reader, "MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL", ReaderHelper.GetString(reader, "ULICA_LOKAL"))
                .AddColumn("TELEFON", ReaderHelper.GetString(reader, "TELEFON"))
                .AddColumn("E_MAIL", ReaderHelper.GetString(reader, "E_MAIL"))
                .AddColumn("TYP_URZEDU", ReaderHelper.GetString(reader, "TYP_URZEDU"))
                .AddColumn("ID_RACHUNKU", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU"))
                .AddColumn("ID_RACHUNKU_PD", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU_PD"))
                .AddColumn("ID_RACHUNKU_VAT", ReaderHelper.GetDecimal(reader, "ID_RACHUNKU_VAT"))
                .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
                .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
                .AddColumn("DOS_KOD", ReaderHelper.GetString(reader, "DOS_KOD"))
                .AddColumn("BANK_NAZWA", ReaderHelper.GetString(reader, "BANK_NAZWA"))
                .AddColumn("BANK_KONTO", ReaderHelper.GetString(reader, "BANK_KONTO"))
                .AddColumn("KONTO_WN", ReaderHelper.GetString(reader, "KONTO_WN"))
                .AddColumn("KONTO_MA", ReaderHelper.GetString(reader, "KONTO_MA"))
                .AddColumn("KOD_US", ReaderHelper.GetString(reader, "KOD_US"))
                .Insert();
            // Hands back the TableData that was passed in, so the caller can keep adding rows to
            // the same instance.
            return tableData;
        }
    }
}
