/*
 * Code-behind whose constructor only loads the popup's XAML layout.
 */
using CommunityToolkit.Maui.Views;


namespace Lernplattform.Maui.Views;

public partial class FrageLernstandPopup : BasePopup
{
	public FrageLernstandPopup()
	{
		InitializeComponent();
	}
}
