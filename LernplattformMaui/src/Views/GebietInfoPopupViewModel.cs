/*
 * Shows one Thema in a popup and lets the user download or buy it. ApplyQueryAttributes must run
 * first: it reads the Thema parameter, builds ThemaItem, checks whether it is bought and loads a
 * store price when online. DownloadThema and BuyThema then work on ThemaItem.Data. Every failure,
 * other than a cancelled download or a tolerated sync status, is shown in an ExceptionPopup.
 */
using System.Collections.Concurrent;
using Lernplattform.Logic;
using Lernplattform.Core;
using Lernplattform.Database;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;

internal partial class GebietInfoPopupViewModel : BaseViewModel
{
    [ObservableProperty]
    private ThemaItem themaItem;

    /// <summary>
    /// Kept so the store price lookup gets the original parameter object.
    /// </summary>
    private Core.Thema CurrentThema;

    public override async Task ApplyQueryAttributes()
    {
        // Any exception, including a bad parameter or a FormatException from the Base64 icon, ends
        // here and shows the ExceptionPopup rather than leaving the popup half filled.
        try
        {
            // A missing parameter or a null value is rejected here.
            if (!GetParameterValue("Thema", out Core.Thema ? thema, noNull: true) || thema is null)
            {
                throw new ArgumentException("No Thema parameter found");
            }
            CurrentThema = thema;

            ThemaItem = new ThemaItem
            {
                Text = CurrentThema.Bezeichnung,
                Image = Convert.FromBase64String(CurrentThema.Icon),
                Beschreibung = CurrentThema.Beschreibung + Environment.NewLine + CurrentThema.Copyright,
                IsDownloaded = CurrentThema.IsDownloaded,
                IsDownloading = false,
                ProgressDescription = Translation("FileDownload_Download"),
                Bought = await Service<IAccountFunc>().IsThemaBought(CurrentThema),
                Data = CurrentThema
            };
            // When offline, the store is not asked. The placeholder price text is set instead, and
            // BuyThema later treats that text as "price still unknown".
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NoInternet)
            {
                ThemaItem.Preis = Translation("ThemaAuswahlPage_NoPrice");
                return;
            }

            await GetAndAppendStorePrice(CurrentThema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { {"Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task DownloadThema()
    {
        // A completed download returns at the end of this block. The ClosePopup(false) after the
        // finally block is reached only after a cancellation or an error.
        try
        {
            // This early return still runs the finally block, but it skips ClosePopup(false), so
            // the popup stays open.
            if (ThemaItem is null || ThemaItem.Data is null) { return; }

            ProgressCalculator progress = new ProgressCalculator((percent, message) =>
            {
                int newProgress = Convert.ToInt32(percent);
                // Assigns only when the whole-number percent changes, so several reports within
                // the same percent leave Progress unchanged.
                if (ThemaItem.Progress != newProgress)
                {
                    ThemaItem.Progress = newProgress;
                }
                if (!String.IsNullOrWhiteSpace(message))
                {
                    ThemaItem.ProgressDescription = Translation(message);
                }

            }, 0, 100);

            ThemaItem.IsDownloading = true;
            // The download fills progress from 0 to 80 and can be cancelled through
            // NavigateAwayToken.
            await Service<IContentFunc>().DownloadThema(ThemaItem.Data.obj_id, progress.CreateSubProgress(0, 80), NavigateAwayToken);
            // Reloads the Thema from the database so the following sync calls use the record
            // stored by the download.
            ThemaItem.Data = await Service<IGeneralAccess>().GetObjectWhere<Core.Thema>(x => x.obj_id == ThemaItem.Data.obj_id);
            ThemaItem.IsDownloaded = true;
            bool isBought = await Service<IAccountFunc>().IsThemaBought(ThemaItem.Data);

            try
            {
                ProgressCalculator subProgress;
                // With a purchase, the catalog sync gets 15 points from 80, leaving 95 to 100 for
                // the score sync. Without one, it gets the whole remaining 20.
                if (isBought)
                {
                    subProgress = progress.CreateSubProgress(80, 15);
                }
                else
                {
                    subProgress = progress.CreateSubProgress(80, 20);
                }
                await Service<ISynchronisationFunc>().SyncFragenkatalog(ThemaItem.Data, subProgress, true);
            }
            catch (LernplatformApiException ex)
            {
                // NoRights and NotRegistered are swallowed so the download still completes for
                // users who may not sync. Any other API status is rethrown to the outer catch.
                if(ex.Status != ApiStatus.NoRights && ex.Status != ApiStatus.NotRegistered)
                {
                    throw;
                }
            }

            if (isBought)
            {
                try
                {
                    await Service<ISynchronisationFunc>().SyncScore(ThemaItem.Data, progress.CreateSubProgress(95, 5),true);
                }
                catch (LernplatformApiException ex)
                {
                    if (ex.Status != ApiStatus.NoRights && ex.Status != ApiStatus.NotRegistered)
                    {
                        throw;
                    }
                }
            }

            try
            {
                await Service<ISynchronisationFunc>().SyncGemerkteFragen(ThemaItem.Data, false);
            }
            catch (SyncTimeException) { }

            // Forces the bar to 100 in case the sub-progress steps did not reach it.
            progress.Report(100);
            await ClosePopup(true);
            return;
        }
        catch (OperationCanceledException ex)
        {
            // If Download was canceled, then but nothing, it is dirty to kill in the middle of a download, but if it was the user he wanted it
            // the latest Download can be redownloaded on the next time he chooses it and of course the user can always kill the app
            // even during progress, so this "dirty Close" is not that critical
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { { "Exception", ex } });
        }
        finally
        {
            if (ThemaItem != null)
            {
                ThemaItem.IsDownloading = false;
            }
        }

        await ClosePopup(false);
    }

    [RelayCommand]
    public async Task BuyThema()
    {
        try
        {
            if (ThemaItem is null || ThemaItem.Data is null) { return; }

            // The placeholder text means no price was loaded. Pressing the button then retries the
            // price lookup instead of starting a purchase.
            if (ThemaItem.Preis == Translation("ThemaAuswahlPage_NoPrice"))
            {
                // No price known yet, load it from the store
                await GetAndAppendStorePrice(ThemaItem.Data);
                return;
            }

            // Check if the Thema is in the Produkte catalog
            await Service<IGeneralAccess>()
                    .GetObjectWhere<Core.Produkte>(x => x.DatabaseId == ThemaItem.Data.obj_id);

            // Buy the Thema
            if (await Service<IStoreFunc>().PurchaseInAppItem(ThemaItem.Data))
            {
                ThemaItem.Bought = true;
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { { "Exception", ex } });
        }
    }
    /// <summary>
    /// Sets Preis to the placeholder when the store returns no entry for the Thema or a null entry.
    /// </summary>
    protected virtual async Task GetAndAppendStorePrice(Core.Thema thema)
    {
        if (ThemaItem is null || ThemaItem.Data is null) { return; }

        var productsInfo = await Service<IStoreFunc>().GetInAppPurchesInfo(new[] {thema});
        if (!productsInfo.ContainsKey(ThemaItem.Data))
        {
            ThemaItem.Preis = Translation("ThemaAuswahlPage_NoPrice");
            return;
        }

        BuyProductInfo? productInfo = productsInfo.GetValueOrDefault(ThemaItem.Data);
        // For example, Price 4.99 with CurrencyCode EUR passes "4.99 EUR" into the BuyButton
        // translation.
        ThemaItem.Preis = productInfo == null ? Translation("ThemaAuswahlPage_NoPrice") : Translation("ThemaAuswahlPage_BuyButton", null, null, productInfo.Price + " " + productInfo.CurrencyCode);
    }
}
