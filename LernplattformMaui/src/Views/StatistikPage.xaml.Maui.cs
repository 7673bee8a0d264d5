/*
 * Code-behind for a page that derives from BasePage and whose constructor only builds its
 * XAML-defined view.
 */
namespace Lernplattform.Maui.Views;

public partial class StatistikPage : BasePage
{
    
    public StatistikPage()
    {
        InitializeComponent();

    }

}
