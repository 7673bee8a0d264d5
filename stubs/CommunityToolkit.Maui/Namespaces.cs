// Stand-in for CommunityToolkit.Maui's XAML namespace and for the toolkit namespaces the code imports without using a type from them.

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

// A namespace exists for other assemblies only while it holds a type; these let the using lines resolve.
namespace CommunityToolkit.Maui.Alerts { internal static class Namensraum { } }
namespace CommunityToolkit.Maui.Core { internal static class Namensraum { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class Namensraum { } }
namespace CommunityToolkit.Maui.Core.Views { internal static class Namensraum { } }
namespace CommunityToolkit.Maui.Views { internal static class Namensraum { } }
