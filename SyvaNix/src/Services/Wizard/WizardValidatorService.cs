using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Context;

namespace SyvaNix.Services.Wizard;

/// <summary>
/// Verifies the rows of a table loaded from the staging file with the table's validators.
/// </summary>
public class WizardValidatorService
{
    private readonly IntegrationContext _integrationContext;

    public WizardValidatorService(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
    }

    /// <summary>
    /// Rows not yet exported start again as Valid without reasons, so a row corrected in the
    /// preview loses its warning. Each active validator then marks the rows it rejects as Warning.
    /// The table becomes WithWarnings when any row has a warning, otherwise Verified. The returned
    /// text lists each validator's outcome.
    /// </summary>
    public Result<string> Validate(TableData table)
    {
        foreach (var row in table.Rows.Where(r => r.RowStatus == RowStatus.New || r.RowStatus == RowStatus.Valid || r.RowStatus == RowStatus.Warning))
        {
            row.RowStatus = RowStatus.Valid;
            row.RowStatusReasons = [];
        }

        var lines = new List<string>();
        foreach (var validator in table.Validators)
        {
            if (!validator.Active)
            {
                lines.Add(validator.NotActiveText);
                continue;
            }

            var result = validator.Validate(table);
            if (result.IsFailure)
            {
                _integrationContext.LogService.AddTableLog(LogLevel.Error, result.Error, table);
                return Result.Failure<string>(result.Error);
            }

            bool hasWarnings = table.Rows.Any(r => r.RowStatusReasons.Contains(validator));
            lines.Add(hasWarnings ? validator.WarningText : validator.SuccessText);
            _integrationContext.LogService.AddTableLog(hasWarnings ? LogLevel.Warning : LogLevel.Info, lines[^1], table);
        }

        table.TableStatus = table.Rows.Any(r => r.RowStatus == RowStatus.Warning) ? TableStatus.WithWarnings : TableStatus.Verified;
        return Result.Success(string.Join(Environment.NewLine, lines));
    }
}
