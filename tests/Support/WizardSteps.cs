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
