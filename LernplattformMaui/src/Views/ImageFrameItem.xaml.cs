/*
 * Bindable image tile holding image bytes, caption, expansion flag and a right-side view; Data
 * holds an untyped, non-notifying source object.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lernplattform.Maui.Views;

public partial class ImageFrameItem : ObservableObject
{
    [ObservableProperty]
    public bool isExpanded;

    [ObservableProperty]
    public byte[] image = null!;

    [ObservableProperty]
    public string text = string.Empty;

    [ObservableProperty]
    public View rightView;

    public object Data = null!;
}
