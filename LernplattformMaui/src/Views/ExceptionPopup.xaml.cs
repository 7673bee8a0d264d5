
/*
 * Popup code-behind deriving from BasePopup; its constructor only builds the XAML-defined layout.
 */
namespace Lernplattform.Maui.Views;

public partial class ExceptionPopup : BasePopup
{
	public ExceptionPopup()
	{
		InitializeComponent();
	}
}
