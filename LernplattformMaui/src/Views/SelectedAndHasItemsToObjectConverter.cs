/*
 * Chooses one of three values from an item count and a selection flag, preferring the dark variant
 * under the Dark theme when that variant is set. ConvertBack maps the light values back to a count
 * and a flag.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class SelectedAndHasItemsToObjectConverter : IMultiValueConverter
{
    public object NoItems { get; set; }

    public object ItemsNotSelected { get; set; }

    public object ItemsAndSelected { get; set; }

    public object NoItemsDark { get; set; }

    public object ItemsNotSelectedDark { get; set; }

    public object ItemsAndSelectedDark { get; set; }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        bool hasItems = false;
        bool isSelected = false;

        // Values are matched by type, not position: the last int sets hasItems (count above zero),
        // the last bool sets isSelected, and anything else is skipped.
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] is int items)
            {
                hasItems = items > 0;

                continue;
            }

            if (values[i] is bool selected)
            {
                isSelected = selected;

                continue;
            }
        }

        // Having no items wins over selection: [0, true] gives NoItems, [3, true] gives
        // ItemsAndSelected, and [3, false] gives ItemsNotSelected.
        if (!hasItems)
            return Application.Current?.RequestedTheme == AppTheme.Dark && this.NoItemsDark is not null ? this.NoItemsDark : this.NoItems;
        return isSelected ? Application.Current?.RequestedTheme == AppTheme.Dark && this.ItemsAndSelectedDark is not null ? this.ItemsAndSelectedDark : this.ItemsAndSelected
                          : Application.Current?.RequestedTheme == AppTheme.Dark && this.ItemsNotSelectedDark is not null ? this.ItemsNotSelectedDark : this.ItemsNotSelected;
    }

    /// <summary>
    /// Only the light values are recognised; they return a count of 1 with the flag, and anything
    /// else returns [false, false].
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        if (value == ItemsNotSelected)
            return [1, false];
        if (value == ItemsAndSelected)
            return [1, true];

        return [false, false];
    }
}
