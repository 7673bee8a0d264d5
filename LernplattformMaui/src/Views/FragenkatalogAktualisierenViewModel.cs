/*
 * A view model for a page that checks whether the current Thema's question catalogue has updates,
 * and lets the user apply them or reload the whole Thema. OnFirstAppearing loads the current Thema
 * and asks the synchronisation service what has changed. From that answer it sets CanBeUpdated and
 * the status and button texts. FragenkatalogUpdate reads that flag to decide between running the
 * sync and going back to LernenPage. ReDownloadFragenkatalog asks for confirmation, deletes and
 * re-downloads the Thema, then selects it again. Both commands set IsDownloading while they work,
 * report through a ProgressCalculator callback and show any exception in an ExceptionPopup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;
using Mopups.Services;   
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views;
partial class FragenkatalogAktualisierenViewModel : BaseViewModel
{
    [ObservableProperty]
    public Thema currentThema;
    [ObservableProperty]
    public string aktualisierenButtonText = string.Empty;
    [ObservableProperty]
    public string updateStatusText = string.Empty;
    [ObservableProperty]
    public bool isDownloading;
    [ObservableProperty]
    public int progress;
    [ObservableProperty]
    public string progressDescription = string.Empty;
    /// <summary>
    /// Set in OnFirstAppearing and cleared after a successful sync; it chooses whether the main
    /// button updates or only navigates back. It stays false when the check throws, so the button
    /// then leads back to LernenPage.
    /// </summary>
    protected bool CanBeUpdated;

    public override async Task OnFirstAppearing()
    {
        try
        {
            // A missing Thema throws here and ends in the general catch, so the page shows the
            // ExceptionPopup and its texts stay empty.
            Thema thema = await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");
            CurrentThema = thema;

            LoadBackgroundImage(CurrentThema);

            // An empty dictionary means nothing changed; otherwise each key is a type name and the
            // count of its sequence is what the user sees.
            Dictionary<string, IEnumerable<string>> testResult = await Service<ISynchronisationFunc>().IsFragenkatalogUpdateAvailable(CurrentThema);
            if (testResult.Count == 0)
            {
                CanBeUpdated = false;
                UpdateStatusText = Translation("FragenkatalogAktualisierenPage_IsAktuell");
                AktualisierenButtonText = Translation("FragenkatalogAktualisierenPage_BackToKapitel");
            }
            else
            {
                List<string> strings = [];

                foreach (KeyValuePair<string, IEnumerable<string>> item in testResult)
                {
                    // Only the keys Frage, Antwort, Bild and Video produce text; any other key
                    // still makes CanBeUpdated true but adds nothing. Example: Frage with 3 items
                    // and Bild with 1 item give two translated parts joined by ", " under the
                    // UpdateTest heading.
                    switch (item.Key)
                    {
                        case nameof(Frage):
                            strings.Add(Translation("FragenkatalogAktualisierenPage_FrageUpdateTest", null, null, item.Value.Count()));
                            break;
                        case nameof(Antwort):
                            strings.Add(Translation("FragenkatalogAktualisierenPage_AntwortenUpdateTest", null, null, item.Value.Count()));
                            break;
                        case nameof(Bild):
                            strings.Add(Translation("FragenkatalogAktualisierenPage_BilderUpdateTest", null, null, item.Value.Count()));
                            break;
                        case nameof(Video):
                            strings.Add(Translation("FragenkatalogAktualisierenPage_VideoUpdateTest", null, null, item.Value.Count()));
                            break;
                        default:
                            break;
                    }
                }

                CanBeUpdated = true;
                UpdateStatusText = Translation("FragenkatalogAktualisierenPage_UpdateTest") + Environment.NewLine + string.Join(", ", strings);
                AktualisierenButtonText = Translation("FragenkatalogAktualisierenPage_UpdateButton");
            }
        }
        catch (NoInternetException)
        {
            UpdateStatusText = Translation("FragenkatalogAktualisierenPage_NoInternet");
        }
        catch (LernplatformApiException ex) when (ex.Message.Contains("Fragenupdates stehen zur Zeit nicht zur Verfügung!"))
        {          
            AktualisierenButtonText = "Der Fragekatalog ist aktuell";
            UpdateStatusText = ex.Message;
            return;      
        }
        catch (Exception ex)
        {
            _ = await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task FragenkatalogUpdate()
    {
        try
        {
            if (CurrentThema == null)
            {
                throw new NoThemaException();
            }

            // With nothing to update, the same button works as a way back to the chapter page.
            if (!CanBeUpdated)
            {
                await Navigation.ChangeRootPage<LernenPage, LernenViewModel>();
                return;
            }

            IsDownloading = true;

            // The callback only writes Progress when the whole-number value changes, which keeps
            // the UI from redrawing for every small step. A blank message leaves the previous
            // description in place; any other message is used as a translation key.
            ProgressCalculator progressCalculator = new((percent, message) =>
            {
                int newProgress = Convert.ToInt32(percent);
                //Es wird nur angepasst wenn sich der Wert ändert um den barbersten Flackern bei UI Updates zu vermindern
                if (Progress != newProgress)
                {
                    Progress = newProgress;
                }

                if (!string.IsNullOrWhiteSpace(message))
                {
                    ProgressDescription = Translation(message);
                }
            });
            await Service<ISynchronisationFunc>().SyncFragenkatalog(CurrentThema, progressCalculator, false);

            // After a successful sync, pressing the button again navigates back instead of syncing
            // twice.
            CanBeUpdated = false;
            UpdateStatusText = Translation("FragenkatalogAktualisierenPage_IsAktuell");
            AktualisierenButtonText = Translation("FragenkatalogAktualisierenPage_BackToKapitel");
        }
        catch (Exception ex)
        {
            // CanBeUpdated is left unchanged, so the user can press the button again to retry.
            UpdateStatusText = Translation("FragenkatalogAktualisierenPage_UpdateFehlgeschlagen");
            _ = await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
        }
        finally
        {
            IsDownloading = false;
        }
    }

    [RelayCommand]
    public async Task ReDownloadFragenkatalog()
    {
        try
        {
            if (CurrentThema == null)
            {
                throw new NoThemaException();
            }

            object result = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new(){
            { "Headline", Translation("FragenkatalogAktualisierenPage_NeuLaden") },
            { "Message", Translation("FragenkatalogAktualisierenPage_PopupText") },
            { "TwoButton", true }
        });

            // Only an explicit true goes on; a closed popup, false or null stops here before
            // anything is deleted.
            if (result is not true)
            {
                return;
            }

            IsDownloading = true;

            ProgressCalculator progressCalculator = new((percent, message) =>
            {
                int newProgress = Convert.ToInt32(percent);
                //Es wird nur angepasst wenn sich der Wert ändert um den barbersten Flackern bei UI Updates zu vermindern
                if (Progress != newProgress)
                {
                    Progress = newProgress;
                }

                if (!string.IsNullOrWhiteSpace(message))
                {
                    ProgressDescription = Translation(message);
                }
            });

            IContentFunc contentFunc = Service<IContentFunc>();
            // The two sub-ranges let the delete step and the download step feed one progress bar.
            // The delete has to run first, and the Thema is selected again only after the fresh
            // download. Only the download receives NavigateAwayToken.
            await contentFunc.DeleteThema(CurrentThema, false, false, progressCalculator.CreateSubProgress(0, 10));
            await contentFunc.DownloadThema(CurrentThema.obj_id, progressCalculator.CreateSubProgress(10, 90), NavigateAwayToken);
            await Service<IAccountFunc>().SelectThemaAndGruppenKz(CurrentThema);

        }
        catch (Exception ex)
        {
            _ = await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
        }
        finally
        {
            IsDownloading = false;
        }
    }
}
