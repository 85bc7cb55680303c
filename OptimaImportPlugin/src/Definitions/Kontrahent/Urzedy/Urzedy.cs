/*
 * Copies every office in CDN.Urzedy, with no filter, into one URZEDY row each. SelectSql derives
 * the office type and the joined street line, and MapRow copies the result columns one by one into
 * TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Urzedy
{
    /// <summary>
    /// Maps the tax and social-insurance offices of CDN.Urzedy into URZEDY, one row per office.
    /// </summary>
    public class Urzedy : ISqlTableDefinition
    {
        /// <summary>
        /// Target table for the rows MapRow builds. ID_URZEDU is Urz_UrzID, the same id
        /// RACHUNEK_URZEDU puts in both ID_URZEDU and ID_RACHUNKU.
        /// </summary>
        public string Name => "URZEDY";

        /// <summary>
        /// Urz_Typ 2 marks a ZUS branch and becomes 'ZUS'; every other office becomes 'US'.
        /// ULICA_LOKAL joins the street, house and flat numbers, so 'Prosta', '5', '2' becomes
        /// 'Prosta 5/2'. The account ids stay NULL: the office's account is sent in
        /// RACHUNEK_URZEDU.
        /// </summary>
        public string SelectSql => $@"
                SELECT 
                    CAST(Urz_UrzID AS NUMERIC(18,0)) AS ID_URZEDU,
                    CAST(Urz_Nazwa AS VARCHAR(60)) AS NAZWA,
                    CAST(Urz_KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(Urz_Miasto AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(Urz_Ulica, ' ', Urz_NrDomu, IIF(ISNULL(Urz_NrLokalu, '') <> '', '/' + Urz_NrLokalu, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(Urz_Telefon AS VARCHAR(50)) AS TELEFON,
                    CAST(Urz_Email AS VARCHAR(50)) AS E_MAIL,
                    CAST(
                        CASE 
                            WHEN Urz_Typ = 2 THEN 'ZUS' 
                            ELSE 'US' 
                        END AS CHAR(3)
                    ) AS TYP_URZEDU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_PD,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_RACHUNKU_VAT,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(5)) AS DOS_KOD,
                    CAST(Urz_Nazwa AS VARCHAR(100)) AS BANK_NAZWA,
                    CAST(NULL AS VARCHAR(100)) AS BANK_KONTO,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_WN,
                    CAST(NULL AS VARCHAR(100)) AS KONTO_MA,
                    CAST(Urz_Kod AS VARCHAR(10)) AS KOD_US
                FROM 
                    CDN.Urzedy;";

        /// <summary>
        /// An office whose Urz_Typ is NULL fails the test for 2 and becomes 'US'. TYP_URZEDU is
        /// CHAR(3), so 'US' arrives padded as 'US ' while 'ZUS' fills it. BANK_NAZWA carries the
        /// office name, not a bank's, cut to 100 characters, whereas NAZWA is cut to 60.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // ID_RACHUNKU, ID_RACHUNKU_PD, ID_RACHUNKU_VAT, SEMAFOR, DOS_KOD, BANK_KONTO, KONTO_WN
            // and KONTO_MA are NULL in every row, so their getters receive DBNull on each call.
            // The other columns can be NULL wherever their Urz_ column is, except ULICA_LOKAL,
            // which CONCAT never leaves NULL. Getters follow the CASTs: NUMERIC via GetDecimal,
            // TINYINT via GetByte, CHAR and VARCHAR via GetString.
            tableData.CreateRow()
                .AddColumn("ID_URZEDU",                reader.GetDecimal("ID_URZEDU"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("KOD_POCZTOWY",             reader.GetString("KOD_POCZTOWY"))
                .AddColumn("MIEJSCOWOSC",              reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL",              reader.GetString("ULICA_LOKAL"))
                .AddColumn("TELEFON",                  reader.GetString("TELEFON"))
                .AddColumn("E_MAIL",                   reader.GetString("E_MAIL"))
                .AddColumn("TYP_URZEDU",               reader.GetString("TYP_URZEDU"))
                .AddColumn("ID_RACHUNKU",              reader.GetDecimal("ID_RACHUNKU"))
                .AddColumn("ID_RACHUNKU_PD",           reader.GetDecimal("ID_RACHUNKU_PD"))
                .AddColumn("ID_RACHUNKU_VAT",          reader.GetDecimal("ID_RACHUNKU_VAT"))
                .AddColumn("SEMAFOR",                  reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",              reader.GetByte("FLAGA_STANU"))
                .AddColumn("DOS_KOD",                  reader.GetString("DOS_KOD"))
                .AddColumn("BANK_NAZWA",               reader.GetString("BANK_NAZWA"))
                .AddColumn("BANK_KONTO",               reader.GetString("BANK_KONTO"))
                .AddColumn("KONTO_WN",                 reader.GetString("KONTO_WN"))
                .AddColumn("KONTO_MA",                 reader.GetString("KONTO_MA"))
                .AddColumn("KOD_US",                   reader.GetString("KOD_US"))
                .Insert();

            // Returns the TableData it received, with this row added.
            return tableData;
        }
    }
}
