/*
 * Picks the value to store in a column whose imported value is empty. ResolveDefaultValue tries
 * the column's schema default first. A date marker gives today, either as a Clarion day count or
 * as a DateTime. Any other default has its SQL parentheses and quotes removed and is parsed into
 * the column's CLR type. When no usable default remains, an Integer column with a Clarion date
 * name gets today's day count, a non-nullable column gets a type-specific zero and a nullable one
 * gets null; IsValueEmpty is the emptiness test that the row validator and inserter also use.
 */
using System;
using System.Globalization;
using Shared.DataStructures;
using Shared.Enums;

namespace Shared.PluginCore.Helpers.Processing;

public static class CsvDefaultValueResolver
{
    public static object ResolveDefaultValue(ColumnType columnType, string columnName)
    {
        if (!string.IsNullOrEmpty(columnType.DefaultValue))
        {
            // The Clarion marker is checked before the SQL date marker, so a default containing
            // both yields a Clarion day count whatever the column name.
            if (columnType.DefaultValue.Contains(Configuration.ClarionDateConfig.ClarionDateFunctionMarker, StringComparison.OrdinalIgnoreCase))
            {
                return TodayAsClarionDate();
            }

            if (columnType.DefaultValue.Contains(Configuration.ClarionDateConfig.SqlGetDateMarker, StringComparison.OrdinalIgnoreCase))
            {
                // Cast to object so both arms of the conditional share a type; only columns whose
                // name is in the configured keyword list get the Clarion int, others get
                // DateTime.Today with no time part.
                return IsClarionDateColumn(columnName) ? (object)TodayAsClarionDate() : DateTime.Today;
            }

            string stripped = StripSqlDefault(columnType.DefaultValue);

            // Nie próbuj parsować wyrażeń SQL (zawierających nawiasy) jako literałów
            if (!stripped.Contains("(") && !stripped.Contains(")"))
            {
                // Example: a default of ((0)) strips to 0 and, for an Integer column, parses to
                // int 0. A default that fails to parse for the type gives null, and a
                // whitespace-only string result also counts as empty; both fall through to the
                // fallbacks below.
                object parsed = ConvertToTypedValue(stripped, columnType.ColumnDataType);
                if (!IsValueEmpty(parsed))
                {
                    return parsed;
                }
            }
        }

        // Integer + kolumna daty Clarion — traktuj jak pole daty w formacie Clarion date (int)
        if (columnType.ColumnDataType == ColumnDataType.Integer && IsClarionDateColumn(columnName))
        {
            return TodayAsClarionDate();
        }

        // Jeżeli kolumna nie dopuszcza NULL — przypisz domyślną wartość zerową
        if (!columnType.IsNullable)
        {
            return GetZeroValue(columnType.ColumnDataType);
        }

        // Kolumna nullable bez DefaultValue — null (NULL jest poprawnym wyborem)
        return null;
    }

    /// <summary>
    /// Treats null and whitespace-only strings as empty; any other object, including 0, false or an
    /// empty Guid, counts as a value.
    /// </summary>
    public static bool IsValueEmpty(object value)
    {
        if (value == null) return true;
        if (value is string s && string.IsNullOrWhiteSpace(s)) return true;
        return false;
    }

    /// <summary>
    /// Sprawdza, czy nazwa kolumny wskazuje na kolumnę daty w formacie Clarion (liczba
    /// dni od epoki Clarion). Lista nazw jest wspólna dla wszystkich pluginów.
    /// </summary>
    private static bool IsClarionDateColumn(string columnName)
    {
        // The whole name must match a keyword, ignoring case; a name that merely contains a
        // keyword does not count.
        foreach (string keyword in Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.ClarionDateColumnKeywords)
        {
            if (columnName.Equals(keyword, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static int TodayAsClarionDate()
    {
        // Whole days between today and the configured epoch; the cast drops any fractional day.
        return (int)(DateTime.Today - Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.ClarionEpoch).TotalDays;
    }

    private static string StripSqlDefault(string defaultValue)
    {
        string result = defaultValue.Trim();
        // Peels every layer of outer parentheses, then at most one pair of single quotes, so
        // (('abc')) becomes abc. A value like (a)+(b) also loses its outer pair and becomes a)+(b,
        // which the parenthesis check in the caller then keeps from being parsed.
        while (result.StartsWith("(") && result.EndsWith(")"))
        {
            result = result[1..^1];
        }
        if (result.StartsWith("'") && result.EndsWith("'"))
        {
            result = result[1..^1];
        }
        return result;
    }

    private static object ConvertToTypedValue(string value, ColumnDataType dataType)
    {
        // Returns null when parsing fails so the caller can fall back. TinyInt is parsed as short
        // and decimals use invariant culture with a dot separator. Bit accepts 1/0 and true/false
        // before trying bool.TryParse, and unlisted types come back as the stripped string itself.
        return dataType switch
        {
            ColumnDataType.Integer or ColumnDataType.T_ID_TYP
                => int.TryParse(value, out int intVal) ? intVal : null,
            ColumnDataType.SmallInt
                => short.TryParse(value, out short smallVal) ? smallVal : null,
            ColumnDataType.TinyInt
                => short.TryParse(value, out short tinyVal) ? tinyVal : null,
            ColumnDataType.Decimal or ColumnDataType.Numeric or ColumnDataType.T_ILOSC_TYP or ColumnDataType.T_MONEY_MAX_TYP or ColumnDataType.T_MONEY_TYP or ColumnDataType.T_NUMER_9_2 or ColumnDataType.T_PROCENT_TYP
                => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal decVal) ? decVal : null,
            ColumnDataType.Bit or ColumnDataType.T_CHECK_TYP
                => (value == "1" || value == "true" || value == "True") ? true : (value == "0" || value == "false" || value == "False") ? false : bool.TryParse(value, out bool boolVal) ? boolVal : null,
            ColumnDataType.UniqueIdentifier
                => Guid.TryParse(value, out Guid guidVal) ? guidVal : null,
            _ => value
        };
    }

    private static object GetZeroValue(ColumnDataType dataType)
    {
        // Fallback for non-nullable columns without a usable default. DateTime-like types get int
        // 0 rather than a DateTime, UniqueIdentifier gets a new Guid on each call, and unlisted
        // types get an empty string.
        return dataType switch
        {
            ColumnDataType.Integer or ColumnDataType.T_ID_TYP => 0,
            ColumnDataType.SmallInt or ColumnDataType.TinyInt => (short)0,
            ColumnDataType.Decimal or ColumnDataType.Numeric or ColumnDataType.T_ILOSC_TYP or ColumnDataType.T_MONEY_MAX_TYP or ColumnDataType.T_MONEY_TYP or ColumnDataType.T_NUMER_9_2 or ColumnDataType.T_PROCENT_TYP
                => 0m,
            ColumnDataType.DateTime or ColumnDataType.T_DATA_TYP => 0,
            ColumnDataType.Bit or ColumnDataType.T_CHECK_TYP => false,
            ColumnDataType.UniqueIdentifier => Guid.NewGuid(),
            _ => string.Empty
        };
    }
}
