/*
 * Code-behind for a selection popup with compiled XAML; the constructor only builds the layout
 * defined in the markup through InitializeComponent.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Views;
using CarouselView = Microsoft.Maui.Controls.CarouselView;
using SelectionChangedEventArgs = Microsoft.Maui.Controls.SelectionChangedEventArgs;
using Color = Microsoft.Maui.Graphics.Color;

namespace Lernplattform.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectionPopup : BasePopup
{
    public SelectionPopup()
    {
        InitializeComponent();
    }
}
