/*
 * Bindable question state: FrageItem holds number, text, status and flags, and FrageScoreItem
 * pairs one with a statistics string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Core;

namespace Lernplattform.Maui.Views;

public partial class FrageItem : ObservableObject
{
    public string FrageId = string.Empty;

    [ObservableProperty]
    public string nummer = string.Empty, text = string.Empty;

    [ObservableProperty]
    public FrageLernstatus status;

    [ObservableProperty]
    public bool isAnswered, isMarked;

    /// <summary>
    /// Plain field that must be assigned before reading; changes to it raise no notification.
    /// </summary>
    public Frage Data = null!;
}

public partial class FrageScoreItem : ObservableObject
{
    [ObservableProperty]
    public FrageItem frage;

    [ObservableProperty]
    public string frageStatistik = string.Empty;
}
