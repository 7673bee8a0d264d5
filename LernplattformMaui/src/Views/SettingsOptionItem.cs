/*
 * Bindable text fields for one settings entry; the toolkit's source generator turns each annotated
 * field into a property that raises change notifications.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class SettingsOptionItem : ObservableObject
{
    [ObservableProperty] public string title = string.Empty;

    [ObservableProperty] public string icon = string.Empty;

    [ObservableProperty] public string info = string.Empty;

    [ObservableProperty] public string description = string.Empty;

    /// <summary>
    /// Not initialized, so it stays null until assigned.
    /// </summary>
    public Func<object, Task<bool>> ValueChangedAction { get; set; }
}
