/*
 * Page code-behind whose constructor only builds the layout declared in its XAML.
 */
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;

public partial class LernenPage : BasePage
{
	public LernenPage()
	{
		InitializeComponent();
	}
}
