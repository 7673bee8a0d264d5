/*
 * Holds bindable state for one entry in a topic list: the toolkit generates a change-notifying
 * property from each marked field, while Data holds the Thema itself without notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Core;

namespace Lernplattform.Maui.Views;

public partial class MeineGebieteItem : ObservableObject
{
    [ObservableProperty]
    public string text = string.Empty;

    [ObservableProperty]
    public bool isExpanded;

    [ObservableProperty]
    public bool isDownloaded;

    [ObservableProperty]
    public bool isAktiv;

    [ObservableProperty]
    public byte[] image;

    [ObservableProperty]
    public string themaId = string.Empty;

    [ObservableProperty]
    public View rightView;

    public Thema Data;
}
