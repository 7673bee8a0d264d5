/*
 * Code-behind whose constructor only builds the popup's XAML-defined layout.
 */
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;
public partial class NewsPopup : BasePopup
{
	public NewsPopup()
	{
        InitializeComponent();
    }

}
