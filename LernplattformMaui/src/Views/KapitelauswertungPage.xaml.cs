/*
 * Code-behind for a BasePage subclass whose constructor only loads its XAML layout.
 */
namespace Lernplattform.Maui.Views;

public partial class KapitelauswertungPage : BasePage
{
    public KapitelauswertungPage()
	{
		// Builds the XAML-defined controls; named elements are unset before this runs.
		InitializeComponent();
	}
}
