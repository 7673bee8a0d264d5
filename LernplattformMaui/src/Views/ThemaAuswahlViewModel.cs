/*
 * Backs a topic selection page. On first appearance it loads the topics, optionally filtered by an
 * area parameter, and turns each one into a ThemaItem with icon, description, download state and
 * purchase state. It then fills in store prices when online, or a no-price text when offline. The
 * commands let the user expand one item at a time, open a downloaded topic, download a topic with
 * staged progress and follow-up syncs, or buy a topic through the store. Each entry point catches
 * exceptions and shows them in an exception popup instead of letting them escape.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Extentions;
using Plugin.InAppBilling;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views
{
    public partial class ThemaAuswahlViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true so the page shows its loading state until OnFirstAppearing finishes;
        /// OnNavigatedFrom sets it back to true.
        /// </summary>
        [ObservableProperty]
        public bool isLoading = true;

        [ObservableProperty]
        string pageTitle = string.Empty;

        [ObservableProperty]
        ObservableCollection<ThemaItem> themaListe = [];
        /// <summary>
        /// Raw topics from the last load, kept so BuyThema can request prices again without
        /// reloading the list; stays empty if loading fails.
        /// </summary>
        IEnumerable<Thema> themen = [];

        /// <summary>
        /// Set from outside this class and only invoked by IsUnfolded with a scroll offset; the
        /// call is null-conditional, so it may stay unset.
        /// </summary>
        [ObservableProperty]
        public RelayCommand<int> scrollBackground;

        public override async Task OnFirstAppearing()
        {
            // The "PageTitle" parameter wins only when it is present and not null; otherwise the
            // translated default title is used.
            PageTitle = GetParameterValue("PageTitle", out string title) && title != null ? title : Translation("ThemaAuswahlPage_Title");
            GetParameterValue("Gebiet", out Gebiet gebiet, false);
            try
            {
                // When no Gebiet parameter is present, gebiet is null and GetThemen receives a
                // null id.
                themen = await Service<IContentFunc>().GetThemen(gebiet?.obj_id);
                // Items are built concurrently through Task.WhenAll, and the result array keeps
                // the order of themen. The icon is loaded from the service only when the topic
                // carries no inline Base64 icon.
                ThemaItem[] themaItems = await Task.WhenAll(themen.Select(async thema => new ThemaItem()
                {
                    Text = thema.Bezeichnung,
                    Image = string.IsNullOrEmpty(thema.Icon) ? await Service<IThemaAccess>().LoadThemaIcon(thema.obj_id) : Convert.FromBase64String(thema.Icon),
                    Beschreibung = thema.Beschreibung + Environment.NewLine + thema.Copyright,
                    IsDownloaded = thema.IsDownloaded,
                    IsDownloading = false,
                    ProgressDescription = Translation("FileDownload_Download"),
                    Bought = await Service<IAccountFunc>().IsThemaBought(thema),
                    Data = thema
                }));
                // The collection is replaced as a whole, so the view receives the complete list in
                // one property change.
                ThemaListe = new ObservableCollection<ThemaItem>(themaItems);
            }
            catch (Exception ex)
            {
                // After a load failure ThemaListe keeps its previous content, empty on the first
                // run, so the price step below has no items to update.
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }
            // Prices are handled in a separate try, so a store failure does not discard the
            // already loaded list.
            try
            {
                if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.None)
                {
                    await GetAndAppendStorePrice(themen);
                }
                else
                {
                    // When offline, every item gets the no-price text, which BuyThema later treats
                    // as a signal to retry price loading.
                    for (int i = 0; i < ThemaListe.Count; i++)
                    {
                        ThemaListe[i].Preis = Translation("ThemaAuswahlPage_NoPrice");
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }
            // Reached even if either step failed, because both catch blocks swallow their
            // exception after the popup.
            IsLoading = false;
        }

        public override async Task OnReappearing()
        {
            try
            {
                // An empty list means the first load produced nothing or failed, so the full load,
                // including the parameter reading, runs again.
                if (ThemaListe.Count == 0)
                {
                    await OnFirstAppearing();
                }
                IsLoading = false;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }

        }

        public override async Task OnNavigatedFrom(Microsoft.Maui.Controls.NavigatedFromEventArgs args)
        {
            try
            {
                // Restores the loading state when leaving, so the page shows it again until
                // OnReappearing clears it.
                IsLoading = true;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Throws NoInternetException when offline, leaving the caller's catch block to show it.
        /// Prices are matched by using each item's Thema as the dictionary key. Items whose Data is
        /// not a Thema, or that have no store entry, get the no-price text.
        /// </summary>
        protected virtual async Task GetAndAppendStorePrice(IEnumerable<Thema> themen)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.None)
                throw new NoInternetException();

            Dictionary<Thema, BuyProductInfo> infos = await Service<IStoreFunc>().GetInAppPurchesInfo(themen);
            for (int i = 0; i < ThemaListe.Count; i++)
            {
                if (ThemaListe[i].Data is not Thema thema || !infos.TryGetValue(thema, out BuyProductInfo info))
                {
                    ThemaListe[i].Preis = Translation("ThemaAuswahlPage_NoPrice");
                    continue;
                }
                // Price and currency code are joined with a space, e.g. a price of 4.99 with
                // currency code EUR gives "4.99 EUR" as the argument for the buy button text.
                ThemaListe[i].Preis = Translation("ThemaAuswahlPage_BuyButton", null, null, info.Price + " " + info.CurrencyCode);
            }

        }

        /// <summary>
        /// Toggles the tapped item and collapses every other expanded item, so afterwards at most
        /// one item is expanded. The navigation token is cancelled before these changes and renewed
        /// after them.
        /// </summary>
        [RelayCommand]
        public async Task IsUnfolded(object sender)
        {
            try
            {
                if (sender is not ThemaItem expandedItem) return;
                CancleNavToken();
                int index = ThemaListe.IndexOf(expandedItem);
                await ThemaListe.RefreshItemProperty(index, x => x.IsExpanded, !expandedItem.IsExpanded);
                for (int i = 0; i < ThemaListe.Count; i++)
                {
                    if (ThemaListe[i] != expandedItem && ThemaListe[i].IsExpanded)
                        await ThemaListe.RefreshItemProperty(i, x => x.IsExpanded, false);
                }
                if (expandedItem.IsExpanded)
                {
                    // The offset is the item's position times 80: for example, the third item
                    // (index 2) gives (2 + 1) * 80 = 240.
                    ScrollBackground?.Execute((index + 1) * 80);
                }
                RefreshNavToken();

            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
            }

        }

        /// <summary>
        /// A downloaded topic becomes the selected topic and opens the learning page as the new
        /// root. Otherwise the topic is downloaded, and after a successful download the user may be
        /// offered the chapter settings.
        /// </summary>
        [RelayCommand]
        public async Task ThemaAction(object selected)
        {
            try
            {
                if (selected is not ThemaItem themaItem) return;
                if (themaItem.Data is null) return;
                if (themaItem.IsDownloaded)
                {
                    // If no group code can be selected, the thrown exception ends up in the popup
                    // and no navigation happens.
                    if (!await Service<IAccountFunc>().SelectThemaAndGruppenKz(themaItem.Data))
                        throw new Exception($"Thema {themaItem.Text} has no gruppenKz");
                    await Navigation.ChangeRootPage<LernenPage, LernenViewModel>(new() { { "Thema", themaItem.Data } });
                }
                else if (await DownloadThema(themaItem))
                {
                    // The chapter filter service is resolved for the group code of this topic.
                    if (Service<IKapitelFilterFunc>(Service<IAccountFunc>().GetGruppenKenzeichen(themaItem.Data)).HasKapitelSelectionAfterDownload(themaItem.Data))
                    {
                        object answer = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                        {
                            { "Headline", "Kapitel einstellen" },
                            { "Message", "Willst du jetzt die Kapitel einstellen die du Lernen willst ?" },
                            { "ButtonLeft",  "Zu den Einstellungen"},
                            { "ButtonRight",  "Weiter" },
                            { "TwoButton", true }
                        });
                        // Only a bool true answer leads to the settings page; any other answer
                        // leaves the user on this page.
                        if (answer is bool goToEinstellungen && goToEinstellungen)
                        {
                            if(!await Service<IAccountFunc>().SelectThemaAndGruppenKz(themaItem.Data))
                                throw new Exception($"Thema {themaItem.Text} has no gruppenKz");
                            await Navigation.ChangeRootPage<EinstellungenPage, EinstellungenViewModel>(new() { { "ShowKapitelauswahl", true } });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }

        }

        /// <summary>
        /// Returns true after download and syncs finish, and false when Data is null or the
        /// operation is cancelled. Progress is split into ranges: 0–80 for the download, then for
        /// bought topics 80–95 for the catalogue and 95–100 for scores; other topics get 80–100 for
        /// the catalogue.
        /// </summary>
        protected virtual async Task<bool> DownloadThema(ThemaItem themaItem)
        {
            try
            {
                if (themaItem.Data is null) return false;
                ProgressCalculator calculator = new((double percent, string message) =>
                {
                    // The percent is rounded to an int and assigned only when it differs, so
                    // repeated reports of the same value change nothing.
                    int p = Convert.ToInt32(percent);
                    if (themaItem.Progress != p)
                        themaItem.Progress = p;
                    if (!string.IsNullOrWhiteSpace(message))
                        themaItem.ProgressDescription = Translation(message);
                });
                themaItem.IsDownloading = true;
                // NavigateAwayToken can cancel the download; cancellation arrives as
                // OperationCanceledException, and the method then returns false.
                await Service<IContentFunc>().DownloadThema(themaItem.Data.obj_id, calculator.CreateSubProgress(0, 80), NavigateAwayToken);
                // The topic is read again from the local database, so the purchase check and syncs
                // work with the stored record.
                themaItem.Data = await Service<IGeneralAccess>().GetObjectWhere<Thema>(x => x.obj_id == themaItem.Data.obj_id);
                themaItem.IsDownloaded = true;
                
                bool isBought = await Service<IAccountFunc>().IsThemaBought(themaItem.Data);
                try
                {
                    // Network and SSL API errors are ignored here so the download still counts as
                    // successful; other exceptions leave this method and reach the caller's popup.
                    await Service<ISynchronisationFunc>().SyncFragenkatalog(themaItem.Data, isBought ? calculator.CreateSubProgress(80, 15) : calculator.CreateSubProgress(80, 20), true);
                }
                catch (LernplatformApiException ex)
                when (ex.Status is ApiStatus.NetworkError or ApiStatus.SSLError) { }  
                if (isBought)
                {
                    try
                    {
                        await Service<ISynchronisationFunc>().SyncScore(themaItem.Data, calculator.CreateSubProgress(95, 5), true, false);
                    }
                    catch (LernplatformApiException ex)
                    when (ex.Status is ApiStatus.NetworkError or ApiStatus.SSLError) { }
                }
                try
                {
                    // A SyncTimeException from syncing saved questions is ignored; the download
                    // still succeeds.
                    await Service<ISynchronisationFunc>().SyncGemerkteFragen(themaItem.Data, false);
                }
                catch (SyncTimeException) { }

                calculator.Report(100);
                return true;
            }
            catch (OperationCanceledException) { }
            finally { themaItem.IsDownloading = false; }
            return false;
        }

        [RelayCommand]
        public async Task BuyThema(object selected)
        {
            try
            {
                if (selected is not ThemaItem themaItem) return;
                if (themaItem.Data is null) return;
                // The no-price text means prices were never loaded, so this retries price loading
                // for all topics and returns without buying; the user has to tap again.
                if (themaItem.Preis == Translation("ThemaAuswahlPage_NoPrice"))
                {
                   await GetAndAppendStorePrice(themen);
                   return;
                }
                Produkte produkt = await Service<IGeneralAccess>().GetObjectWhere<Produkte>(x => x.DatabaseId == themaItem.Data.obj_id);   
                // Bought is set only when the store reports a successful purchase.
                if (await Service<IStoreFunc>().PurchaseInAppItem(themaItem.Data))
                {
                    themaItem.Bought = true;
                }    
            }
            catch (InAppBillingPurchaseException ex)
            {
                // Purchase exceptions whose message contains this store error text end silently;
                // all others are shown in the popup.
                if(ex.Message.Contains("SKErrorDomain error 2"))
                    return;
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }
        }


    }
}
