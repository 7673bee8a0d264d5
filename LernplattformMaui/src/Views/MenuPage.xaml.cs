namespace Lernplattform.Maui.Views;

/// <summary>
/// Die Seite stellt das Flyout-Menü dar: Kopfbild, Logo, die Liste der Menüeinträge
/// und einen festen Eintrag am unteren Rand.
/// </summary>
public partial class MenuPage : BasePage
{
	/// <summary>
	/// Konstruktor
	/// </summary>
	public MenuPage()
	{        
		// Builds the XAML layout, including the 270-wide menu and 130-wide tap-to-close strip.
		InitializeComponent();
	}
}
