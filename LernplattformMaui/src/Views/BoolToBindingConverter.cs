using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lernplattform.Maui.Views {
    /// <summary>
    /// Not a standard <see cref="IValueConverter"/> but specialized in the form of <see href="https://en.wikipedia.org/wiki/MVVM#Overview"> needed by the Model-View-ViewModell (MVVM) pattern:</see>
    /// For a given boolean, this converter returns either the second or the third value.<br/>
    /// </summary>
    public class BoolToBindingConverter : IMultiValueConverter {
        /// <summary>
        /// Expects at least three values: a bool, then the values for true and for false. Null is
        /// returned when the first is not a bool or when either choice is null, even if only the
        /// unused one is null.
        /// </summary>
        public object Convert(object[] values, [DisallowNull] Type targetType, object parameter, CultureInfo culture) {
            if (values[0] is not bool condition) {
                return null;
            }
            if (values[1] is null) {
                return null;
            }
            if (values[2] is null) {
                return null;
            }

            return condition ? values[1] : values[2];
        }

        /// <summary>
        /// Always gives back false, whatever the value is.
        /// </summary>
        public object[] ConvertBack(object value, [DisallowNull] Type[] targetTypes, object parameter, CultureInfo culture) {
            return new object[] { false };
        }
    }
}
