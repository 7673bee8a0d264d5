/*
 * Code-behind for a view that only loads its XAML layout.
 */
namespace Lernplattform.Maui.Views;

public partial class SettingsOptionSelect : ContentView
{
	public SettingsOptionSelect()
	{
		InitializeComponent();
	}
}
