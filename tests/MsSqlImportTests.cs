using Shared.Enums;
using SyvaNix.Services.Wizard;
using SyvaNix.Tests.Support;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// An MS SQL plug-in's import through the wizard's import service, on a source database seeded in
/// the stand-in SQL Server (Insert GT's definitions whose SQL is within the stand-in's forms).
/// </summary>
public class MsSqlImportTests
{
    [Fact]
    public void InsertGtReadsBanksAndContractorClassesWithTypedValues()
    {
        using var staging = new StagingContext();
        using var source = new TargetDatabase();
        source.Execute(
            "CREATE TABLE pd__Podmiot (pd_Id INT)", "INSERT INTO pd__Podmiot (pd_Id) VALUES (3)",
            "CREATE TABLE sl_GrupaKh (grk_Id INT, grk_Nazwa NVARCHAR(100))", "INSERT INTO sl_GrupaKh (grk_Id, grk_Nazwa) VALUES (1, 'Hurtownie'), (2, 'Detal')",
            "CREATE TABLE sl_bank (bn_NrRozliczeniowy NVARCHAR(8), bn_Nazwa NVARCHAR(100))", "INSERT INTO sl_bank (bn_NrRozliczeniowy, bn_Nazwa) VALUES ('10201026', 'Bank Pierwszy')");
        staging.SelectPlugin(new InsertGTImportPlugin.PluginMain(), source.Config());
        var import = new WizardImportService(staging.Context);

        Assert.True(import.Import(staging.Table("KLASYFIKACJA_KONTRAHENTA")).IsSuccess);
        Assert.True(import.Import(staging.Table("BANKI")).IsSuccess);

        var klasy = staging.Table("KLASYFIKACJA_KONTRAHENTA");
        Assert.Equal(TableStatus.Loaded, klasy.TableStatus);
        Assert.Equal([(1m, 3m, "Hurtownie"), (2m, 3m, "Detal")], klasy.Rows.Select(r => ((decimal)klasy.Value(r, "ID_KLASYFIKACJI"), (decimal)klasy.Value(r, "ID_FIRMY"), (string)klasy.Value(r, "NAZWA"))));
        var banki = staging.Table("BANKI");
        var bank = Assert.Single(banki.Rows);
        Assert.Equal((10201026m, "10201026", "Bank Pierwszy", ""), (banki.Value(bank, "ID_BANKU"), banki.Value(bank, "NUMER_BANKU"), banki.Value(bank, "NAZWA"), banki.Value(bank, "SWIFT")));
    }
}
