/*
 * Turns an encryption mode into display text for WPF bindings, using a localized resource when one
 * exists and the enum name otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Shared.Connections.MsSql;

namespace SyvaNix.Helpers;

public class MsSqlEncryptionModeToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        MsSqlEncryptionMode mode = (MsSqlEncryptionMode)value;

        // For Strict the key is MsSqlEncryptionMode_Strict. value must be a boxed
        // MsSqlEncryptionMode, or the cast above throws.
        string key = $"MsSqlEncryptionMode_{mode}";

        string localized =
            Properties.Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);

        if (!string.IsNullOrEmpty(localized))
            return localized;

        return mode.ToString();
    }

    /// <summary>
    /// Works for one-way bindings only.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
