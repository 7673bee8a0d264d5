/*
 * Code-behind for a MAUI page whose layout is declared in XAML.
 */
namespace Lernplattform.Maui.Views;

public partial class EMailAendernPage : BasePage
{
    public EMailAendernPage()
	{
		// Builds the controls declared in the page's XAML markup.
		InitializeComponent();
	}
}
