/*
 * Code-behind for a XAML page that derives from BasePage; its constructor only builds the controls
 * declared in the markup.
 */
namespace Lernplattform.Maui.Views;

public partial class MeineGebietePage : BasePage
{
    public MeineGebietePage()
    {
        InitializeComponent();
    }
}
