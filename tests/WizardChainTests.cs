/*
 * Drives the CSV plug-in through the wizard's import, save and verification services on a fresh
 * staging file, then reads the results back from that file rather than from memory. The tests
 * cover a bad-NIP warning and its clearing after an edit, and resuming a file migration from its
 * saved step, config and statuses. They also cover preview edits of decimal columns, a table the
 * plug-in lacks, and a missing source file.
 */
using CsvImportPlugin;
using Shared.Enums;
using SyvaNix.Definitions;
using SyvaNix.Enums;
using SyvaNix.Services;
using SyvaNix.Services.Validators;
using SyvaNix.Services.Wizard;
using SyvaNix.Tests.Support;
using SyvaNix.ViewModels.TablePreview;
using SyvaNix.ViewModels.WizardSteps;
using SyvaNix.ViewModels.WizardSteps.Models;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// Import, save and verify as the processing step runs them, on the context the app builds.
/// </summary>
public class WizardChainTests
{
    [Fact]
    public void ImportedRowsAndStatusesAreKeptAndABadNipEndsAsWarning()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));

        // ImportAndVerify saves each table's status twice, after import and after validation, so
        // the statuses read back next are the post-verification ones.
        staging.ImportAndVerify("FIRMA", "KASY_FIRMY", "MAGAZYN", "KONTRAHENT");

        var statuses = staging.Context.SqliteService.LoadAllTableStatuses().Value;
        Assert.Equal(TableStatus.Verified, statuses["FIRMA"]);
        Assert.Equal(TableStatus.Verified, statuses["MAGAZYN"]);
        Assert.Equal(TableStatus.WithWarnings, statuses["KONTRAHENT"]);

        var kontrahent = staging.Table("KONTRAHENT");
        var rows = new TableDataService(staging.Context).LoadTableRows(kontrahent).Value;
        // Only KONTRAHENT's second row has a bad NIP, so it alone is Warning, with the NIP
        // validator as its only reason.
        Assert.Equal([RowStatus.Valid, RowStatus.Warning], rows.Select(r => r.RowStatus));
        Assert.IsType<NipValidator>(Assert.Single(rows[1].RowStatusReasons));
        Assert.Equal(2, new TableDataService(staging.Context).LoadTableRows(staging.Table("KASY_FIRMY")).Value.Count);
    }

    [Fact]
    public void CorrectedRowLosesItsWarningOnTheNextVerification()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("KONTRAHENT");
        var kontrahent = staging.Table("KONTRAHENT");
        var service = new TableDataService(staging.Context);

        // The preview saves an edited row by idLocal.
        var flagged = service.LoadTableRows(kontrahent).Value[1];
        // flagged[0] is the row's idLocal, the key UpdateRows matches on, and 1234563218 passes
        // the NIP check (1·6+2·5+3·7+4·2+5·3+6·4+3·5+2·6+1·7 = 118, and 118 mod 11 = 8).
        Assert.True(staging.Context.SqliteService.UpdateRows(kontrahent, [new Dictionary<string, object> { ["idLocal"] = flagged[0], ["NIP"] = "1234563218" }]).IsSuccess);
        // Validation works on the in-memory Rows, so they are reloaded to pick up the edit.
        kontrahent.Rows = service.LoadTableRows(kontrahent).Value;
        Assert.Equal("1234563218", kontrahent.Value(kontrahent.Rows[1], "NIP"));

        // The snapshot is taken before Validate, the same order ImportAndVerify keeps, and is
        // handed to SaveRowsStatus afterwards.
        var snapshot = service.CreateRowsStatusSnapshot(kontrahent);
        Assert.True(new WizardValidatorService(staging.Context).Validate(kontrahent).IsSuccess);
        Assert.True(service.SaveRowsStatus(kontrahent, snapshot).IsSuccess);

        // With its only warning row now valid, the table reaches Verified without a SaveTable
        // call.
        Assert.Equal(TableStatus.Verified, kontrahent.TableStatus);
        var reloaded = service.LoadTableRows(kontrahent).Value[1];
        Assert.Equal(RowStatus.Valid, reloaded.RowStatus);
        Assert.Empty(reloaded.RowStatusReasons);
    }

    [Fact]
    public void ResumedFileMigrationComesBackAtItsStepWithItsTablesStatuses()
    {
        using var staging = new StagingContext();
        var context = staging.Context;
        var plugin = new PluginMain();
        // The source starts with no table files; the config the file step builds is the one saved
        // and resumed.
        staging.SelectPlugin(plugin, StagingContext.CsvSource());
        var ticked = StagingContext.CsvTables.Select(t => t.Table).ToArray();
        // The file step: its folder chosen, every table without a file un-ticked and KONTRAHENT too; Next saves the config
        // and, as UpdateTableDataStatusFromSourceFileConfig does, each row's table status. The run is closed on Parameters.
        var fileStep = new FileConfigViewModel(context.LogService, context.Tables, new TableDataService(context));
        fileStep.SetPlugin(plugin);
        fileStep.BaseFolder = StagingContext.CsvSource().BaseFolder!;
        // ticked[..3] is FIRMA, KASY_FIRMY and MAGAZYN, so every other row, KONTRAHENT included,
        // is un-ticked.
        foreach (var row in fileStep.Files.Where(f => !ticked[..3].Contains(f.TableName)))
            row.IsToImport = false;
        var config = fileStep.ValidateAndGetConfig()!;
        Assert.True(context.SqliteService.SaveFileConnectionConfig(config).IsSuccess);
        context.ImportContext.ConnectionConfig = config;
        foreach (var row in fileStep.Files)
            Assert.True(context.SqliteService.SaveTableStatus(row.TableName, row.IsToImport ? TableStatus.Empty : TableStatus.Disabled).IsSuccess);
        Assert.True(context.SqliteService.SaveStep(WizardStep.Parameters).IsSuccess);

        // At this point only the first three tables come back ticked.
        Resume(WizardStep.Parameters, ticked[..3]);

        // The un-ticked tables saved Disabled but KONTRAHENT, switched on at the load step (Empty, as ProcessingViewModel.ExecuteActive
        // leaves it); it and the others loaded from their files and verified; the run stops at verification.
        foreach (var table in context.Tables.Where(t => !ticked.Contains(t.Name)))
        {
            // Saving Disabled here keeps every table outside the four un-ticked on the second
            // resume. KONTRAHENT is left alone, so its import below overwrites its saved Disabled.
            table.TableStatus = TableStatus.Disabled;
            Assert.True(new WizardSaveService(context).SaveTable(table).IsSuccess);
        }
        staging.ImportAndVerify(ticked);
        Assert.True(context.SqliteService.SaveStep(WizardStep.DataVerification).IsSuccess);

        // The four tables are listed in Position order; KONTRAHENT ends WithWarnings from its
        // bad-NIP row and now comes back ticked too.
        Assert.Equal(["FIRMA Verified", "KASY_FIRMY Verified", "MAGAZYN Verified", "KONTRAHENT WithWarnings"],
            Resume(WizardStep.DataVerification, ticked).Where(t => t.TableStatus != TableStatus.Disabled).OrderBy(t => t.Position).Select(t => $"{t.Name} {t.TableStatus}"));

        // The resume as WizardViewModel.LoadStepState runs it after the file step (that view model builds WPF views): the
        // saved file config put on the file step's rows as ApplyFileConfigToViewModel does, the statuses loaded and the rows
        // ticked as LoadSavedTablesState does, the source checked as ValidateStepConnections does.
        List<Shared.DataStructures.TableData> Resume(WizardStep step, string[] rowsTicked)
        {
            var saved = context.SqliteService.LoadFileConnectionConfig(ConnectionType.FileCsv).Value;
            // A fresh registry and view model, so every status and tick below comes from the
            // staging file alone.
            var tables = TableDataRegistry.RegisterDefinitions();
            var resumed = new FileConfigViewModel(context.LogService, tables, new TableDataService(context));
            resumed.SetPlugin(plugin);
            resumed.BaseFolder = saved.BaseFolder!;
            // The rows are rebuilt only from the saved table-to-file map.
            resumed.Files.Clear();
            foreach (var (table, file) in saved.TableFiles!)
                resumed.Files.Add(new FileConfigItemViewModel { TableName = table, FileName = file });

            Assert.Equal(step, context.SqliteService.LoadStep().Value);
            Assert.True(context.SqliteService.LoadTableStatuses(tables).IsSuccess);
            resumed.ApplyTableStatuses();
            // Both sides are sorted, so the ticked rows must match rowsTicked in any order.
            Assert.Equal(rowsTicked.Order(), resumed.Files.Where(f => f.IsToImport).Select(f => f.TableName).Order());
            // showMessageBox false keeps the check from opening a dialog.
            Assert.True(resumed.Validate(showMessageBox: false));
            return tables;
        }
    }

    [Fact]
    public void PreviewEditsOfADecimalTypedWithACommaAndOfANumericWithAScaleAreSaved()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("KONTRAHENT");
        var kontrahent = staging.Table("KONTRAHENT");
        var service = new TableDataService(staging.Context);
        var row = service.LoadTableRows(kontrahent).Value[0];

        // The preview row as TablePreviewViewModel.LoadRows builds it (that view model needs WPF's
        // CollectionViewSource), edited in the grid, then saved as its Save does.
        var item = new TablePreviewItemViewModel(kontrahent.StructureColumns.Select((c, i) => (c.Key, Value: row[i])).ToDictionary(c => c.Key, c => c.Value),
            kontrahent.StructureColumns.ToDictionary(c => c.Key, c => c.Value), row.RowStatus, null, null, 1);
        // One value is typed with a decimal comma and the other with a dot; both must be stored as
        // 12.5 and 5.5.
        item["LIMIT_KUPIECKI"] = "12,5";
        item["DOMYSLNY_RABAT"] = "5.5";
        // item.Values still holds the loaded row's idLocal, so the update lands on the same row.
        Assert.True(staging.Context.SqliteService.UpdateRows(kontrahent, [item.Values]).IsSuccess);

        var saved = service.LoadTableRows(kontrahent).Value[0];
        Assert.Equal([12.5, 5.5], new[] { "LIMIT_KUPIECKI", "DOMYSLNY_RABAT" }.Select(c => Convert.ToDouble(kontrahent.Value(saved, c))));
    }

    [Fact]
    public void TableThePluginLacksIsReportedMissing()
    {
        using var staging = new StagingContext();
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        var import = new WizardImportService(staging.Context);

        // The CSV plug-in defines KONTRAHENT but not BANKI.
        Assert.True(import.CheckExsistTable(staging.Table("KONTRAHENT")));
        Assert.False(import.CheckExsistTable(staging.Table("BANKI")));
    }

    [Fact]
    public void MissingSourceFileFailsTheImportAndIsLogged()
    {
        using var staging = new StagingContext();
        var config = StagingContext.CsvSource(StagingContext.CsvTables);
        // TableFiles is case-insensitive, so this replaces MAGAZYN's file with a name the folder
        // lacks.
        config.TableFiles!["MAGAZYN"] = "BRAK.csv";
        staging.SelectPlugin(new PluginMain(), config);

        // The import reports failure instead of throwing, and the table's log names the file.
        Assert.True(new WizardImportService(staging.Context).Import(staging.Table("MAGAZYN")).IsFailure);
        Assert.Contains(staging.TableLogs("MAGAZYN"), l => l.Contains("BRAK.csv"));
    }
}
