/*
 * Code-behind for a page whose constructor only loads its XAML layout.
 */
using Lernplattform.Maui;

namespace Lernplattform.Maui.Views;

public partial class FrageListePruefungPage : BasePage
{
	public FrageListePruefungPage()
	{
        InitializeComponent();
	}
}
