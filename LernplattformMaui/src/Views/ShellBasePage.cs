/*
 * Bundles a page, its data template and submenu and visibility flags as change-notifying
 * properties for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class ShellBasePage : ObservableObject
{
    [ObservableProperty]
    public Page content;
    [ObservableProperty]
    public DataTemplate dataTemplate;
    [ObservableProperty]
    public bool isSubMenu;
    [ObservableProperty]
    public bool isVisible;
}
