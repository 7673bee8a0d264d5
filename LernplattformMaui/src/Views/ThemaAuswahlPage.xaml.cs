/*
 * Page code-behind whose only logic builds its compiled XAML layout when constructed.
 */
namespace Lernplattform.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ThemaAuswahlPage : BasePage
{
    public ThemaAuswahlPage()
    {
        InitializeComponent();
    }
}
