using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lernplattform.Maui.Views {
    /// <summary>
    /// This <see cref="IValueConverter"/> converts abstract data to a <see cref="Color"/>.<br/>
    /// </summary>
    [AcceptEmptyServiceProvider]
    public class BoolToColorConverter : IValueConverter {
        /// <summary>
        /// Gets or sets the color to use if the value is <see langword="true"/>.
        /// </summary>
        public Color TrueLight { get; set; }
        public Color TrueDark { get; set; }

        /// <summary>
        /// Gets or sets the color to use if the value is <see langword="false" />.
        /// </summary>
        public Color FalseLight { get; set; }
        public Color FalseDark { get; set; }

        /// <summary>
        /// A value that is not a bool gives null instead of a colour.
        /// </summary>
        public object Convert(object value, [DisallowNull] Type targetType, object parameter, CultureInfo culture) {
            if (value is not bool boolean) {
                return null;
            }

            if (boolean) {
                // Any theme other than Dark, or no current application, uses the light colour.
                return Application.Current?.RequestedTheme != AppTheme.Dark ? TrueLight : TrueDark;
            }
            else {
                return Application.Current?.RequestedTheme != AppTheme.Dark ? FalseLight : FalseDark;
            }
        }

        public object ConvertBack(object value, [DisallowNull] Type targetType, object parameter, CultureInfo culture) {
            // This compares references, so a colour equal in value to TrueLight or TrueDark but a
            // different instance gives false.
            if (value == TrueLight || value == TrueDark) {
                return true;
            }
            else {
                return false;
            }
        }
    }
}
