/*
 * Part of the learning page: a small mutable chapter entry (number, name, selection flag) and the
 * constructor that passes the view model to the base page before building the XAML layout.
 */
using Lernplattform.Core.Models;
using Lernplattform.Logic.Services;
using Lernplattform.Maui.ViewModels.Pages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Kurs = Lernplattform.Core.Models.Kurs;

namespace Lernplattform.Maui.Views;

/// <summary>
/// Hauptseite mit Navigationsstruktur:
/// Fach → Unterfach → Kapitel → Themen
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LernenPage : BasePage
{
    #region Hilfsklassen

    /// <summary>
    /// Plain data holder whose text fields may be null; its setters raise no change notification.
    /// </summary>
    public class KapitelItem
    {
        public string? Nummer { get; set; }
        public string? Name { get; set; }
        public bool IsSelected { get; set; }
    }


    #endregion

    #region Konstruktor

    public LernenPage(object viewModel) : base(viewModel)
    {
        // Loads the compiled XAML; controls declared there stay null until this runs.
        InitializeComponent();
    }

    #endregion
}
