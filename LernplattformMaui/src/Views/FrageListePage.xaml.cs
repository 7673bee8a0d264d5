/*
 * Page code-behind deriving from BasePage that loads its XAML layout.
 */
namespace Lernplattform.Maui.Views;

public partial class FrageListePage : BasePage
{
	public FrageListePage()
	{
		// Builds the XAML-declared elements.
		InitializeComponent();
	}
}
