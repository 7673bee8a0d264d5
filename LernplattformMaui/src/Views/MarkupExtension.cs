/*
 * XAML markup extensions that resolve translated text, colors and image names by Key through a
 * shared context. Key is the content property, so the key can be written directly inside the
 * extension. Each extension's typed and untyped ProvideValue make the same call and ignore the
 * service provider.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Maui.Builder;

using Microsoft.Maui.Converters;

namespace Lernplattform.Maui.Views;

[AcceptEmptyServiceProvider]
[ContentProperty(nameof(Key))]
public class GetTranslation : IMarkupExtension<string>
{
    public string Key { get; set; } = string.Empty;

    public string Name { get; set; }
    public GruppenKenzeichen? GruppenKenzeichen { get; set; }

    /// <summary>
    /// A null Args is replaced with an empty array before the lookup, so the translation call
    /// always receives an array.
    /// </summary>
    public object[] Args { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider) => Context.GetTranslation(this.Key, this.Name, this.GruppenKenzeichen, this.Args ?? []);

    string IMarkupExtension<string>.ProvideValue(IServiceProvider serviceProvider) => Context.GetTranslation(this.Key, this.Name, this.GruppenKenzeichen, this.Args ?? []);
}

[AcceptEmptyServiceProvider]
[ContentProperty(nameof(Key))]
public class GetColor : IMarkupExtension<Color>
{
    public string Key { get; set; } = string.Empty;

    public GruppenKenzeichen? GruppenKenzeichen { get; set; }

    /// <summary>
    /// The optional GruppenKenzeichen is passed as null when it is not set in XAML.
    /// </summary>
    public object ProvideValue(IServiceProvider serviceProvider) => MauiHelper.Context.GetMauiColor(this.Key, this.GruppenKenzeichen);

    Color IMarkupExtension<Color>.ProvideValue(IServiceProvider serviceProvider) => MauiHelper.Context.GetMauiColor(this.Key, this.GruppenKenzeichen);
}

[AcceptEmptyServiceProvider]
[ContentProperty(nameof(Key))]
public class GetImage : IMarkupExtension<string>
{
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the other two extensions, this property is not nullable, so leaving it unset passes
    /// the enum's default value.
    /// </summary>
    public GruppenKenzeichen GruppenKenzeichen { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider) => MauiHelper.Context.GetImage(this.Key, this.GruppenKenzeichen);

    string IMarkupExtension<string>.ProvideValue(IServiceProvider serviceProvider) => MauiHelper.Context.GetImage(this.Key, this.GruppenKenzeichen);
}
