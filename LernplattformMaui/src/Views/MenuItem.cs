/*
 * Describes one menu entry with notifying display properties, plus the view and view-model types
 * to use.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class MenuItem : ObservableObject
{
    [ObservableProperty]
    public string title = string.Empty;
    [ObservableProperty]
    public string icon = string.Empty;
    [ObservableProperty]
    public string iconSelected = string.Empty;
    [ObservableProperty]
    public bool isSubMenu;
    [ObservableProperty]
    public bool isVisible;

    public Type View;
    public Type ViewModel;

    /// <summary>
    /// Starts empty rather than null, so callers can add entries without a check.
    /// </summary>
    public Dictionary<string, object> Parameter = new();
}
