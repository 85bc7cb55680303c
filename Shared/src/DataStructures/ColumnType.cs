using Shared.Enums;
using Shared.Helpers;

namespace Shared.DataStructures
{
    /// <summary>
    /// Reprezentuje informację na temat typu kolumny
    /// </summary>
    public class ColumnType
    {
        /// <summary>
        /// Typ danych kolumny
        /// </summary>
        public ColumnDataType ColumnDataType { get; set; }

        /// <summary>
        /// Maksymalna długość tekstów
        /// </summary>
        public int? Length { get; set; }

        /// <summary>
        /// Maksymalna liczba cyfr w liczbach
        /// </summary>
        public int? Precision { get; set; }

        /// <summary>
        /// Liczba cyfr po przecinku w liczbach
        /// </summary>
        public int? Scale { get; set; }

        /// <summary>
        /// Czy kolumna może zawierać NULL
        /// </summary>
        public bool IsNullable { get; set; }

        /// <summary>
        /// Czy kolumna jest primary key
        /// </summary>
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Czy kolumna jest autoincrement
        /// </summary>
        public bool IsAutoIncrement { get; set; }

        /// <summary>
        /// Domyślna wartość kolumny
        /// </summary>
        public string? DefaultValue { get; set; }

        /// <summary>
        /// Warunki CHECK dla validacji kolumny
        /// </summary>
        public string? CheckConstraint { get; set; }

        public ColumnType(
          ColumnDataType columnDataType,
          int? length = null,
          int? precision = null,
          int? scale = null,
          bool isNullable = true,
          bool isPrimaryKey = false,
          bool isAutoIncrement = false,
          string? defaultValue = null,
          string? checkConstraint = null)
        {
            ColumnDataType = columnDataType;
            Length = length;
            Precision = precision;
            Scale = scale;
            IsNullable = isNullable;
            IsPrimaryKey = isPrimaryKey;
            IsAutoIncrement = isAutoIncrement;
            DefaultValue = defaultValue;
            CheckConstraint = checkConstraint;

            if (ColumnDataTypeHelper.ConvertToNormalizedType(
                ColumnDataType,
                out var normalizedType,
                out var normalizedLength,
                out var normalizedPrecision,
                out var normalizedScale))
            {
                ColumnDataType = normalizedType;
                Length = normalizedLength;
                Precision = normalizedPrecision;
                Scale = normalizedScale;
            }
        }

        /// <summary>
        /// Tworzy kopię bieżącej instancji <see cref="ColumnType"/>, zachowując wszystkie właściwości definicji kolumny.
        /// </summary>
        /// <returns>Nowa instancja <see cref="ColumnType"/> będąca kopią bieżącej.</returns>
        public ColumnType Clone()
        {
            return new ColumnType(
            ColumnDataType,
            Length,
            Precision,
            Scale,
            IsNullable,
            IsPrimaryKey,
            IsAutoIncrement,
            DefaultValue,
            CheckConstraint
            );
        }

        public override string ToString()
        {
            return ColumnDataType.ToString();
        }
    }
}
