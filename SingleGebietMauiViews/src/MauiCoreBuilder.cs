using Lernplattform.Core;
using Lernplattform.Maui.Builder;
using System.Reflection;

namespace SingleGebietMaui;

/// <summary>
/// Sets up a single-area app: its shop lists the topics of one area, shown on this part's
/// Entdecken page in place of the platform's.
/// </summary>
public class MauiCoreBuilder : ProjektBuilder<IMauiHelperBuilder>
{
    public MauiCoreBuilder(IMauiHelperBuilder construct) : base(construct)
    {
    }

    protected override Assembly GetCurrentAssembly()
    {
        return Assembly.GetExecutingAssembly();
    }

    public MauiCoreBuilder AddApplicationInfo()
    {
        // The area the menu's Entdecken entry names; its key part is only used with AddGebietsKey.
        Construct.SetApplicationInfo(x => x.GebietKeys, new Dictionary<string, string> { { "3acec41a-c65a-4621-93d0-f15ff2b1cc37", string.Empty } });
        return this;
    }

    public MauiCoreBuilder OverrideEntdeckenPage()
    {
        // Registered under the same short type names as the platform's page, so it replaces it.
        Construct.AddView<Views.EntdeckenPage, Views.EntdeckenViewModel>();
        return this;
    }
}
