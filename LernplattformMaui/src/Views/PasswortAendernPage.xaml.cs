/*
 * Code-behind for a XAML page derived from BasePage, with its markup compiled ahead of time.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Lernplattform.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PasswortAendernPage : BasePage
{
    public PasswortAendernPage()
    {
        // Builds the controls declared in XAML; named elements stay null until this runs.
        InitializeComponent();
    }
}
