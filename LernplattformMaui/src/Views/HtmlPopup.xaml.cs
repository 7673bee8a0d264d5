/*
 * Code-behind that builds the XAML layout for the HTML popup.
 */
namespace Lernplattform.Maui.Views;

public partial class HtmlPopup : BasePopup
{
    public HtmlPopup()
    {
        InitializeComponent();
    }
}
