/*
 * Converts one cell of a split CSV line into the .NET value that matches a column data type.
 * GetValue chooses a typed reader from the ColumnDataType. Each reader takes the raw text through
 * GetString and treats blank text as null, except that the GUID reader creates a new GUID instead.
 * Text that does not parse throws a FormatException that names the column index and the value.
 */
using Shared.Enums;
using System.Globalization;

namespace Shared.PluginCore.Helpers;

public static class ReaderCsvHelper
{
    private static string? GetString(string[] columns, int index)
    {
        // A null array or an index outside 0..Length-1 throws here, before any typed conversion
        // runs.
        if (columns == null || index < 0 || index >= columns.Length)
        {
            throw new ArgumentNullException("columns", "Podany indeks jest spoza zakresu");
        }

        var value = columns[index];
        // Only an empty string becomes null; whitespace-only text is returned as it is, so Char
        // and Varchar columns keep it.
        return string.IsNullOrEmpty(value) ? null : value;
    }

    private static decimal? GetDecimal(string[] columns, int index)
    {
        var value = GetString(columns, index);
        
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Commas become dots and the text is parsed with invariant culture, so "12,50" gives
        // 12.50, while "1.234,56" becomes "1.234.56" and throws.
        if (!decimal.TryParse(value.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
        {
            throw new FormatException($"Nieprawidłowy format liczby dziesiętnej w kolumnie {index}: {value}");
        }

        return result;
    }

    private static Guid GetGuid(string[] columns, int index)
    {
        var value = GetString(columns, index);

        if (string.IsNullOrWhiteSpace(value))
        {
            // A blank cell never yields null here; each such row gets a freshly generated GUID.
            return Guid.NewGuid();
        }

        if (!Guid.TryParse(value, out var result))
        {
            throw new FormatException($"Nieprawidłowy format GUID w kolumnie {index}: {value}");
        }

        return result;
    }

    private static int? GetInt(string[] columns, int index)
    {
        var value = GetString(columns, index);

        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // With invariant culture and NumberStyles.Integer, "42" and "-7" parse, but "4.0" or "1
        // 000" throw.
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
        {
            throw new FormatException($"Nieprawidłowy format liczby całkowitej w kolumnie {index}: {value}");
        }
        return result;
    }

    private static DateTime? GetDateTime(string[] columns, int index)
    {
        var value = GetString(columns, index);

        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Dates are parsed with invariant culture rules, not the culture of the machine running
        // the import.
        if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
        {
            throw new FormatException($"Nieprawidłowy format daty w kolumnie {index}: {value}");
        }

        return result;
    }

    private static bool? GetBool(string[] columns, int index)
    {
        var value = GetString(columns, index);
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Only "true" or "false" is accepted, in any letter case; "1", "0" or "T" throw.
        if (!bool.TryParse(value, out var result))
        {
            throw new FormatException($"Nieprawidłowy format wartości logicznej w kolumnie {index}: {value}");
        }

        return result;
    }

    private static short? GetShort(string[] columns, int index)
    {
        var value = GetString(columns, index);

        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (!short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
        {
            throw new FormatException($"Nieprawidłowy format liczby całkowitej (short) w kolumnie {index}: {value}");
        }
        return result;
    }

    public static object? GetValue(string[] columns, int index, ColumnDataType columnDataType)
    {
        // SmallInt and TinyInt both use the short reader, so values are checked only against the
        // short range (-32768..32767). Any type not listed throws NotSupportedException.
        return columnDataType switch
        {
            ColumnDataType.Integer => GetInt(columns, index),
            ColumnDataType.SmallInt => GetShort(columns, index),
            ColumnDataType.TinyInt => GetShort(columns, index),
            ColumnDataType.Decimal => GetDecimal(columns, index),
            ColumnDataType.Numeric => GetDecimal(columns, index),
            ColumnDataType.DateTime => GetDateTime(columns, index),
            ColumnDataType.Bit => GetBool(columns, index),
            ColumnDataType.UniqueIdentifier => GetGuid(columns, index),
            ColumnDataType.Char => GetString(columns, index),
            ColumnDataType.Varchar => GetString(columns, index),
            ColumnDataType.T_CHECK_TYP => GetBool(columns, index),
            ColumnDataType.T_ID_TYP => GetInt(columns, index),
            ColumnDataType.T_ILOSC_TYP => GetDecimal(columns, index),
            ColumnDataType.T_KONTO_TYP => GetString(columns, index),
            ColumnDataType.T_MONEY_MAX_TYP => GetDecimal(columns, index),
            ColumnDataType.T_MONEY_TYP => GetDecimal(columns, index),
            ColumnDataType.T_NAZWA_TYP => GetString(columns, index),
            ColumnDataType.T_NUMER_9_2 => GetDecimal(columns, index),
            ColumnDataType.T_NUMER_TXT => GetString(columns, index),
            ColumnDataType.T_OPIS_100_TYP => GetString(columns, index),
            ColumnDataType.T_OPIS_1000_TYP => GetString(columns, index),
            ColumnDataType.T_OPIS_200_TYP => GetString(columns, index),
            ColumnDataType.T_OPIS_30_TYP => GetString(columns, index),
            ColumnDataType.T_OPIS_50_TYP => GetString(columns, index),
            ColumnDataType.T_OPIS_500_TYP => GetString(columns, index),
            ColumnDataType.T_PROCENT_TYP => GetDecimal(columns, index),
            ColumnDataType.T_DATA_TYP => GetDateTime(columns, index),
            _ => throw new NotSupportedException($"Nieobsługiwany typ kolumny CSV: {columnDataType}"),
        };
    }
}
