using System;
using System.Data;

namespace Shared.PluginCore.Helpers;

public static class ReaderHelper
{
    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>decimal</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>decimal</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static decimal? GetDecimal(this IDataReader reader, string columnName)
    {
        // GetOrdinal throws IndexOutOfRangeException for an unknown column name, so a missing
        // column fails here rather than returning null.
        int index = reader.GetOrdinal(columnName);
        // GetDecimal is typed, so the column must already hold a decimal-compatible value; no text
        // parsing happens here.
        return reader.IsDBNull(index) ? null : reader.GetDecimal(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>double</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>double</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static double? GetDouble(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // The stored type must convert to double, or the provider throws InvalidCastException.
        return reader.IsDBNull(index) ? null : reader.GetDouble(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>string</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>string</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static string GetString(this IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // GetString throws InvalidCastException when the column is not a text type; use GetObject
        // for mixed types.
        return reader.IsDBNull(index) ? null : reader.GetString(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>byte</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>byte</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static byte? GetByte(this IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // A value outside 0..255 or a non-byte column makes the provider throw.
        return reader.IsDBNull(index) ? null : reader.GetByte(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>Guid</c> (GUID) na podstawie nazwy kolumny.
    /// Jeśli wartość w bazie danych jest NULL, pustym polem lub niepoprawnym formatem – generuje nowy GUID.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <see cref="System.Guid"/> lub nowy GUID wygenerowany w przypadku wartości <c>null</c>, pustej lub błędnej.
    /// </returns>
    public static Guid GetGuid(this IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // GetValue plus ToString lets both uniqueidentifier and text columns be read the same way.
        string value = reader.IsDBNull(index) ? null : reader.GetValue(index)?.ToString().Trim();

        // Blank or malformed text is not an error: a new random Guid is generated on every call,
        // so results are not repeatable.
        return string.IsNullOrWhiteSpace(value) || !Guid.TryParse(value, out Guid guid)
            ? Guid.NewGuid()
            : guid;
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>int</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>int</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static int? GetInt(this IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // A bigint or decimal column throws InvalidCastException here; the type is not widened or
        // narrowed.
        return reader.IsDBNull(index) ? null : reader.GetInt32(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>DateTime</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>DateTime</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static DateTime? GetDateTime(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // The value is returned as stored, with no time zone or culture adjustment.
        return reader.IsDBNull(index) ? null : reader.GetDateTime(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako ogólny obiekt (<c>object</c>) na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>object</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static object GetObject(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // Returns the provider's own type; DBNull is mapped to null so callers never see
        // DBNull.Value.
        return reader.IsDBNull(index) ? null : reader.GetValue(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>bool</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>bool</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static bool? GetBool(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // Requires a bit or boolean column; numeric 0/1 in other types may throw.
        return reader.IsDBNull(index) ? null : reader.GetBoolean(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako tablicę bajtów <c>byte[]</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>byte[]</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static byte[] GetBinary(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // The cast throws InvalidCastException if the column is not binary.
        return reader.IsDBNull(index) ? null : (byte[])reader.GetValue(index);
    }

    /// <summary>
    /// Odczytuje wartość z <see cref="IDataReader"/> jako <c>short</c> na podstawie nazwy kolumny.
    /// Zwraca <c>null</c>, jeśli wartość w bazie danych jest NULL.
    /// </summary>
    /// <param name="reader">Źródło danych odczytane z bazy danych.</param>
    /// <param name="columnName">Nazwa kolumny do odczytania.</param>
    /// <returns>
    /// Wartość kolumny jako <c>short</c> albo <c>null</c>, gdy kolumna zawiera DB NULL.
    /// </returns>
    public static short? GetShort(IDataReader reader, string columnName)
    {
        int index = reader.GetOrdinal(columnName);
        // Requires a smallint-compatible column; no range conversion is applied.
        return reader.IsDBNull(index) ? null : reader.GetInt16(index);
    }
}
