/*
 * Reads CDN.BnkNazwy with no WHERE clause, so every bank is written, including banks no account
 * refers to. SelectSql renames and casts the columns and fills the ones with no source with NULL
 * or 0. MapRow copies each aliased column by name into a new row of the given TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.ComponentModel;

namespace OptimaImportPlugin.Definitions.Kontrahent.Bank
{
    /// <summary>
    /// Maps each bank of CDN.BnkNazwy to one BANKI row, keyed by BNa_BNaID, the id the account
    /// tables (RACHUNEK_FIRMY, RACHUNEK_KONTRAHENTA, …) carry as ID_BANKU.
    /// </summary>
    public class Banki : ISqlTableDefinition
    {
        public string Name => "BANKI";

        /// <summary>
        /// SYMBOL is the bank's acronym and NUMER_BANKU its clearing number. ULICA_LOKAL joins the
        /// street, house and flat numbers, so 'Prosta', '5', '2' becomes 'Prosta 5/2'. An empty
        /// SWIFT becomes ''.
        /// </summary>
        public string SelectSql => $@"
                SELECT
                    CAST(BNa_BNaID AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(BNa_Akronim AS VARCHAR(10)) AS SYMBOL,
                    CAST(BNa_Nazwa AS VARCHAR(100)) AS NAZWA,
                    CAST(BNa_NumerKierunkowy AS VARCHAR(8)) AS NUMER_BANKU,
                    CAST(BNa_Miasto AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(LTRIM(RTRIM(CONCAT(BNa_Ulica, ' ', BNa_NrDomu, IIF(ISNULL(BNa_NrLokalu, '') <> '', '/' + BNa_NrLokalu, '')))) AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(BNa_KodPocztowy AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(BNa_Telefon AS VARCHAR(50)) AS TEL,
                    CAST(NULL AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(BNa_URL AS VARCHAR(50)) AS ADRES_WWW,
                    CAST(ISNULL(BNa_SWIFT, '') AS VARCHAR(20)) AS SWIFT
                FROM 
                    CDN.BnkNazwy;";

        /// <summary>
        /// Marks the column-name literals below as text not meant for translation.
        /// </summary>
        [Localizable(false)]
        public TableData MapRow(SqlDataReader reader, TableData tableData)
        {
            // E_MAIL and SEMAFOR are always NULL and FLAGA_STANU is always 0 from the query, yet
            // they are read like the rest so each row carries the full column set. CAST to VARCHAR
            // cuts longer text, so a 12-character acronym keeps only its first 10 characters in
            // SYMBOL. A bank with no flat number gets no slash in ULICA_LOKAL.
            tableData.CreateRow()
                .AddColumn("ID_BANKU",                 reader.GetDecimal("ID_BANKU"))
                .AddColumn("SYMBOL",                   reader.GetString("SYMBOL"))
                .AddColumn("NAZWA",                    reader.GetString("NAZWA"))
                .AddColumn("NUMER_BANKU",              reader.GetString("NUMER_BANKU"))
                .AddColumn("MIEJSCOWOSC",              reader.GetString("MIEJSCOWOSC"))
                .AddColumn("ULICA_LOKAL",              reader.GetString("ULICA_LOKAL"))
                .AddColumn("KOD_POCZTOWY",             reader.GetString("KOD_POCZTOWY"))
                .AddColumn("TEL",                      reader.GetString("TEL"))
                .AddColumn("E_MAIL",                   reader.GetString("E_MAIL"))
                .AddColumn("SEMAFOR",                  reader.GetDecimal("SEMAFOR"))
                .AddColumn("FLAGA_STANU",              reader.GetByte("FLAGA_STANU"))
                .AddColumn("ADRES_WWW",                reader.GetString("ADRES_WWW"))
                .AddColumn("SWIFT",                    reader.GetString("SWIFT"))
                .Insert();

            // Returns the TableData it was given, now holding the row that Insert added.
            return tableData;
        }
    }
}
