/*
 * Column data types: generic SQL types plus named T_ types. CsvConnectionService maps most to a
 * header label; Binary and Image have no entry and fall back to their enum name, and TinyInt shows
 * a fixed literal label.
 */
namespace Shared.Enums
{
    public enum ColumnDataType
    {
        Binary,
        Bit,
        Char,
        DateTime,
        Decimal,
        Image,
        Integer,
        Numeric,
        SmallInt,
        TinyInt,
        T_CHECK_TYP,
        T_DATA_TYP,
        T_ID_TYP,
        T_ILOSC_TYP,
        T_KONTO_TYP,
        T_MONEY_MAX_TYP,
        T_MONEY_TYP,
        T_NAZWA_TYP,
        T_NUMER_9_2,
        T_NUMER_TXT,
        T_OPIS_1000_TYP,
        T_OPIS_100_TYP,
        T_OPIS_200_TYP,
        T_OPIS_30_TYP,
        T_OPIS_500_TYP,
        T_OPIS_50_TYP,
        T_PROCENT_TYP,
        UniqueIdentifier,
        Varchar
    }
}
