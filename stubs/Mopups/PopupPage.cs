// Stand-in for Mopups' PopupPage: a ContentPage that MopupService shows above the window's page.
namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    /// <summary>
    /// A popup leaves the back key to the popup stack, which closes it, unless it overrides this
    /// (a page's own handling would try the window's modal stack, which a popup is not on).
    /// </summary>
    protected override bool OnBackButtonPressed() => false;
}
