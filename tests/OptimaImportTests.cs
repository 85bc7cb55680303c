/*
 * Runs the plug-in's import end to end against two seeded databases, a configuration database and
 * a company database, then checks the staged rows. The parameter step has to load first, because
 * its expiry-date and serial-number lists are read from the source. The chosen values and the two
 * switches are saved before ImportStep runs every table the plug-in defines.
 */
using Shared.Enums;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.Parameters;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The Optima import job on a company database and Optima's configuration database, both seeded in
/// the stand-in SQL Server: the parameter step (its attribute lists read from the source), then the
/// import step over every table the plug-in defines.
/// </summary>
public class OptimaImportTests
{
    [Fact]
    public void ImportsEveryTableWithTheCompanyOfTheConfigurationDatabase()
    {
        using var staging = new StagingContext();
        using var server = new TargetDatabase();
        // Seeded first and never handed to SelectPlugin, which gets only the company database's
        // connection.
        server.Seed("CDN_KNF_Konfiguracja", "Optima/Konfiguracja.sql");
        var plugin = new OptimaImportPlugin.PluginMain();
        staging.SelectPlugin(plugin, server.Seed("CDN_Piekarnia", "Optima/Piekarnia.sql"));

        var step = new ParametersViewModel(staging.Context);
        Assert.True(step.LoadParameters().IsSuccess);
        var expiry = (ComboBoxParameterViewModel)step.Parameters.Single(p => p.ParameterId == "$IDAttributeExpiryDate");
        var serial = (ComboBoxParameterViewModel)step.Parameters.Single(p => p.ParameterId == "$IDAttributeSerialNumber");
        Assert.Equal(["Brak", "[DW] Data ważności"], expiry.Items.Select(i => i.Value));
        // Each list comes from the seeded source, as a "Brak" entry and one matching attribute,
        // and the next line picks a value on each.
        Assert.Equal(["Brak", "[NS] Numer serii"], serial.Items.Select(i => i.Value));
        (expiry.Value, serial.Value) = ("1", "2");
        foreach (var id in new[] { "$SkipInactiveContractors", "$TransferTradeDocumentsNumbering" })
            step.Parameters.Single(p => p.ParameterId == id).Value = true;
        step.SaveParameters();

        staging.ImportStep();

        var tables = staging.Context.Tables.Where(t => plugin.CheckExistTable(t.Name!)).ToList();
        // Pins the count of tables the plug-in accepts, so adding or dropping a table definition
        // on either side means changing 37 here.
        Assert.Equal(37, tables.Count);
        Assert.All(tables, t => Assert.Equal(TableStatus.Loaded, t.TableStatus));
        // The table name is the assert's message, so a table with no rows is named in the output.
        Assert.All(tables, t => Assert.True(t.ImportedRows > 0, t.Name));
        // SelectMany gives every row of the four tables, and Convert.ToInt32 accepts however the
        // staging file typed ID_FIRMY.
        Assert.All(new[] { "FIRMA", "MAGAZYN", "KONTRAHENT", "ROZRACHUNEK" }.SelectMany(staging.Staged), r => Assert.Equal(7, Convert.ToInt32(r["ID_FIRMY"])));
        Assert.Equal(["Sklep \"Groszek\"", "Młyn Zbożowy Łęczyca"], staging.Staged("KONTRAHENT").Select(k => k["NAZWA"]));
        Assert.Equal(["K_1", "K_3"], staging.Staged("KASY_FIRMY").Select(k => k["SYMBOL"]));
        Assert.Equal(["FS ######/@@/$$$$", "KFS ######/$$$$"], staging.Staged("DEFINICJA_NUMERACJI").Select(d => d["FORMAT"]));
        Assert.Equal("Sokolska 34/2", staging.Staged("BANKI").Single(b => (string)b["SYMBOL"]! == "ING")["ULICA_LOKAL"]);
        var rem = staging.Staged("REM_ARTYKUL").Single(r => r["NR_SERII"] != null);
        Assert.Equal(("PARTIA 05/24", "PZ/4/2024/MAGAZYN", 81787), (rem["NR_SERII"], rem["NR_DOSTAWY"], Convert.ToInt32(rem["DATA_WAZNOSCI"])));
        Assert.Equal("Kościuszki", staging.Staged("ADRESY_PRACOWNIKA").Single(a => Convert.ToInt32(a["ID_PRACOWNIKA"]) == 1)["ULICA"]);
        // The first cleanup query must be scoped to the same company id as the staged rows.
        Assert.Contains("WHERE ID_FIRMY = 7;", plugin.BuildPostExportCleanupQueries(staging.Context.ImportContext)[0].Query);
    }
}
