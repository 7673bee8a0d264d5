/*
 * Code-behind for a BasePage subclass whose only behavior is building its XAML-declared visual
 * tree when constructed.
 */
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;

namespace Lernplattform.Maui.Views;

public partial class SupportPage : BasePage
{
    public SupportPage()
    {
        // Must run first in the constructor, because XAML-named elements stay null until it loads
        // them.
        InitializeComponent();
    }
}
