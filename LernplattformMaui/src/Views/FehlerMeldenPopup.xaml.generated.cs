/*
 * Popup page based on BasePopup whose only work is building its XAML-declared content when
 * constructed.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views
{
    public partial class FehlerMeldenPopup : global::Lernplattform.Maui.Views.BasePopup
    {
        public FehlerMeldenPopup()
        {
            // Builds the controls declared in the paired XAML; without this call the popup shows
            // no content.
            InitializeComponent();
        }
    }
}
