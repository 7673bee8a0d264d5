/*
 * Bindable chapter result row: title, passed flag and three counts, each exposed as a
 * change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class KapitelauswahlItem : ObservableObject
{
    [ObservableProperty]
    public bool passed;

    [ObservableProperty]
    public string title = string.Empty;

    [ObservableProperty]
    public int questionCount, passedBy, correctQuestion;
}
