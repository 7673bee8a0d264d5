using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lernplattform.Maui.Views {
    /// <summary>
    /// This <see cref="IValueConverter"/> converts abstract data to a <see cref="Thickness"/>.<br/>
    /// </summary>
    public class BoolToThicknessConverter : IValueConverter {
        /// <summary>
        /// Gets or sets the thickness to use if the value is <see langword="true"/>.
        /// </summary>
        public double TrueLeft { get; set; }
        /// <summary>
        /// The four True properties make up one Thickness, in the order left, top, right, bottom.
        /// </summary>
        public double TrueTop { get; set; }
        public double TrueRight { get; set; }
        public double TrueBottom { get; set; }

        /// <summary>
        /// Gets or sets the thickness to use if the value is <see langword="false" />.
        /// </summary>
        public double FalseLeft { get; set; }
        /// <summary>
        /// The four False properties make up one Thickness, in the order left, top, right, bottom.
        /// </summary>
        public double FalseTop { get; set; }
        public double FalseRight { get; set; }
        public double FalseBottom { get; set; }

        /// <summary>
        /// A value that is not a bool gives a zero Thickness, not the False thickness.
        /// </summary>
        public object Convert(object value, [DisallowNull] Type targetType, object parameter, CultureInfo culture) {
            if (value is not bool boolean) {
                return new Thickness();
            }

            if (boolean) {
                return new Thickness(TrueLeft, TrueTop, TrueRight, TrueBottom);
            }
            else {
                return new Thickness(FalseLeft, FalseTop, FalseRight, FalseBottom);
            }
        }

        /// <summary>
        /// Gives true only for a zero Thickness, whatever the True and False values are; any other
        /// value gives false.
        /// </summary>
        public object ConvertBack(object value, [DisallowNull] Type targetType, object parameter, CultureInfo culture) {
            if (value is Thickness thickness) {
                if (thickness.Left == 0 && thickness.Top == 0 && thickness.Right == 0 && thickness.Bottom == 0) {
                    return true;
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }
    }
}
