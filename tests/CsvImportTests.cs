/*
 * Drives the CSV import plug-in end to end through a StagingContext that each test creates and
 * disposes. The plug-in is selected with a CSV source, and then Execute runs one table at a time
 * and returns rows whose column values are read with Value. The first test loads four related
 * tables and checks typed results: decimal ids, short flags, a day count, a decimal comma and row
 * order. The second test checks that a row with an empty required column is logged and still
 * imported.
 */
using CsvImportPlugin;
using Shared.Enums;
using SyvaNix.Tests.Support;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The CSV plug-in as the wizard drives it: Initialize, SetTables, then Execute per table.
/// </summary>
public class CsvImportTests
{
    [Fact]
    public void ImportsRelatedTablesWithTypedValues()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));

        var firma = staging.Execute("FIRMA");
        var kasy = staging.Execute("KASY_FIRMY");
        var magazyn = staging.Execute("MAGAZYN");
        var kontrahent = staging.Execute("KONTRAHENT");

        var company = Assert.Single(firma.Rows);
        Assert.Equal(1m, firma.Value(company, "ID_FIRMY"));
        Assert.Equal("526-025-02-74", firma.Value(company, "NIP"));
        // DATA_ROZP_DZIAL is a Clarion day count; TinyInt flags take TAK/NIE.
        Assert.Equal((new DateTime(2020, 1, 15) - new DateTime(1800, 12, 28)).Days, firma.Value(company, "DATA_ROZP_DZIAL"));
        Assert.Equal((short)1, firma.Value(company, "PLATNIK_VAT"));
        Assert.Equal((short)0, firma.Value(company, "MP"));

        Assert.Equal(["KG", "KP"], kasy.Rows.Select(r => kasy.Value(r, "SYMBOL")));
        Assert.All(kasy.Rows, r => Assert.Equal(1m, kasy.Value(r, "ID_FIRMY")));
        Assert.Equal([(short)0, (short)1], magazyn.Rows.Select(r => magazyn.Value(r, "NIEAKTYWNY")));
        // A decimal comma is read as a point.
        Assert.All(kontrahent.Rows, r => Assert.Equal(2.5m, kontrahent.Value(r, "DOMYSLNY_RABAT")));
        Assert.Equal(["Odbiorca", "Dostawca"], kontrahent.Rows.Select(r => kontrahent.Value(r, "NAZWA")));
        // Only entries at Error level or above fail the test, so warnings from the import do not.
        Assert.DoesNotContain(staging.Context.LogService.GetImportLogs(), l => l.Level >= LogLevel.Error);
    }

    [Fact]
    public void EmptyRequiredColumnIsLoggedAndTheRowStillLoaded()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(("FIRMA", "FIRMA_BEZ_ID.csv")));

        var firma = staging.Execute("FIRMA");

        // The row is kept even though its ID_FIRMY is empty, so a missing required value is
        // reported in the table log and does not reject the row.
        Assert.Single(firma.Rows);
        Assert.Contains(staging.TableLogs("FIRMA"), l => l.Contains("brakujące wartości w wymaganych kolumnach: ID_FIRMY"));
    }
}
