/*
 * Page deriving from BasePage; its constructor only loads the XAML-defined layout.
 */
namespace Lernplattform.Maui.Views;
public partial class EntdeckenPage : BasePage
{
	public EntdeckenPage()
	{
		InitializeComponent();
	}
}
