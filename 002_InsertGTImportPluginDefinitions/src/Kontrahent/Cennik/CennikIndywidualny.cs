using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertGTImportPlugin.Definitions.Kontrahent.Cennik;

/// <summary>
/// SelectSql is empty, so this definition has no source query. MapRow still expects these column
/// aliases with these types. A query added later must supply all of them.
/// </summary>
public class CennikIndywidualny : ISqlTableDefinition
{
    public string Name => "CENNIK_INDYWIDUALNY";

    public string SelectSql => @"";

    /// <summary>
    /// Builds one CENNIK_INDYWIDUALNY row. ID_GRUPY, ID_ARTYKULU and ID_CENY are read as decimals.
    /// TRYB and SPRZEDAZ_ZAKUP are read as bytes, so a query must cast them to TINYINT.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        tableData.CreateRow()
         .AddColumn("ID_GRUPY", ReaderHelper.GetDecimal(reader, "ID_GRUPY"))
         .AddColumn("ID_ARTYKULU", ReaderHelper.GetDecimal(reader, "ID_ARTYKULU"))
         .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
         .AddColumn("INDEKS", ReaderHelper.GetString(reader, "INDEKS"))
         .AddColumn("NAZWA_ARTYKULU", ReaderHelper.GetString(reader, "NAZWA_ARTYKULU"))
         .AddColumn("UWAGI", ReaderHelper.GetString(reader, "UWAGI"))
         .AddColumn("TRYB", ReaderHelper.GetByte(reader, "TRYB"))
         .AddColumn("SYM_WAL", ReaderHelper.GetString(reader, "SYM_WAL"))
         .AddColumn("CENA_NETTO", ReaderHelper.GetDecimal(reader, "CENA_NETTO"))
         .AddColumn("CENA_BRUTTO", ReaderHelper.GetDecimal(reader, "CENA_BRUTTO"))
         .AddColumn("UPUST", ReaderHelper.GetDecimal(reader, "UPUST"))
         .AddColumn("SPRZEDAZ_ZAKUP", ReaderHelper.GetByte(reader, "SPRZEDAZ_ZAKUP"))
         .AddColumn("ID_CENNIK_INDYWIDUALNY", ReaderHelper.GetDecimal(reader, "ID_CENNIK_INDYWIDUALNY"))
         .Insert();

        return tableData;
    }
}
