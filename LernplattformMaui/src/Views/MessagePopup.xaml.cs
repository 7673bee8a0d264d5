/*
 * Code-behind whose constructor builds the popup's XAML-defined layout.
 */
namespace Lernplattform.Maui.Views;

public partial class MessagePopup : BasePopup
{
    public MessagePopup()
    {
        InitializeComponent();
    }
}
