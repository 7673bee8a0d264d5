/*
 * Page built on BasePage; its constructor only loads the XAML-declared controls.
 */
namespace Lernplattform.Maui.Views;

public partial class PruefungPage : BasePage
{
	public PruefungPage()
	{
		// Controls exist only after this call, so later constructor code must follow it.
		InitializeComponent();
	}
}
