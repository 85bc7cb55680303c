/*
 * Normalizes custom column types into standard types with fixed length, precision and scale, using
 * a static lookup table. ConvertToNormalizedType looks the source type up in Mappings. On a hit it
 * returns the mapped type and sizes with true; on a miss it returns the source type unchanged,
 * null sizes and false. The ColumnType constructor calls it and overwrites its own type and sizes
 * only when it returns true, so a mapped type always ends up with the table's sizes, whatever the
 * caller passed.
 */
using Shared.Enums;

namespace Shared.Helpers
{
    /// <summary>
    /// Pomocnicza klasa do pracy ze strukturami danych
    /// </summary>
    public static class ColumnDataTypeHelper
    {
        /// <summary>
        /// Each entry gives the target type, length, precision and scale, in that order. For
        /// example, T_OPIS_100_TYP becomes Varchar with length 100, precision 0 and scale 0, while
        /// T_MONEY_TYP becomes Decimal with length 9, precision 14 and scale 4. Types not listed
        /// here, including the standard ones, are left as they are.
        /// </summary>
        private static readonly Dictionary<ColumnDataType, ColumnDataTypeMapping> Mappings = new Dictionary<ColumnDataType, ColumnDataTypeMapping>
        {
            [ColumnDataType.T_CHECK_TYP] = new(ColumnDataType.TinyInt, 1, 3, 0),
            [ColumnDataType.T_DATA_TYP] = new(ColumnDataType.Integer, 4, 10, 0),
            [ColumnDataType.T_ID_TYP] = new(ColumnDataType.Numeric, 9, 18, 0),
            [ColumnDataType.T_ILOSC_TYP] = new(ColumnDataType.Decimal, 9, 16, 6),
            [ColumnDataType.T_KONTO_TYP] = new(ColumnDataType.Varchar, 70, 0, 0),
            [ColumnDataType.T_MONEY_MAX_TYP] = new(ColumnDataType.Decimal, 9, 19, 4),
            [ColumnDataType.T_MONEY_TYP] = new(ColumnDataType.Decimal, 9, 14, 4),
            [ColumnDataType.T_NAZWA_TYP] = new(ColumnDataType.Varchar, 50, 0, 0),
            [ColumnDataType.T_NUMER_9_2] = new(ColumnDataType.Decimal, 5, 9, 2),
            [ColumnDataType.T_NUMER_TXT] = new(ColumnDataType.Varchar, 30, 0, 0),
            [ColumnDataType.T_OPIS_100_TYP] = new(ColumnDataType.Varchar, 100, 0, 0),
            [ColumnDataType.T_OPIS_1000_TYP] = new(ColumnDataType.Varchar, 1000, 0, 0),
            [ColumnDataType.T_OPIS_200_TYP] = new(ColumnDataType.Varchar, 200, 0, 0),
            [ColumnDataType.T_OPIS_30_TYP] = new(ColumnDataType.Varchar, 30, 0, 0),
            [ColumnDataType.T_OPIS_50_TYP] = new(ColumnDataType.Varchar, 50, 0, 0),
            [ColumnDataType.T_OPIS_500_TYP] = new(ColumnDataType.Varchar, 500, 0, 0),
            [ColumnDataType.T_PROCENT_TYP] = new(ColumnDataType.Decimal, 5, 8, 4)
        };

        /// <summary>
        /// Konwertuje typy niestandardowe Ralsavel na typy standardowe
        /// </summary>
        /// <param name="sourceType">Typ źródłowy (potencjalnie niestandardowy)</param>
        /// <param name="targetType">Typ docelowy (standardowy)</param>
        /// <param name="length">Długość dla typów tekstowych</param>
        /// <param name="precision">Precyzja dla typów numerycznych</param>
        /// <param name="scale">Skala dla typów numerycznych</param>
        /// <returns>True jeśli konwersja była potrzebna, False jeśli typ jest już standardowy</returns>
        public static bool ConvertToNormalizedType(ColumnDataType sourceType, out ColumnDataType targetType, out int? length, out int? precision, out int? scale)
        {
            // A lookup by enum value, and a hit is the only path that returns true.
            if (Mappings.TryGetValue(sourceType, out var mapping))
            {
                targetType = mapping.TargetType;
                length = mapping.Length;
                precision = mapping.Precision;
                scale = mapping.Scale;
                return true;
            }

            // Out parameters must be assigned on every path, so a miss echoes the source type and
            // reports no sizes.
            targetType = sourceType;
            length = null;
            precision = null;
            scale = null;
            return false;
        }

        /// <summary>
        /// A read-only record of one table entry, with all four values fixed through the primary
        /// constructor.
        /// </summary>
        private sealed class ColumnDataTypeMapping(ColumnDataType targetType, int? length, int? precision, int? scale)
        {
            public ColumnDataType TargetType { get; } = targetType;
            public int? Length { get; } = length;
            public int? Precision { get; } = precision;
            public int? Scale { get; } = scale;
        }

        /// <summary>
        /// Lista typów tekstowych w klarionie
        /// </summary>
        public static readonly List<ColumnDataType> TextTypes = new List<ColumnDataType>
            {
                ColumnDataType.Varchar,
                ColumnDataType.Char,
                ColumnDataType.T_KONTO_TYP,
                ColumnDataType.T_NAZWA_TYP,
                ColumnDataType.T_NUMER_TXT,
                ColumnDataType.T_OPIS_1000_TYP,
                ColumnDataType.T_OPIS_100_TYP,
                ColumnDataType.T_OPIS_200_TYP,
                ColumnDataType.T_OPIS_30_TYP,
                ColumnDataType.T_OPIS_500_TYP,
                ColumnDataType.T_OPIS_50_TYP
            };
    }
}
