/*
 * Negates a bool in both directions; any non-bool input, including null, yields false.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class InvertBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool v && !v;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool v && !v;
}
