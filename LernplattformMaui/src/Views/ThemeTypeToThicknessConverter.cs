/*
 * Turns a topic type into a horizontal margin: IsSubThema is indented with left 60 and right 20,
 * while every other type or non-ThemaType input gets 20 on each side and 0 vertically.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class ThemeTypeToThicknessConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ThemaType theme;
        if (value is ThemaType val)
            theme = val;
        else return new Thickness(20, 0);

        return theme switch
        {
            ThemaType.NormalThema => new Thickness(20, 0),
            ThemaType.HasSubThema => new Thickness(20, 0),
            ThemaType.IsSubThema => new Thickness(left: 60, 0, right: 20, 0),
            _ => new Thickness(20, 0),
        };
    }

    /// <summary>
    /// Only the Left value is read: 60 gives IsSubThema and anything else gives NormalThema, so
    /// HasSubThema, which shares the 20 margin, comes back as NormalThema.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Thickness thickness;
        if (value is Thickness val)
            thickness = val;
        else return ThemaType.NormalThema;

        return thickness.Left switch
        {
            60 => ThemaType.IsSubThema,
            _ => ThemaType.NormalThema,
        };
    }
}
