using CommunityToolkit.Mvvm.Input;
using Lernplattform.Maui.ViewModels;

namespace Lernplattform.Maui.Views;

public partial class LernenPage : BasePage
{
	public LernenPage()
	{
		// Loads the XAML layout; named elements are null until this runs.
		InitializeComponent();
	}
}
