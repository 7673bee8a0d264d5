/*
 * Page with no logic of its own beyond loading its markup.
 */
namespace Lernplattform.Maui.Views
{
    public partial class FragesuchePage : BasePage
    {
        public FragesuchePage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
