using System.Globalization;
using System.Reflection;
using Shared.Enums;
using Shared.PluginCore;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The Insert Nexo import job: the plug-in as the wizard finds it in its DLL, its parameters on the
/// parameter step, then the import step over its seven tables on a source database seeded in the
/// stand-in SQL Server. PluginLoader itself can't run here (its error path needs WPF), so the test
/// looks the DLL up the way it does: the first concrete IPlugin type, made with its parameterless constructor.
/// </summary>
public class NexoPluginTests
{
    [Fact]
    public void ImportsItsSevenTablesWithTheParametersChosen()
    {
        using var staging = new StagingContext();
        using var server = new TargetDatabase();
        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "InsertNexoImportPlugin.dll"));
        var type = Assert.Single(assembly.GetTypes(), t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
        var plugin = (IPlugin)Activator.CreateInstance(type)!;
        Assert.Equal("Insert Nexo", plugin.Name);
        staging.SelectPlugin(plugin, server.Seed("NEXO", "Nexo.sql"));
        var parameters = new ParametersViewModel(staging.Context);
        Assert.True(parameters.LoadParameters().IsSuccess);
        Assert.Equal(
            ["$SkipInactiveContractors", "$SkipContractorsWithoutTaxId", "$SkipInactiveArticles", "$CustomersTransactionsFromlDate", "$ArticlesTransactionsFromDate"],
            parameters.Parameters.Select(p => p.ParameterId));
        parameters.Parameters.Single(p => p.ParameterId == "$SkipContractorsWithoutTaxId").Value = true;
        // The date as the date picker takes it typed in dd.mm.yyyy; SaveParameters writes it for the SQL as yyyy-MM-dd.
        parameters.Parameters.Single(p => p.ParameterId == "$ArticlesTransactionsFromDate").Value = DateTime.ParseExact("15.01.2024", "dd.MM.yyyy", CultureInfo.InvariantCulture);
        parameters.SaveParameters();

        staging.ImportStep();

        string[] tables = ["ADRESY_KONTRAHENTA", "GRUPA_KONTRAHENTA", "ARTYKUL_BLOB", "ARTYKUL_OPIS", "CENA_ARTYKULU", "JEDNOSTKA", "KOD_KRESKOWY"];
        Assert.Equal(tables.Order(), staging.Context.Tables.Where(t => t.TableStatus == TableStatus.Loaded).Select(t => t.Name).Order());
        string[] Rows(string table, params string[] columns) =>
            [.. staging.Staged(table).Select(r => string.Join(";", columns.Select(c => r[c] is byte[] b ? Convert.ToHexString(b) : Convert.ToString(r[c], CultureInfo.InvariantCulture))))];
        // The contractor without a NIP is left out; the articles last seen on a document before the date chosen are left out, unless on an open order.
        Assert.Equal(["100;10;Długa 12, 3;Gdańsk;pomorskie", "101;10;Świętojańska 5;;pomorskie"], Rows("ADRESY_KONTRAHENTA", "ID_ADRESY_KONTRAHENTA", "ID_KONTRAHENTA", "ULICA_LOKAL", "POWIAT", "WOJEWODZTWO"));
        Assert.Equal(["1;1;Hurtownie spożywcze", "2;1;Odbiorcy detaliczni"], Rows("GRUPA_KONTRAHENTA", "ID_GRUPY", "ID_FIRMY", "NAZWA"));
        Assert.Equal(["20;Symbol: MAK-500 | Nazwa towaru: Makaron świderki 500 g | Opis: Makaron z pszenicy durum | Uwagi: Pakować po 12", "22;Symbol: CUK-1KG | Nazwa towaru: Cukier biały 1 kg | Opis:  | Uwagi:"],
            Rows("ARTYKUL_OPIS", "ID_ARTYKULU", "OPIS"));
        Assert.Equal(["30;20;89504E470D0A1A0A;1_MAK-500"], Rows("ARTYKUL_BLOB", "ID_BLOBA", "INDEKS_KATALOGOWY", "ZDJECIE", "NAZWA"));
        Assert.Equal(["20;PLN;4.99;6.14"], Rows("CENA_ARTYKULU", "ID_ARTYKULU", "SYM_WAL", "CENA_NETTO", "CENA_BRUTTO"));
        Assert.Contains("4;20;opak.;;12", Rows("JEDNOSTKA", "ID_JEDNOSTKI", "ID_ARTYKULU", "SKROT", "PRZELICZNIK"));
        Assert.Equal(["1;5901234123457", "1;5901234123464", "2;5901234123457", "2;5901234123464"], Rows("KOD_KRESKOWY", "ID_MAGAZYNU", "KOD_KRESKOWY").Order());
    }

    [Fact]
    public void SkippingInactiveContractorsKeepsTheActiveOnes()
    {
        using var staging = new StagingContext();
        using var server = new TargetDatabase();
        staging.SelectPlugin(new InsertNexoImportPlugin.PluginMain(), server.Seed("NEXO", "Nexo.sql"));
        var parameters = new ParametersViewModel(staging.Context);
        Assert.True(parameters.LoadParameters().IsSuccess);
        parameters.Parameters.Single(p => p.ParameterId == "$SkipInactiveContractors").Value = true;
        parameters.SaveParameters();

        staging.ImportStep();

        // Both contractors are active, so the one with nothing left to settle and no open order is kept too.
        Assert.Equal([100, 101, 102], staging.Staged("ADRESY_KONTRAHENTA").Select(a => Convert.ToInt32(a["ID_ADRESY_KONTRAHENTA"])).Order());
    }
}
