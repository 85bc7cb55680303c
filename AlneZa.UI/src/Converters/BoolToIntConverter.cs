using System;
using System.Windows.Data;

namespace AlneZa.UI.Converters
{
    /// <summary>
    /// One-way converter that maps true to 1. False, null and any value that is not a bool all
    /// become 0.
    /// </summary>
    public class BoolToIntConverter : IValueConverter
    {
        //Metoda, która będzie przeprowadzała konwersje wartości z model'u na wartość widoczną
        //przez widok.
        public object Convert(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            bool v;
            if (value is Boolean)
            {
                v = (bool)value;
            }
            else { return 0; }
            if (v==true) { return 1; }
            else {  return 0; }
        }
        //Metoda, która będzie powstrzymywała konwersje w przeciwną stronę. 
        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
