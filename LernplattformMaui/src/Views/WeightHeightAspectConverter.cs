/*
 * Scales a numeric value by Aspect and divides by it on the way back.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class WeightHeightAspectConverter : IValueConverter
{
    /// <summary>
    /// Defaults to 0, so Convert returns 0 until Aspect is set.
    /// </summary>
    public double Aspect { get; set; }

    /// <summary>
    /// An int is widened to double; for example, Aspect 0.5 turns 200 into 100.0, and any other
    /// type returns the int 0.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double doubleValue)
            return doubleValue * this.Aspect;
        else if (value is int intValue)
            return intValue * this.Aspect;
        else return 0;
    }

    /// <summary>
    /// Division is done in double, so an Aspect of 0 gives infinity, or NaN for 0; non-numeric
    /// input returns null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double doubleValue)
            return doubleValue / Aspect;
        else if (value is int intValue)
            return intValue / Aspect;
        else return null;
    }
}
