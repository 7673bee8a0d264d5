/*
 * Pairs a notifying display name with an id and untyped value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class SelectItem : ObservableObject
{
    [ObservableProperty]
    public string name = string.Empty;

    public int Id;

    public object Value;
}
