/*
 * One-way WPF value converter that returns the negation of a bool; any other value, null included,
 * comes back unchanged, and ConvertBack always throws NotSupportedException, so bindings using it
 * must not write back to the source.
 */
using System;
using System.Windows.Data;

namespace AlneZa.UI.Converters
{
    public class BoolNegativeConverter : IValueConverter
    {
        //Metoda, przeprowadzająca konwersję.
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Boolean)
            {
                bool v = (bool)value;
                return !v;
            }
            return value;
        }
        //Metoda, która będzie powstrzymywała konwersje w przeciwną stronę. 
        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
