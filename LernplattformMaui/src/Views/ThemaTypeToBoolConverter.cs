/*
 * Returns true only when a ThemaType value is HasSubThema and a bool value is true. Inputs are
 * matched by type, the last of each kind wins, and if either is missing the result is false.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class ThemaTypeToBoolConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        bool isType = false;
        bool value = false;

        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] is ThemaType type)
            {
                isType = type == ThemaType.HasSubThema;

                continue;
            }

            if (values[i] is bool state)
            {
                value = state;

                continue;
            }
        }

        return isType && value;
    }

    /// <summary>
    /// Any bool, even false, maps back to [HasSubThema, true]; every other value maps to
    /// [NormalThema, false].
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        if (value is bool)
            return [ThemaType.HasSubThema, true];

        return [ThemaType.NormalThema, false];
    }
}
