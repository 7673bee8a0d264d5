/*
 * Code-behind for ProfilPage, a BasePage whose constructor only builds its XAML-declared layout.
 */
using Lernplattform.Maui.Views;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views
{
    public partial class ProfilPage : BasePage
    {
        public ProfilPage()
        {
            InitializeComponent();
        }
    }
}
