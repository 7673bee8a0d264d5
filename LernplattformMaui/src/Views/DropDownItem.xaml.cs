/*
 * Bindable state of one collapsible text entry; each field becomes a change-notifying property,
 * with IsVisible starting true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views;

public partial class DropDownItem : ObservableObject
{    
    [ObservableProperty]
    public bool isUnfolded, isVisible = true, topLineVisible, bottomLineVisible;
    [ObservableProperty]
    public string headerText = string.Empty, content = string.Empty;
}
