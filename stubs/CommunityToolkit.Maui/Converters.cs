// Stand-in for CommunityToolkit.Maui's converters, written from the bindings and XAML that use them (as converters and as markup extensions).
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

/// <summary>
/// true gives TrueObject, anything else FalseObject. A text set in XAML (e.g. "#00000000") is
/// converted to the target property's type by the binding.
/// </summary>
public class BoolToObjectConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object? TrueObject { get; set; }

    public object? FalseObject { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? TrueObject : FalseObject;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Equals(value, TrueObject);
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}

/// <summary>
/// false gives true and true gives false; a value that is not a bool gives false.
/// </summary>
public class InvertedBoolConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is false;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is false;
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}

/// <summary>
/// Image bytes (e.g. a topic's picture from the database) become an ImageSource; null or no bytes
/// give null. One-way only.
/// </summary>
public class ByteArrayToImageSourceConverter : IValueConverter, IMarkupExtension<IValueConverter>
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not byte[] bytes || bytes.Length == 0) return null;
        return ImageSource.FromStream(() => new MemoryStream(bytes));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("ByteArrayToImageSourceConverter converts one way only");
    }

    public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
