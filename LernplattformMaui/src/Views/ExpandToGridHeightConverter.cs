/*
 * Maps a boolean to a grid row height: true gives a star-sized row, while false or a non-boolean
 * gives an auto-sized row.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Microsoft.Maui;

namespace Lernplattform.Maui.Views {
    public class ExpandToGridHeightConverter : IValueConverter {
        public object Convert(object value, [DisallowNull] Type targetType, object? parameter, CultureInfo culture) {
            if (value is not bool expand) {
                return GridLength.Auto;
            }

            return expand ? GridLength.Star : GridLength.Auto;
        }

        public object ConvertBack(object value, [DisallowNull] Type targetType, object? parameter, CultureInfo culture) {
            if (value is not GridLength expand) {
                return false;
            }

            // Converting back, only a star length yields true; auto or any other length yields
            // false.
            return expand == GridLength.Star;
        }
    }
}
