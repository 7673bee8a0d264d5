/*
 * Builds the bindable chapter list from the evaluation items passed as the "Data" parameter when
 * the view first appears. Any exception during this is shown in a popup instead of being rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Database;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views;
public partial class KapitelauswertungViewModel : BaseViewModel
{
    /// <summary>
    /// The toolkit generates the notifying KapitelauswahlItems property, so replacing the whole
    /// collection updates the bound view.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<KapitelauswahlItem> kapitelauswahlItems;

    public override async Task OnFirstAppearing()
    {
        try
        {
            // A missing or null parameter falls back to an empty list, giving an empty collection
            // rather than null.
            var data = GetParameterValue<List<PruefungAuswertungItem>>("Data", out var outData, true) && outData != null ? outData : [];

            KapitelauswahlItems = new ObservableCollection<KapitelauswahlItem>(data.Select(a => new KapitelauswahlItem()
            {
                Title = a.Name,
                Passed = a.Bestanden,
                QuestionCount = a.AnzahlFragen,
                PassedBy=a.BestandenBei,
                CorrectQuestion = a.RichtigBeantwortet,
            }));
        }
        catch (Exception ex)
        {
            // On failure the collection is not replaced, and the exception is handed to the popup
            // under the key "Exception".
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }
}
