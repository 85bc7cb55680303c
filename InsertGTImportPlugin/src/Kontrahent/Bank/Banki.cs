/*
 * Copies every entry of the source bank dictionary sl_bank into the BANKI table, one row per bank:
 * SelectSql reads and casts the columns, and MapRow copies one reader record into tableData per
 * call.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Bank;

public class Banki : ISqlTableDefinition
{
    public string Name => "BANKI";
    /// <summary>
    /// The sort number bn_NrRozliczeniowy supplies both ID_BANKU, as NUMERIC(18,0), and
    /// NUMER_BANKU, as VARCHAR(8), so a value that cannot be cast to a number makes the query fail.
    /// Besides that number, only the name comes from the source. SWIFT is always '', and every
    /// other column is a constant or NULL.
    /// </summary>
    public string SelectSql => $@" 
                SELECT
                    CAST(bn_NrRozliczeniowy AS NUMERIC(18,0)) AS ID_BANKU,
                    CAST(NULL AS VARCHAR(10)) AS SYMBOL,
                    CAST(bn_Nazwa AS VARCHAR(100)) AS NAZWA,
                    CAST(bn_NrRozliczeniowy AS VARCHAR(8)) AS NUMER_BANKU,
                    CAST(NULL AS VARCHAR(50)) AS MIEJSCOWOSC,
                    CAST(NULL AS VARCHAR(50)) AS ULICA_LOKAL,
                    CAST(NULL AS VARCHAR(20)) AS KOD_POCZTOWY,
                    CAST(NULL AS VARCHAR(50)) AS TEL,
                    CAST(NULL AS VARCHAR(50)) AS E_MAIL,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(NULL AS VARCHAR(50)) AS ADRES_WWW,
                    CAST(ISNULL(NULL,'') AS VARCHAR(20)) AS SWIFT
                FROM 
                    sl_bank;";

    /// <summary>
    /// Adds one row from the reader's current record and returns the same tableData, with each
    /// getter matching the cast type the query gives that column.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData
            .CreateRow()
            .AddColumn("ID_BANKU", reader.GetDecimal("ID_BANKU"))
            .AddColumn("SYMBOL", reader.GetString("SYMBOL"))
            .AddColumn("NAZWA", reader.GetString("NAZWA"))
            .AddColumn("NUMER_BANKU", reader.GetString("NUMER_BANKU"))
            .AddColumn("MIEJSCOWOSC", reader.GetString("MIEJSCOWOSC"))
            .AddColumn("ULICA_LOKAL", reader.GetString("ULICA_LOKAL"))
            .AddColumn("KOD_POCZTOWY", reader.GetString("KOD_POCZTOWY"))
            .AddColumn("TEL", reader.GetString("TEL"))
            .AddColumn("E_MAIL", reader.GetString("E_MAIL"))
            .AddColumn("SEMAFOR", reader.GetDecimal("SEMAFOR"))
            .AddColumn("FLAGA_STANU", reader.GetByte("FLAGA_STANU"))
            .AddColumn("ADRES_WWW", reader.GetString("ADRES_WWW"))
            .AddColumn("SWIFT", reader.GetString("SWIFT"))
            .Insert();

        return tableData;
    }
}
