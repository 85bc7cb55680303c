/*
 * Builds small DBF sources (with FIRMA copied from a CSV file) in the staging folder, selects the
 * Small Business plug-in with a config that maps table names to files, runs the import table by
 * table through the staging context, and checks the staged values and table logs. WriteSource
 * supplies the shared source for two of the tests. Each test that reads articles executes MAGAZYN
 * before ARTYKUL, because ARTYKUL rows are repeated for every imported warehouse.
 */
using Shared.Connections.Dbf;
using SmallBusinessCyvatixImportPlugin;
using SyvaNix.Tests.Support;
using Xunit;
using static SyvaNix.Tests.Support.DbfFile;

namespace SyvaNix.Tests;

/// <summary>
/// The Small Business plug-in on DBF files (and FIRMA from a CSV file), driven as the wizard
/// drives it.
/// </summary>
public class DbfImportTests
{
    /// <summary>
    /// In WriteSource's Towar rows, fields of type 'N' get 1 and all other fields get an empty
    /// string, except the named ones.
    /// </summary>
    private static readonly Field[] TowaryFields =
    [
        new("LP", 'N', 5), new("NAZWA_TOWA", 'C', 40), new("PROCZ", 'C', 2), new("PROCS", 'C', 2),
        new("PKWIU", 'C', 14), new("MIN", 'N', 8, 2), new("MAX", 'N', 8, 2), new("CENAZB", 'N', 10, 2),
        new("CENAZN", 'N', 10, 2), new("OPIS", 'C', 20), new("STAWKAAKCY", 'C', 8), new("JEDN_MIARY", 'C', 5),
        new("GRUPA", 'C', 6)
    ];

    private static DbfConnectionConfig WriteSource(string folder, Field[] towaryFields)
    {
        File.Copy(Path.Combine(StagingContext.DataFolder, "Csv", "FIRMA.csv"), Path.Combine(folder, "Firma.csv"));
        Write(Path.Combine(folder, "Magazyny.dbf"), [new("LP", 'N', 3), new("NAZWAMAG", 'C', 30)],
            [7, "Główny"], [9, "Hurtownia"]);
        Write(Path.Combine(folder, "KasaFirmy.dbf"), [new("LP", 'N', 3), new("TYP", 'C', 2), new("NR_KP", 'C', 20), new("NR_KW", 'C', 20)],
            [1, "KP", "Kasa sklep", ""], [2, "KW", "", "Kasa zapasowa"]);
        // Values are picked by field name in field order, so the same helper still fits when a
        // field is removed from the list, as in the missing-column test. PROCZ and PROCS get the
        // VAT code "33".
        object?[] Towar(object lp, string nazwa, string jm) =>
            towaryFields.Select(f => f.Name switch { "LP" => lp, "NAZWA_TOWA" => nazwa, "JEDN_MIARY" => jm, "PROCZ" or "PROCS" => "33", _ => f.Type == 'N' ? 1 : "" }).ToArray();
        Write(Path.Combine(folder, "Towary.dbf"), towaryFields, Towar(40, "Śruba", "szt"), Towar(41, "Gwóźdź", "kg"));
        // The second article file is listed after Towary.dbf in the config's ARTYKUL entry, which
        // is why Młotek is the third article.
        Write(Path.Combine(folder, "Towary_02.dbf"), towaryFields, Towar(12, "Młotek", "szt"));
        return new DbfConnectionConfig
        {
            BaseFolder = folder,
            Separator = ';',
            TableFiles = TableDataExtensions.FileNames(("Firma", "Firma.csv"), ("MAGAZYN", "Magazyny.dbf"), ("KASY_FIRMY", "KasaFirmy.dbf"), ("ARTYKUL", "Towary.dbf, Towary_02.dbf"))
        };
    }

    [Fact]
    public void ImportsWarehousesArticlesPerWarehouseAndCompanyFromCsv()
    {
        using var staging = new StagingContext();
        // The plug-in has to be selected before any Execute call, since the config's TableFiles
        // says which file each table is read from.
        staging.SelectPlugin(new PluginMain(), WriteSource(staging.Folder, TowaryFields));

        var firma = staging.Execute("FIRMA");
        var magazyn = staging.Execute("MAGAZYN");
        var kasy = staging.Execute("KASY_FIRMY");
        var artykul = staging.Execute("ARTYKUL");

        Assert.Equal("Firma Testowa", firma.Value(Assert.Single(firma.Rows), "NAZWA"));
        // LP is renumbered from 1 and each warehouse gets a numbered symbol, cut whole to SYMBOL's 10.
        Assert.Equal([1m, 2m], magazyn.Rows.Select(r => magazyn.Value(r, "ID_MAGAZYNU")));
        // Worked example: "2_Hurtownia" has 11 characters, so it becomes "2_Hurtowni".
        Assert.Equal(["1_Główny", "2_Hurtowni"], magazyn.Rows.Select(r => magazyn.Value(r, "SYMBOL")));
        // An empty NR_KP falls back to NR_KW.
        Assert.Equal(["Kasa sklep", "Kasa zapasowa"], kasy.Rows.Select(r => kasy.Value(r, "NAZWA")));
        // Three articles from two files, once per warehouse, with ids running over all copies.
        Assert.Equal(6, artykul.Rows.Count);
        Assert.Equal(["1", "2", "3", "4", "5", "6"], artykul.Rows.Select(r => artykul.Value(r, "ID_ARTYKULU")));
        // All three articles are listed for warehouse 1 first and then for warehouse 2, so ids 1–3
        // and 4–6 are two copies of the same three articles.
        Assert.Equal([1m, 1m, 1m, 2m, 2m, 2m], artykul.Rows.Select(r => artykul.Value(r, "ID_MAGAZYNU")));
        Assert.Equal(["Śruba", "Gwóźdź", "Młotek"], artykul.Rows.Take(3).Select(r => artykul.Value(r, "NAZWA")));
        // VAT 33 is the old code for 23.
        Assert.All(artykul.Rows, r => Assert.Equal("23", artykul.Value(r, "VAT_SPRZEDAZY")));
    }

    [Fact]
    public void ContractorOptionsAreReadAsFlags()
    {
        using var staging = new StagingContext();
        // OPCJE_KONT 18 is 16 + 2 and 20 is 16 + 4, which match the blocked, supplier and customer
        // bit masks in Kontrahent.
        Write(Path.Combine(staging.Folder, "Kontrahenci.dbf"),
            [new("LP", 'N', 5), new("SYMBOL_KON", 'C', 20), new("LIMIT", 'C', 10), new("NIP", 'C', 13), new("PROP_PROCE", 'N', 5, 2), new("OPCJE_KONT", 'N', 3)],
            [1, "HURT", "", "", 0, 18], [2, "SKLEP", "", "", 0, 20]);
        var config = new DbfConnectionConfig { BaseFolder = staging.Folder, Separator = ';', TableFiles = TableDataExtensions.FileNames(("KONTRAHENT", "Kontrahenci.dbf")) };
        staging.SelectPlugin(new PluginMain(), config);

        var kontrahent = staging.Execute("KONTRAHENT");

        // 18 is a blocked supplier, 20 a blocked customer.
        Assert.Equal(["1;0;1", "0;1;1"], kontrahent.Rows.Select(r => string.Join(";", new[] { "DOSTAWCA", "ODBIORCA", "ZABLOKOWANY" }.Select(c => kontrahent.Value(r, c)))));
    }

    [Fact]
    public void MissingSourceColumnIsLoggedForEveryRow()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), WriteSource(staging.Folder, TowaryFields.Where(f => f.Name != "PKWIU").ToArray()));
        // MAGAZYN is imported first so that ARTYKUL again yields three articles times two
        // warehouses.
        staging.Execute("MAGAZYN");

        var artykul = staging.Execute("ARTYKUL");

        Assert.Equal(6, artykul.Rows.Count);
        // The missing PKWIU column is logged once for each of the six article rows, not once for
        // the table.
        Assert.Equal(6, staging.TableLogs("ARTYKUL").Count(l => l.Contains("Nie znaleziono kolumny źródłowej 'PKWIU'")));
    }
}
