/*
 * Loads a list of topics for a browsing page, turns each one into a bindable item, and supplies
 * store prices or a no-price text. On first appearance, topics for the first area key in the
 * application info are fetched and converted to items concurrently. Prices are added next, and
 * then the loading flag is cleared. The raw topics are kept in a field so the buy command can
 * retry pricing later. The commands keep only one item expanded, open a downloaded topic or
 * download and sync it with progress, and start a store purchase, showing failures in an exception
 * popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Extentions;
using Lernplattform.Maui.Views;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.Maui.Controls;

namespace SingleGebietMaui.Views;

public partial class EntdeckenViewModel : BaseViewModel
{
    //Properties
    #region

    [ObservableProperty]
    public bool isLoading = true;

    [ObservableProperty]
    string pageTitle = string.Empty;

    [ObservableProperty]
    ObservableCollection<ThemaItem> themaListe = new();

    /// <summary>
    /// This stays null until something assigns it, and IsUnfolded skips scrolling while it is null.
    /// </summary>
    [ObservableProperty]
    public RelayCommand<int>? scrollBackground;

    /// <summary>
    /// Holds the raw topics from the last load, reused by BuyThema when it has to retry the price
    /// lookup.
    /// </summary>
    IEnumerable<Thema> themen = Array.Empty<Thema>();

    #endregion

    //Init
    #region

    public override async Task OnFirstAppearing()
    {
        // A navigation parameter named PageTitle takes precedence over the translated default
        // title.
        PageTitle = GetParameterValue<string>("PageTitle") ?? Translation("ThemaAuswahlPage_Title");

        //Themenübersicht füllen
        try
        {
            Dictionary<string, string>? GebietKeys = Helper.Context.GetApplicationInfo(x => x.GebietKeys);
            // Only the first area key is used; a null dictionary or an empty one passes an empty
            // string.
            themen = await Service<IContentFunc>().GetThemen(GebietKeys?.FirstOrDefault().Key ?? string.Empty);
            // The async lambdas only start when Task.WhenAll enumerates them, so all items are
            // built concurrently and the array keeps the topic order.
            IEnumerable<Task<ThemaItem>> taskEnumeration = themen.Select(async thema =>
            {
                ThemaItem item = new()
                {
                    Text = thema.Bezeichnung,
                };

                // Without a stored icon string the image is loaded by obj_id. Otherwise the Base64
                // text is decoded, and malformed text throws, which abandons the whole list
                // through the catch below.
                if (string.IsNullOrEmpty(thema.Icon))
                    item.Image = await Service<IThemaAccess>().LoadThemaIcon(thema.obj_id);
                else
                    item.Image = Convert.FromBase64String(thema.Icon);

                item.Beschreibung = thema.Beschreibung + Environment.NewLine + thema.Copyright;
                item.IsDownloaded = thema.IsDownloaded;
                item.IsDownloading = false;
                // The label is preset so a download shows text before the first progress message
                // arrives.
                item.ProgressDescription = Translation("FileDownload_Download");
                item.Bought = await Service<IAccountFunc>().IsThemaBought(thema);
                // Data links the item back to its topic, and the price lookup, download and
                // purchase all depend on it.
                item.Data = thema;

                return item;
            });

            //Liste Asyncron füllen
            ThemaItem[] list = await Task.WhenAll(taskEnumeration);
            // The collection is replaced in one assignment instead of items being added one at a
            // time.
            ThemaListe = new ObservableCollection<ThemaItem>(list);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }

        // Holen des Preises aus dem Store
        try
        {
            // Prices sit in their own try block, so a store failure still leaves the loaded list
            // visible. Offline, every item gets the no-price text, which BuyThema later treats as
            // a signal to retry pricing.
            if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.NoInternet)
                await GetAndAppendStorePrice(themen);
            else
            {
                for (int i = 0; i < ThemaListe.Count; i++)
                {
                    ThemaListe[i].Preis = Translation("ThemaAuswahlPage_NoPrice");
                }
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }

        // Runs even when both steps failed, because their catches do not rethrow.
        IsLoading = false;
    }

    public override async Task OnReappearing()
    {
        try
        {
            // An empty list means the first load failed or returned nothing, so the full load runs
            // again. Otherwise this only clears the flag that OnNavigatedFrom set.
            if (ThemaListe.Count == 0)
                await OnFirstAppearing();
            else
                IsLoading = false;
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }

    public override async Task OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        try
        {
            // Marks the page as loading while it is left, so it shows the loading state until
            // OnReappearing clears it.
            IsLoading = true;
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }

    #endregion

    //Methods
    #region

    protected virtual async Task GetAndAppendStorePrice(IEnumerable<Thema> themen)
    {
        // Checked again here because BuyThema calls this directly. The NoInternetException reaches
        // BuyThema's catch and is shown as a popup.
        if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NoInternet)
            throw new NoInternetException();

        var inAppItems = await Service<IStoreFunc>().GetInAppPurchesInfo(themen);

        for (int i = 0; i < ThemaListe.Count; i++)
        {
            Thema? thema = ThemaListe[i].Data;
            // Items with no topic or no store entry get the no-price text, so a partial store
            // answer still labels every item.
            if (thema == null || !inAppItems.TryGetValue(thema, out BuyProductInfo? product))
            {
                ThemaListe[i].Preis = Translation("ThemaAuswahlPage_NoPrice");
                continue;
            }

            // Price and currency code become a single argument, for example 4.99 and EUR give
            // "4.99 EUR" inside the translated buy text.
            ThemaListe[i].Preis = Translation("ThemaAuswahlPage_BuyButton", null, null, product.Price + " " + product.CurrencyCode);
        }
    }

    #endregion

    //Commands
    #region

    [RelayCommand]
    public async Task IsUnfolded(object sender)
    {
        try
        {
            if (sender is not ThemaItem expandedItem) return;

            CancleNavToken();

            int index = ThemaListe.IndexOf(expandedItem);
            // Flips the tapped item's expansion through the index-based refresh helper.
            await ThemaListe.RefreshItemProperty(index, x => x.IsExpanded, !expandedItem.IsExpanded);

            //Isexpanded auf alle andere Items = false setzen
            for (int i = 0; i < ThemaListe.Count; i++)
            {
                // This accordion rule leaves at most the tapped item expanded.
                if (ThemaListe[i] != expandedItem && ThemaListe[i].IsExpanded == true)
                {
                    await ThemaListe.RefreshItemProperty(i, x => x.IsExpanded, false);
                }
            }

            // The scroll value grows with the position, for example index 2 passes 240.
            if (expandedItem.IsExpanded)
                ScrollBackground?.Execute((index + 1) * 80);

            RefreshNavToken();
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }

    [RelayCommand]
    public async Task ThemaAction(object selected)
    {
        try
        {
            if (selected is not ThemaItem themaItem) return;
            if (themaItem.Data == null) return;

            // A downloaded topic is opened directly; selecting the topic and group code must
            // succeed before the root page is replaced.
            if (themaItem.IsDownloaded)
            {
                if (await Service<IAccountFunc>().SelectThemaAndGruppenKz(themaItem.Data) == false)
                    throw new Exception($"Thema {themaItem.Text} has no gruppenKz");

                await Navigation.ChangeRootPage<LernenPage, LernenViewModel>(new()
                {
                    { "Thema", themaItem.Data }
                });

                return;
            }

            // False, from a cancellation or missing data, ends the action quietly, while other
            // download errors reach the catch below.
            if (await DownloadThema(themaItem))
            {
                // The chapter prompt appears only when the filter service, resolved for the
                // topic's group code, asks for a selection after download.
                if (Service<IKapitelFilterFunc>(Service<IAccountFunc>().GetGruppenKenzeichen(themaItem.Data)).HasKapitelSelectionAfterDownload(themaItem.Data) == false) return;

                object popupResult = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", "Kapitel einstellen" },
                    { "Message", "Willst du jetzt die Kapitel einstellen die du Lernen willst ?" },
                    { "ButtonLeft", "Zu den Einstellungen" },
                    { "ButtonRight", "Weiter" },
                    { "TwoButton", true }
                });

                // Only a boolean true result leads to the settings page; any other result stays on
                // this page.
                if (popupResult is bool setting && setting)
                {
                    if (await Service<IAccountFunc>().SelectThemaAndGruppenKz(themaItem.Data) == false)
                        throw new Exception($"Thema {themaItem.Text} has no gruppenKz");

                    await Navigation.ChangeRootPage<EinstellungenPage, EinstellungenViewModel>(new()
                    {
                        { "ShowKapitelauswahl", true }
                    });
                } 
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }

    protected virtual async Task<bool> DownloadThema(ThemaItem themaItem)
    {
        try
        {
            if (themaItem.Data == null)
                return false;

            // Overall progress runs from 0 to 100. The callback converts the percent to an
            // integer, writes it only when it changes, and treats messages as translation keys.
            var progressCalculator = new ProgressCalculator((percent, message) =>
            {
                int currentvalue = Convert.ToInt32(percent);
                if (themaItem.Progress != currentvalue)
                    themaItem.Progress = currentvalue;

                if (!string.IsNullOrWhiteSpace(message))
                    themaItem.ProgressDescription = Translation(message);

            }, 0, 100);

            // Progress is split so that the download covers 0–80 and the catalogue sync starts at
            // 80. For bought topics, the score sync fills 95–100.
            themaItem.IsDownloading = true;

            //Thema Runterladen
            await Service<IContentFunc>().DownloadThema(themaItem.Data.obj_id, progressCalculator.CreateSubProgress(0, 80), NavigateAwayToken);

            //Thema im Thema Item updaten
            themaItem.Data = await Service<IGeneralAccess>().GetObjectWhere<Thema>(x => x.obj_id == themaItem.Data.obj_id);
            // Data is reloaded from the database by obj_id, so the item carries the stored state
            // after the download.
            themaItem.IsDownloaded = true;

            bool isBought = await Service<IAccountFunc>().IsThemaBought(themaItem.Data);

            //Fragenkatalog synchronisieren
            try
            {
                // An unbought topic gives the catalogue sync 80–100, while a bought one gives it
                // 80–95 and leaves 95–100 for the score.
                ProgressCalculator sync = isBought == false ? progressCalculator.CreateSubProgress(80, 20) : progressCalculator.CreateSubProgress(80, 15);
                await Service<ISynchronisationFunc>().SyncFragenkatalog(themaItem.Data, sync);

            }
            catch (LernplatformApiException ex)
            {
                // The two out-of-sync statuses are tolerated and the download still counts as
                // successful; any other API status is rethrown.
                if (ex.Status != ApiStatus.OutOfSyncReseted && ex.Status != ApiStatus.OutOfSyncSequentiell)
                    throw;
            }

            //Score des gekauften Themas synchronisieren
            if (isBought)
            {
                try
                {
                    await Service<ISynchronisationFunc>().SyncScore(themaItem.Data, progressCalculator.CreateSubProgress(95, 5));
                }
                catch (LernplatformApiException ex)
                {
                    if (ex.Status != ApiStatus.OutOfSyncReseted && ex.Status != ApiStatus.OutOfSyncSequentiell)
                        throw;
                }
            }

            //gemerkte Fragen synchronisieren
            try
            {
                // A SyncTimeException from syncing the saved questions is ignored and does not
                // fail the download.
                await Service<ISynchronisationFunc>().SyncGemerkteFragen(themaItem.Data, false);
            }
            catch (SyncTimeException){ }

            return true;
        }
        catch (OperationCanceledException)
        {
            // A cancellation through NavigateAwayToken returns false, so ThemaAction skips the
            // chapter prompt.
            return false;
        }
        finally
        {
            // Clears the downloading state on every exit, including errors that propagate to the
            // caller.
            themaItem.IsDownloading = false;
        }
    }

    [RelayCommand]
    public async Task BuyThema(object selected)
    {
        try
        {
            if (selected is not ThemaItem themaItem) return;
            if (themaItem.Data == null) return;

            // The no-price text means the lookup failed or ran offline, so this tap retries
            // pricing for all topics instead of purchasing.
            if (themaItem.Preis == Translation("ThemaAuswahlPage_NoPrice"))
            {
                await GetAndAppendStorePrice(themen);
                return;
            }

            var produkt = await Service<IGeneralAccess>().GetObjectWhere<Produkte>(x => x.DatabaseId == themaItem.Data.obj_id);

            bool success = await Service<IStoreFunc>().PurchaseInAppItem(themaItem.Data);
            // Bought is set only when a success is reported; a false result leaves the item
            // unchanged without a message.
            if (success)
            {
                themaItem.Bought = true;
            }
        }
        catch (Plugin.InAppBilling.InAppBillingPurchaseException ex)
        {
            // A billing error whose message contains this text ends the command without a popup,
            // and other billing errors are shown.
            if (ex.Message.Contains("SKErrorDomain error 2"))
                return;
            
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex }
            });
        }
    }

    #endregion

}
