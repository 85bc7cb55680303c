using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Validators;

namespace SyvaNix.Services.Validators;

/// <summary>
/// Sprawdza wartości jednej kolumny w wierszach o statusie Valid. Wiersz z niepoprawną wartością
/// dostaje status Warning, a walidator trafia do jego RowStatusReasons. Puste wartości są pomijane.
/// </summary>
public abstract class ColumnValidatorBase : IValidator
{
    protected ColumnValidatorBase(string columnName)
    {
        ColumnName = columnName;
    }

    public string ColumnName { get; }

    public abstract int Id { get; }
    public abstract string Name { get; }
    public abstract string Description { get; }
    public bool Active { get; set; } = true;

    public string MissingColumnText => $"{Name}: brak kolumny {ColumnName} w tabeli.";
    public string SuccessText => $"{Name}: wartości w kolumnie {ColumnName} są poprawne.";
    public string WarningText => $"{Name}: wykryto niepoprawne wartości w kolumnie {ColumnName}.";
    public string NotActiveText => $"{Name}: walidator jest nieaktywny.";
    public string WarningInfo => $"Niepoprawna wartość w kolumnie {ColumnName} ({Description}).";

    /// <summary>
    /// Sprawdza pojedynczą, niepustą wartość kolumny.
    /// </summary>
    protected abstract bool IsValid(string value);

    public Result Validate(TableData tableData)
    {
        int index = tableData.StructureColumns.FindIndex(c => string.Equals(c.Key, ColumnName, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            return Result.Failure(MissingColumnText);
        }

        foreach (var row in tableData.Rows.Where(r => r.RowStatus == RowStatus.Valid || r.RowStatus == RowStatus.Warning))
        {
            string value = index < row.Count() ? row[index]?.ToString()?.Trim() ?? string.Empty : string.Empty;
            if (value.Length == 0 || IsValid(value))
            {
                continue;
            }
            row.RowStatus = RowStatus.Warning;
            if (!row.RowStatusReasons.Any(r => r.Id == Id))
            {
                row.RowStatusReasons.Add(this);
            }
        }
        return Result.Success();
    }

    /// <summary>
    /// Suma ważona cyfr modulo 11 (NIP, REGON).
    /// </summary>
    protected static int WeightedSumModulo(string digits, int[] weights, int modulo)
    {
        int sum = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            sum += (digits[i] - '0') * weights[i];
        }
        return sum % modulo;
    }

    protected static bool IsDigits(string value, int length)
    {
        return value.Length == length && value.All(char.IsAsciiDigit);
    }
}
