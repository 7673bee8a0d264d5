// Stand-in for Mopups' PopupPage: a ContentPage that MopupService shows above the window's page.
namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    /// <summary>
    /// The colour behind the popup's content (SelectionPopup.xaml sets it); the same as BackgroundColor.
    /// </summary>
    public Color Color
    {
        get => BackgroundColor;
        set => BackgroundColor = value;
    }
}
