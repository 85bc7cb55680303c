using Shared.Enums;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The Symfonia Handel import job: the source step on a database seeded in the stand-in SQL Server
/// (two companies, the ended one first), the parameter step, the import step over every table, and the
/// cleanup the export step asks the plug-in for.
/// </summary>
public class SymfoniaImportTests
{
    [Fact]
    public void ImportsEveryTableForTheCurrentCompany()
    {
        using var staging = new StagingContext();
        using var server = new TargetDatabase();
        var plugin = new Symfonia.PluginMain();
        staging.SelectPlugin(plugin, server.Seed("SYMFONIA", "Symfonia.sql"));
        var parameters = new ParametersViewModel(staging.Context);
        Assert.True(parameters.LoadParameters().IsSuccess);
        parameters.Parameters.Single(p => p.ParameterId == "$CustomersTransactionsFromlDate").Value = new DateTime(2026, 11, 1);
        parameters.SaveParameters();

        staging.ImportStep();

        var tables = staging.Context.Tables.Where(t => plugin.CheckExistTable(t.Name!)).ToList();
        Assert.Equal(36, tables.Count);
        Assert.All(tables, t => Assert.Equal(TableStatus.Loaded, t.TableStatus));
        // The numbering switches left off: DEFINICJA_NUMERACJI has no rows, and the import goes on past it.
        Assert.Empty(staging.Staged("DEFINICJA_NUMERACJI"));
        static decimal? Number(object? value) => value == null ? null : Convert.ToDecimal(value);
        var firma = Assert.Single(staging.Staged("FIRMA"));
        Assert.Equal((12m, "Żuraw Handel", "6772233444"), (Number(firma["ID_FIRMY"]), (string?)firma["NAZWA"], (string?)firma["NIP"]));
        Assert.All(staging.Staged("KONTRAHENT"), k => Assert.Equal(12m, Number(k["ID_FIRMY"])));
        Assert.Equal(["Społem Kraków Śródmieście", "Jan Kowalski"], staging.Staged("KONTRAHENT").Select(k => (string?)k["NAZWA_PELNA"]));
        Assert.Equal([45.5m, 52m, 12.99m], staging.Staged("CENA_ARTYKULU").Select(c => Number(c["CENA_NETTO"])));
        Assert.Equal([1000m, 500m], staging.Staged("ROZRACHUNEK").Select(r => Number(r["POZOSTALO"])));
        // The coffee's two extra units are numbered past the global units, each its own.
        Assert.Equal([10m, 11m, 12m, 13m, 14m], staging.Staged("JEDNOSTKA").Select(j => Number(j["ID_JEDNOSTKI"])).Order());

        var cleanup = plugin.BuildPostExportCleanupQueries(staging.Context.ImportContext);
        Assert.Contains("WHERE ID_FIRMY = 12;", cleanup[0].Query);
    }
}
