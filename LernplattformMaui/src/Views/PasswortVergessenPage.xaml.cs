/*
 * Code-behind for the password-forgotten page that only builds its XAML components.
 */
namespace Lernplattform.Maui.Views
{
    public partial class PasswortVergessenPage : BasePage
    {
        public PasswortVergessenPage()
        {
            InitializeComponent();
        }


    }

}
