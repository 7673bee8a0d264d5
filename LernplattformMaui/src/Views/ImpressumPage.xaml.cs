/*
 * Page code-behind that only loads its XAML layout.
 */
namespace Lernplattform.Maui.Views;

using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Platform;

public partial class ImpressumPage : BasePage
{
    public ImpressumPage()
	{
        // Creates the controls declared in the page's XAML.
        InitializeComponent();
	}
}
