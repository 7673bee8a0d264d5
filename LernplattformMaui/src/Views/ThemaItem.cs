/*
 * Extends ImageFrameItem with bindable description, progress, download and purchase state for one
 * Thema; Data holds that Thema but raises no notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Core;

namespace Lernplattform.Maui.Views;

public partial class ThemaItem : ImageFrameItem
{
    [ObservableProperty]
    public string beschreibung = string.Empty;
    [ObservableProperty]
    public int progress;
    [ObservableProperty]
    public string progressDescription = string.Empty;
    [ObservableProperty]
    public bool isDownloaded;
    [ObservableProperty]
    public bool isDownloading;
    [ObservableProperty]
    public bool bought;
    [ObservableProperty]
    public string preis = string.Empty;

    public Thema Data;
}
