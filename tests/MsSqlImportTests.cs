using Shared.Enums;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.WizardSteps;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// An MS SQL plug-in's import as the wizard runs it, on a source database seeded in the stand-in
/// SQL Server.
/// </summary>
public class MsSqlImportTests
{
    [Fact]
    public void InsertGtImportsEveryTableOfItsList()
    {
        using var staging = new StagingContext();
        using var server = new TargetDatabase();
        staging.SelectPlugin(new InsertGTImportPlugin.PluginMain(), server.Seed("GT", "InsertGT.sql"));
        var parameters = new ParametersViewModel(staging.Context);
        Assert.True(parameters.LoadParameters().IsSuccess);
        foreach (var numbering in parameters.Parameters.Where(p => p.ParameterId.StartsWith("$Transfer")))
            numbering.Value = true;
        parameters.SaveParameters();

        staging.ImportStep();

        var imported = staging.Context.Tables.Where(t => t.TableStatus != TableStatus.Unavailable).ToList();
        Assert.Equal(36, imported.Count);
        Assert.All(imported, t => Assert.Equal(TableStatus.Loaded, t.TableStatus));
        var firma = Assert.Single(staging.Staged("FIRMA"));
        Assert.Equal(("Żółw Sp. z o.o.", "5250000000"), (firma["NAZWA"], firma["NIP"]));
        Assert.Contains(staging.Staged("DEFINICJA_NUMERACJI"), d => (string)d["FORMAT"]! == "FS ######/@@/$$$$");
        Assert.Equal(["KASA-", "K2"], staging.Staged("KASY_FIRMY").Select(k => k["SYMBOL"]));
        var remanent = Assert.Single(staging.Staged("REM_ARTYKUL"));
        Assert.Equal(("Cegła pełna", 400m, "S-2026/01", "8  "), (remanent["NAZWA"], Convert.ToDecimal(remanent["STAN_PO"]), remanent["NR_SERII"], remanent["VAT_ZAKUPU"]));
        // Units numbered by name in the server's Polish case-insensitive collation; the purchase price 2.455 is held
        // as 2.46 in the DECIMAL(18,2) column of #ProcResult before the gross price is worked out from it.
        Assert.Equal(["Ćwiartka", "km", "Opak.", "Paleta", "szt."], staging.Staged("JEDNOSTKA").OrderBy(j => Convert.ToInt32(j["ID_JEDNOSTKI"])).Select(j => j["NAZWA"]));
        Assert.Equal(2.66m, Convert.ToDecimal(remanent["CENA_ZAKUPU_BRUTTO"]));
        // Both settlements are still open, never repaid (no last repayment date), and the employee is
        // active; a customer on an open order brings only its main address, not its mailing one.
        Assert.All(staging.Staged("ROZRACHUNEK"), r => Assert.Equal((0, 0), (Convert.ToInt32(r["CZY_ROZLICZONY"]), Convert.ToInt32(r["DATA_OST_ROZL"]))));
        Assert.Equal(0, Convert.ToInt32(Assert.Single(staging.Staged("PRACOWNIK"))["ARCHIWUM"]));
        Assert.Equal([2, 3], staging.Staged("ADRESY_KONTRAHENTA").Select(a => Convert.ToInt32(a["ID_ADRESY_KONTRAHENTA"])).Order());
        // Street with the house number, and no apartment number where there is none.
        Assert.Equal("Śląska 12", staging.Staged("ADRESY_KONTRAHENTA").Single(a => Convert.ToInt32(a["ID_ADRESY_KONTRAHENTA"]) == 2)["ULICA_LOKAL"]);
        // An account number kept with its country prefix goes into NUMER_RB as its 26 digits.
        Assert.Equal("34114020040000300200000002", Assert.Single(staging.Staged("RACHUNEK_KONTRAHENTA"))["NUMER_RB"]);
    }
}
