/*
 * Bindable chapter entry with labels, progress, type, selection and availability; Data is an
 * untyped field raising no notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class KapitelItem : ObservableObject
{
    /// <summary>
    /// The attribute covers all five fields, generating a property for each.
    /// </summary>
    [ObservableProperty]
    public string viewId = string.Empty, nummer = string.Empty, name = string.Empty, progressText = string.Empty, progressDescription = string.Empty;

    [ObservableProperty]
    public ThemaType type;

    [ObservableProperty]
    public bool isSelected;

    [ObservableProperty]
    public double progress;
    
    [ObservableProperty]
    public bool isAvailable;

    public object Data = null!;
}
