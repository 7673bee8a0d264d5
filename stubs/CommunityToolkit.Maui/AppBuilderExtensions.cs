// Stand-in for CommunityToolkit.Maui's app builder hook (UseMauiCommunityToolkit), written from MauiProgram's call.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>
    /// The converters and the behavior here need no handlers or services, so nothing is registered.
    /// The call loads this assembly, so the XAML loader finds its XmlnsDefinition.
    /// </summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        return builder;
    }
}
