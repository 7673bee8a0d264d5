/*
 * Code-behind page deriving from BasePage, adding no behaviour of its own.
 */
using Lernplattform.Maui;
using Lernplattform.Maui.Views;

namespace SingleGebietMaui.Views;

public partial class EntdeckenPage : BasePage
{
    public EntdeckenPage()
    {
        // Loads the page's XAML markup; named controls are unset before this.
        InitializeComponent();
    }
}
