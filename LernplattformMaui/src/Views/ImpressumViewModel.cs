using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

/// <summary>
/// ViewModel of <see cref="ImpressumPage"/>: Impressum, AGB and Datenschutz as fold-out sections
/// with the legal texts of the platform.
/// </summary>
public partial class ImpressumViewModel : BaseViewModel
{
    [ObservableProperty]
    public DropDownItem impressum = new();

    [ObservableProperty]
    public DropDownItem agb = new();

    [ObservableProperty]
    public DropDownItem datenschutz = new();

    /// <summary>
    /// The section that opens first, "Impressum", "AGB" or "Datenschutz", read from the parameter
    /// of the same name; any other value leaves all sections folded.
    /// </summary>
    public string Selected { get; set; } = string.Empty;

    public override async Task OnFirstAppearing()
    {
        try
        {
            Impressum = new DropDownItem
            {
                HeaderText = Translation("ImpressumPage_Title")
            };

            Agb = new DropDownItem
            {
                HeaderText = Translation("ImpressumPage_Agb")
            };

            Datenschutz = new DropDownItem
            {
                HeaderText = Translation("ImpressumPage_Datenschutz"),
                BottomLineVisible = true
            };

            Selected = GetParameterValue<string>(nameof(Selected), out var selected) && selected != null ? selected : string.Empty;
            var current = Selected switch
            {
                "Impressum" => Impressum,
                "AGB" => Agb,
                "Datenschutz" => Datenschutz,
                _ => null
            };
            if (current != null)
            {
                await OpenHead(current);
            }

            // Each text is matched to its section by the name the platform gives it.
            var legals = await Service<IContentFunc>().GetLegal();
            Impressum.Content = LegalText(legals, "Impressum");
            Agb.Content = LegalText(legals, "AGB");
            Datenschutz.Content = LegalText(legals, "Datenschutz");
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    private static string LegalText(List<Legal> legals, string name)
    {
        return legals.FirstOrDefault(x => x.Bezeichnung.Contains(name, StringComparison.OrdinalIgnoreCase))?.Text ?? string.Empty;
    }

    [RelayCommand]
    public async Task OpenHead(DropDownItem current)
    {
        try
        {
            // At most one section is open: the others fold, the tapped one toggles.
            if (current != Impressum)
            {
                Impressum.IsUnfolded = false;
            }

            if (current != Agb)
            {
                Agb.IsUnfolded = false;
            }

            if (current != Datenschutz)
            {
                Datenschutz.IsUnfolded = false;
            }

            current.IsUnfolded = !current.IsUnfolded;
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }
}
