/*
 * Page derived from BasePage whose constructor only builds the controls declared in its XAML
 * markup.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views;

public partial class FragenkatalogAktualisierenPage : BasePage
{
    public FragenkatalogAktualisierenPage()
	{
        InitializeComponent();
    }
}
