/*
 * Defines a BasePage-derived page whose constructor only loads the layout declared in its XAML.
 */
namespace Lernplattform.Maui.Views;

public partial class DebugPage : BasePage
{
    public DebugPage()
    {
        InitializeComponent();
    }
}
