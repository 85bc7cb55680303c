using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Services;
using SyvaNix.Services.Wizard;
using Xunit;

namespace SyvaNix.Tests.Support;

/// <summary>
/// The import and verification steps for one table, in the order ProcessingViewModel calls the
/// Wizard services (its WPF parts — timers, collection views — can't run here).
/// </summary>
internal static class WizardSteps
{
    public static void ImportAndVerify(this StagingContext staging, params string[] tableNames)
    {
        var context = staging.Context;
        var import = new WizardImportService(context);
        var save = new WizardSaveService(context);
        var validators = new WizardValidatorService(context);
        var tableDataService = new TableDataService(context);
        foreach (var table in tableNames.Select(staging.Table))
        {
            Assert.True(import.Import(table).IsSuccess);
            Assert.True(save.SaveImportedRows(table).IsSuccess);
            Assert.True(save.SaveTable(table).IsSuccess);
            table.Rows.Clear();

            table.Rows = tableDataService.LoadTableRows(table).Value;
            var snapshot = tableDataService.CreateRowsStatusSnapshot(table);
            Assert.True(validators.Validate(table).IsSuccess);
            Assert.True(tableDataService.SaveRowsStatus(table, snapshot).IsSuccess);
            table.WarningRows = table.Rows.Count(r => r.RowStatus == RowStatus.Warning);
            Assert.True(save.SaveTable(table).IsSuccess);
            table.Rows.Clear();
        }
    }
}

internal static class MsSqlSource
{
    /// <summary>
    /// A source database in the stand-in SQL Server, filled from a seed file under Data (its batches
    /// split at GO lines, as a person would run it); the source step's connection to it.
    /// </summary>
    public static Shared.Connections.MsSql.MsSqlConnectionConfig Seed(this TargetDatabase server, string database, string seedFile)
    {
        server.ExecuteOn("master", "CREATE DATABASE " + database);
        var batches = System.Text.RegularExpressions.Regex.Split(File.ReadAllText(Path.Combine(StagingContext.DataFolder, seedFile)), @"^\s*GO\s*$",
            System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        server.ExecuteOn(database, batches.Where(b => b.Trim().Length > 0).ToArray());
        return server.Config(database);
    }

    /// <summary>
    /// The load and import steps as ProcessingViewModel runs them (its WPF parts left out): CheckTables
    /// marks the tables the plug-in has no definition for Unavailable, then ExecuteImportStep imports,
    /// saves and clears every other table in turn; a failing table ends the step, here with its log.
    /// </summary>
    public static void ImportStep(this StagingContext staging)
    {
        var import = new WizardImportService(staging.Context);
        var save = new WizardSaveService(staging.Context);
        foreach (var table in staging.Context.Tables.Where(t => !import.CheckExsistTable(t)))
            table.TableStatus = TableStatus.Unavailable;
        foreach (var table in staging.Context.Tables.Where(t => t.TableStatus is not (TableStatus.Unavailable or TableStatus.Disabled)))
        {
            var result = import.Import(table);
            Assert.True(result.IsSuccess, table.Name + ": " + string.Join(" | ", staging.TableLogs(table.Name)));
            var saved = save.SaveImportedRows(table);
            Assert.True(saved.IsSuccess, table.Name + ": " + (saved.IsFailure ? saved.Error : ""));
            Assert.True(save.SaveTable(table).IsSuccess);
            table.Rows.Clear();
        }
    }

    /// <summary>A staged table's rows as the staging file holds them, each as column → value.</summary>
    public static List<Dictionary<string, object?>> Staged(this StagingContext staging, string tableName)
    {
        var table = staging.Table(tableName);
        return new TableDataService(staging.Context).LoadTableRows(table).Value
            .Select(r => table.StructureColumns.Select((c, i) => (c.Key, Value: r[i])).ToDictionary(x => x.Key, x => (object?)x.Value)).ToList();
    }
}
