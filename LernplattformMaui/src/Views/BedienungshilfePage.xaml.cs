/*
 * Code-behind for a XAML page derived from BasePage; constructing it only builds the page from its
 * markup.
 */
using Lernplattform.Logic.Base.Base;
using Lernplattform.Maui.Globals;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Services.PopupFactorys;
using Lernplattform.Maui.Services.PopupFactorys.Base;
using Lernplattform.Maui.ViewModels.BedienungshilfePage;
using Lernplattform.Maui.ViewModels.Components;

namespace Lernplattform.Maui.Views
{
    public partial class BedienungshilfePage : BasePage
    {
        public BedienungshilfePage()
        {
            // Loads the XAML markup and creates its named elements, so it must run before any code
            // uses them.
            InitializeComponent();
        }
    }
}
