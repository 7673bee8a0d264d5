using Lernplattform.Logic;
using Lernplattform.Maui.Extensions.DiensteServices.Abstractions;
using Lernplattform.Maui.Extensions.DiensteServices;
using AppKeyboard = Lernplattform.Maui.Views.Controls.AppKeyboard;

namespace Lernplattform.Maui.Views;

/// <summary>
/// Eine Ansicht für Die Fragensuche
/// </summary>
public partial class FragesuchePage : BasePage
{
    /// <summary>
    /// Gibt das FragensuchePageViewModel aus, welches an die Seite gebunden ist
    /// </summary>
    FragesuchePageViewModel? viewModel => this.BindingContext as FragesuchePageViewModel;

    /// <summary>
    /// Ein Dienst zur Navigation
    /// </summary>
    private INavigationService? NavigationService => AppState.MauiAppState.ServiceHelper?.GetRequiredService<INavigationService>();

    /// <summary>
    /// Ermöglicht die Nutzung der DisplayAlert-Methode, welche eine Alarm-Meldung auf dem Bildschirm anzeigt
    /// </summary>
    private IPageService? PageService => AppState.MauiAppState.ServiceHelper?.GetRequiredService<IPageService>();

    /// <summary>
    /// Dient zur Initialisierung und Ausführung der Fragesuche
    /// </summary>
    public FragesuchePage()
    {
        // InitializeComponent builds the controls declared in the XAML, including the field for
        // the element named "keyboard", so it must run before anything touches them. The bindings
        // only resolve once a FragesuchePageViewModel is set as BindingContext. Until then,
        // viewModel returns null.
        InitializeComponent();
    }
}
