/*
 * Code-behind that builds this switch view's XAML-defined layout on construction.
 */
namespace Lernplattform.Maui.Views;

public partial class SettingsOptionMiniSwitch : ContentView
{
	public SettingsOptionMiniSwitch()
	{
		InitializeComponent();
	}
}
