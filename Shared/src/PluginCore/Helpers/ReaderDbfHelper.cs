/*
 * Converts values from DBF row arrays into typed objects and prepares rows and their name-to-index
 * map for virtual columns. GetValue picks a getter by ColumnDataType, and each getter reads the
 * slot through GetRaw. Null, DBNull and blank text become null, and other values are converted
 * with invariant culture. RegisterVirtualColumns appends names to the map and
 * ExpandRowsForVirtualColumns widens the rows. Only after both can SetCompanyId, AssignRowId and
 * TruncateToLength write to those new indices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Shared.Enums;

namespace Shared.PluginCore.Helpers;

/// <summary>
/// Wspólne funkcje pomocnicze do konwersji i manipulacji wartościami odczytanymi z reader'ów DBF.
/// </summary>
public static class ReaderDbfHelper
{
    #region Odczyt typowanych wartości z tablicy wartości (object[])

    /// <summary>
    /// Pobiera wartość z tablicy kolumn po indeksie — zwraca null tylko gdy wartość jest DBNull lub null.
    /// </summary>
    private static object GetRaw(object[] columns, int index)
    {
        // A null array or an index outside the array throws instead of returning null, so a
        // missing column is an error while an empty cell is not.
        if (columns == null || index < 0 || index >= columns.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "Podany indeks jest spoza zakresu");
        }

        object value = columns[index];
        // DBNull is mapped to null so callers need only one null check.
        return (value == null || value == DBNull.Value) ? null : value;
    }

    private static string GetString(object[] columns, int index)
    {
        return GetRaw(columns, index)?.ToString();
    }

    private static decimal? GetDecimal(object[] columns, int index)
    {
        object v = GetRaw(columns, index);
        if (v == null) return null;
        string s = v.ToString()?.Trim() ?? string.Empty;
        // Whitespace-only text counts as no value; other content goes to Convert, which throws on
        // text it cannot read as a number.
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Converts the original object, not the trimmed string s.
        return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
    }

    private static int? GetInt(object[] columns, int index)
    {
        object v = GetRaw(columns, index);
        if (v == null) return null;
        string s = v.ToString()?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Convert.ToInt32 rounds a fractional number to the nearest even integer, e.g. a decimal
        // 2.5 gives 2 and 3.5 gives 4.
        return Convert.ToInt32(v, CultureInfo.InvariantCulture);
    }

    private static short? GetShort(object[] columns, int index)
    {
        object v = GetRaw(columns, index);
        if (v == null) return null;
        string s = v.ToString()?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Throws OverflowException for values outside the short range, e.g. 40000.
        return Convert.ToInt16(v, CultureInfo.InvariantCulture);
    }

    private static DateTime? GetDateTime(object[] columns, int index)
    {
        object v = GetRaw(columns, index);
        if (v == null) return null;
        string s = v.ToString()?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(s)) return null;
        return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
    }

    private static bool? GetBool(object[] columns, int index)
    {
        object v = GetRaw(columns, index);
        if (v == null) return null;
        string s = v.ToString()?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(s)) return null;
        // For a string, Convert.ToBoolean accepts only true or false, ignoring case, so the text 1
        // throws, while a numeric 1 gives true.
        return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
    }

    private static Guid GetGuid(object[] columns, int index)
    {
        string s = GetRaw(columns, index)?.ToString().Trim();
        // Unlike the other getters this never returns null: a missing or unreadable value gets a
        // new random Guid on every call.
        return Guid.TryParse(s, out Guid result) ? result : Guid.NewGuid();
    }

    /// <summary>
    /// Zwraca wartość odpowiednio zrzutowaną na podstawie <see cref="ColumnDataType"/>.
    /// </summary>
    public static object GetValue(object[] columns, int index, ColumnDataType columnDataType)
    {
        // SmallInt and TinyInt both yield short?; any type not listed throws NotSupportedException
        // instead of returning the raw value.
        return columnDataType switch
        {
            ColumnDataType.Integer or ColumnDataType.T_ID_TYP
                => GetInt(columns, index),
            ColumnDataType.SmallInt
                => GetShort(columns, index),
            ColumnDataType.TinyInt
                => GetShort(columns, index),
            ColumnDataType.Decimal or ColumnDataType.Numeric or ColumnDataType.T_ILOSC_TYP or ColumnDataType.T_MONEY_MAX_TYP or ColumnDataType.T_MONEY_TYP or ColumnDataType.T_NUMER_9_2 or ColumnDataType.T_PROCENT_TYP
                => GetDecimal(columns, index),
            ColumnDataType.DateTime or ColumnDataType.T_DATA_TYP
                => GetDateTime(columns, index),
            ColumnDataType.Bit or ColumnDataType.T_CHECK_TYP
                => GetBool(columns, index),
            ColumnDataType.UniqueIdentifier
                => GetGuid(columns, index),
            ColumnDataType.Char or ColumnDataType.T_KONTO_TYP or ColumnDataType.T_NAZWA_TYP or ColumnDataType.T_NUMER_TXT or ColumnDataType.T_OPIS_1000_TYP or ColumnDataType.T_OPIS_100_TYP or ColumnDataType.T_OPIS_200_TYP or ColumnDataType.T_OPIS_30_TYP or ColumnDataType.T_OPIS_500_TYP or ColumnDataType.T_OPIS_50_TYP or ColumnDataType.Varchar
                => GetString(columns, index),
            _ => throw new NotSupportedException($"Nieobsługiwany typ kolumny DBF: {columnDataType}")
        };
    }

    #endregion

    #region Operacje na nagłówkach i kolumnach wirtualnych

    /// <summary>
    /// Dodaje kolumny wirtualne do mapy indeksów kolumn.
    /// </summary>
    public static void RegisterVirtualColumns(Dictionary<string, int> columnIndex, string[] virtualColumns)
    {
        // Each new name gets the current count as its index, so a map of 10 columns plus ID_FIRMY
        // and LP gives 10 and 11. This lines up with row positions only when existing indices are
        // 0 to Count-1, and names already present keep their index.
        foreach (string col in virtualColumns)
        {
            if (!columnIndex.ContainsKey(col))
                columnIndex.Add(col, columnIndex.Count);
        }
    }

    /// <summary>
    /// Poszerza wszystkie wiersze tablicy o dodatkowe kolumny wirtualne.
    /// </summary>
    public static void ExpandRowsForVirtualColumns(List<object[]> rows, int extraColumns)
    {
        // Each row is replaced by a new, longer array with the original values copied to the front
        // and nulls in the extra slots; the list itself is updated in place.
        for (int i = 0; i < rows.Count; i++)
        {
            object[] original = rows[i];
            object[] expanded = new object[original.Length + extraColumns];
            Array.Copy(original, expanded, original.Length);
            rows[i] = expanded;
        }
    }

    /// <summary>
    /// Ustawia ID_FIRMY = 1 dla wiersza.
    /// </summary>
    public static void SetCompanyId(object[] row, Dictionary<string, int> columnIndex)
    {
        // Throws KeyNotFoundException when ID_FIRMY is not in the map; the row must already be
        // wide enough for its index.
        row[columnIndex["ID_FIRMY"]] = 1;
    }

    /// <summary>
    /// Ustawia LP jako kolejny numer wiersza (1-based), jeśli wartość jest typu Int.
    /// </summary>
    public static void AssignRowId(object[] row, Dictionary<string, int> columnIndex, int rowIndex)
    {
        int lpIndex = columnIndex["LP"];
        // Only a value that is already a boxed int is replaced, so null and other types stay as
        // they are; rowIndex 0 gives LP 1.
        if (row[lpIndex] is int)
            row[lpIndex] = rowIndex + 1;
    }

    /// <summary>
    /// Skraca wartość kolumny do długości zdefiniowanej w definicji kolumn.
    /// </summary>
    public static void TruncateToLength(
        object[] row,
        Dictionary<string, int> columnIndex,
        List<FileColumnType> columnDefinitions,
        string sourceColumn,
        string targetColumn)
    {
        // A source column not in the map leaves the row untouched.
        if (!columnIndex.TryGetValue(sourceColumn, out int idx))
            return;

        string value = row[idx]?.ToString() ?? string.Empty;
        // The limit is looked up by target name while the value is read by source name; with no
        // matching definition or no Length the limit is int.MaxValue and nothing is cut.
        int maxLength = GetMaxLength(columnDefinitions, targetColumn);
        // A null value is written back as an empty string even when nothing is cut.
        row[idx] = value.Length > maxLength ? value[..maxLength] : value;
    }

    /// <summary>
    /// Skraca wartość do podanej maksymalnej długości.
    /// </summary>
    public static string TruncateToLength(string value, int maxLength)
    {
        // Expects a non-null value, e.g. ABCDEF with maxLength 4 gives ABCD.
        return value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// Zwraca maksymalną długość kolumny na podstawie definicji i nazwy kolumny docelowej.
    /// </summary>
    public static int GetMaxLength(List<FileColumnType> columnDefinitions, string targetColumn)
    {
        // Find matches the target name exactly, with case, and uses the first match.
        return columnDefinitions
            .Find(c => c.ColumnTarget == targetColumn)?.TypeInfo?.Length ?? int.MaxValue;
    }

    #endregion
}
