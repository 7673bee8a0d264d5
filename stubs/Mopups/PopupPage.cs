// Stand-in for Mopups' PopupPage: a ContentPage that MopupService shows above the window's page.
namespace Mopups.Pages;

public class PopupPage : ContentPage
{
}
