/*
 * Drives a page that splits the account's Themen into MarkedThemaList (downloaded) and
 * UnmarkedThemaList (subscribed but not downloaded), with the account's current Thema sorted first
 * and shown expanded. OnFirstAppearing fetches the current Thema and the Themen list, then fills
 * both lists in tasks it does not await. The unmarked list is then extended with server-side
 * subscriptions through DownloadSubscribedThemen. Tapping, marking and unmarking cards moves items
 * between the lists, collapses the other marked cards, and stores or clears the selected Thema
 * through ThemaSelected. Exceptions in each entry point are shown in an ExceptionPopup instead of
 * being rethrown.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Maui.Extentions;
using Lernplattform.Logic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views
{
    public partial class MeineGebieteViewModel : BaseViewModel
    {
        [ObservableProperty]
        public string time = string.Empty;

        /// <summary>
        /// Starts true. It is set false at the end of OnFirstAppearing and in OnReappearing, and
        /// set true again in OnNavigatedFrom, so each return to the page starts in the loading
        /// state.
        /// </summary>
        [ObservableProperty]
        public bool isLoading = true;

        /// <summary>
        /// Cards for downloaded Themen. Only these can be expanded, and new entries from
        /// UnmarkedThemaMarked are inserted at index 0.
        /// </summary>
        [ObservableProperty]
        public ObservableCollection<MeineGebieteItem> markedThemaList = [];

        /// <summary>
        /// Cards for subscribed Themen that are not downloaded. Filled from the local list (at most
        /// 20) and then appended to from the server subscription list.
        /// </summary>
        [ObservableProperty]
        public ObservableCollection<MeineGebieteItem> unmarkedThemaList = [];

        /// <summary>
        /// Null-checked before use. It is executed with 0 after a Thema has been moved to the front
        /// of MarkedThemaList; when it is null, nothing happens.
        /// </summary>
        [ObservableProperty]
        public RelayCommand<int>? scrollBackground;

        /// <summary>
        /// Read by the ordering in OnFirstAppearing and passed to ConvertToMeineGebieteItem to
        /// decide which card starts expanded.
        /// </summary>
        protected Thema? CurrentThema;

        public override async Task OnFirstAppearing()
        {
            try
            {
                //retrieve current thema =======================================
                Thema? currentThema = await Service<IAccountFunc>().GetCurrentThema();
                // Stored before the background tasks start, because the image load and both list
                // loads read CurrentThema. NavigateAwayToken only stops a Task.Run body that has
                // not yet started; a running body is not interrupted by it.
                CurrentThema = currentThema;

                //load background image ========================================
                Task.Run(() => LoadBackgroundImage(CurrentThema), NavigateAwayToken);

                //get thema list ===============================================
                List<Thema> themen = await Service<IThemaAccess>().GetThemenList();
                // Sorting on a bool puts false before true, so the current Thema (id match, so
                // false) comes first and the rest follow by Bezeichnung. For example, with current
                // "Physik", the order is Physik, Biologie, Chemie. The query is deferred and is
                // evaluated separately in each task below.
                var themaList = themen.OrderBy(x => x.obj_id != CurrentThema?.obj_id).ThenBy(x => x.Bezeichnung);

                //load downloaded themen =============================================
                Task.Run(async () =>
                {
                    // Task.WhenAll returns results in input order, so the marked cards keep the
                    // sorted order even though the icons load concurrently.
                    var convertedThemen = await Task.WhenAll(themaList.Where(x => x.IsDownloaded)
                        .Select(async item => await ConvertToMeineGebieteItem(item, CurrentThema)));

                    // The whole collection is replaced rather than filled item by item, so the
                    // bound view receives a single property change.
                    return MarkedThemaList = new ObservableCollection<MeineGebieteItem>(convertedThemen);
                }, NavigateAwayToken);

                //load subscribed themen =======================================
                Task.Run(async () =>
                {
                    // Only the first 20 subscribed, non-downloaded Themen in sorted order become
                    // cards here. Further subscriptions can still arrive through
                    // DownloadSubscribedThemen.
                    var unmarkedThemen = await Task.WhenAll(themaList.Where(x => x.IsSubscribed && x.IsDownloaded == false)
                        .Take(20)
                        .Select(async item => await ConvertToMeineGebieteItem(item, CurrentThema)));

                    // Assigned before DownloadSubscribedThemen runs, so the server entries it adds
                    // are appended after these cards.
                    UnmarkedThemaList = new ObservableCollection<MeineGebieteItem>(unmarkedThemen);

                    // Receives the unsorted source list, which it uses only to check whether an id
                    // is already listed.
                    await DownloadSubscribedThemen(themen);
                }, NavigateAwayToken);
            }
            catch (Exception ex)
            {
                // The Task.Run calls are not awaited, so this catch only sees failures from
                // fetching the current Thema and the list. Failures inside the background bodies
                // are not observed here.
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
            finally
            {
                // Runs as soon as the tasks are started, so IsLoading can become false before
                // either list is filled.
                IsLoading = false;
            }
        }

        public override async Task OnReappearing()
        {
            try
            {
                // Loading is repeated only when both lists are empty, for example after a failed
                // first load. Otherwise the existing cards are reused.
                if (MarkedThemaList.Count == 0 && UnmarkedThemaList.Count == 0)
                {
                    await OnFirstAppearing();
                }
                IsLoading = false;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        public override async Task OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            try
            {
                // Setting this on leaving makes the next visit show the loading state until
                // OnReappearing clears it.
                IsLoading = true;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        private async Task<MeineGebieteItem> ConvertToMeineGebieteItem(Thema item, Thema? currentThema)
        {
            // Builds a card from a Thema. If Icon is blank or whitespace, the image is fetched
            // from the service by id. Otherwise Icon is decoded as Base64, and invalid text throws
            // a FormatException into the caller's catch.
            return new MeineGebieteItem()
            {
                Text = item.Bezeichnung,
                Image = string.IsNullOrWhiteSpace(item.Icon) ? await Service<IThemaAccess>().LoadThemaIcon(item.obj_id) : Convert.FromBase64String(item.Icon),
                ThemaId = item.obj_id,
                Data = item,
                IsDownloaded = item.IsDownloaded,
                IsExpanded = item.IsDownloaded && currentThema != null && item.obj_id == currentThema?.obj_id
            };
        }

        private async Task DownloadSubscribedThemen(List<Thema> themen)
        {
            try
            {
                // The server call needs the container id from ApplicationInfo. A missing value is
                // turned into an exception, which the catch below shows as a popup.
                string? containerId = Context.GetApplicationInfo(x => x.ContainerId);

                if (string.IsNullOrWhiteSpace(containerId))
                {
                    throw new Exception("No ContainerId is set in ApplicationInfo");
                }

                // Fetches the account's subscribed Themen for that container from the server.
                var abonnierteThemen = await Service<IContentFunc>().DownloadSubscribedThemen(containerId);

                // At most the first 20 server entries are checked. Themen already listed (downloaded
                // or subscribed before) are skipped so they do not appear twice in the list.
                for (int i = 0; i < abonnierteThemen.Count && i < 20; i++)
                {
                    // An id counts as already listed only if a local entry with it is downloaded
                    // or subscribed. A local entry with neither flag set does not block the server
                    // entry.
                    if (!themen.Any(x => x.obj_id == abonnierteThemen[i].obj_id && (x.IsDownloaded || x.IsSubscribed)))
                    {
                        // The item is built in the background task started in OnFirstAppearing
                        // and appended to UnmarkedThemaList on the main thread.
                        var newItem = await ConvertToMeineGebieteItem(abonnierteThemen[i], CurrentThema);
                        // The collection is bound to the UI, so the add is dispatched to the main
                        // thread. Each item is awaited in turn, so the cards appear in server
                        // order.
                        await MainThread.InvokeOnMainThreadAsync(() => UnmarkedThemaList.Add(newItem));
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        public override async Task OnDisappearing()
        {
            try
            {
                // Each expanded marked card is collapsed when the page disappears, so it reopens
                // with every card collapsed. Here IsExpanded is set directly on the item rather
                // than through RefreshItemProperty.
                for (int i = 0; i < MarkedThemaList.Count; i++)
                {
                    if (MarkedThemaList[i].IsExpanded)
                    {
                        MarkedThemaList[i].IsExpanded = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task MarkedIsUnfolded(object sender)
        {
            try
            {
                // Other senders are ignored. After the loop, ThemaSelected receives the negation
                // of the tapped item's IsExpanded: a card left expanded selects its Thema, and one
                // left collapsed clears the selection.
                if (sender is MeineGebieteItem item)
                {
                    //check which item is clicked and if the corresponding "MarkedThemaList" is downloaded =======
                    for (int i = 0; i < MarkedThemaList.Count; i++)
                    {
                        // Only the tapped card is toggled. Every other expanded card is collapsed
                        // in the else branch, so the tapped card is the only one that can stay
                        // expanded.
                        if (MarkedThemaList[i] == item) //sender (eigene Card in der Liste) ist angeklickt worden
                        {
                            if (MarkedThemaList[i].IsDownloaded)
                            {
                                // A downloaded card only toggles its expansion, without a popup.
                                await MarkedThemaList.RefreshItemProperty(i, x => x.IsExpanded, !item.IsExpanded);
                            }
                            else
                            {
                                //else pop-up informing of given permissions
                                var result = await Navigation.ShowPopupAsync<GebietInfoPopup, GebietInfoPopupViewModel>(new Dictionary<string, object>()
                                {
                                    { "Thema", item.Data! }
                                });

                                // A dismissed popup or any non-true result skips this card without
                                // expanding or downloading it. The whole action is then cancelled.
                                if (result is not bool b || !b)
                                {
                                    return;
                                }

                                // Runs only after the popup returned true. The card is toggled and
                                // then flagged as downloaded, so the next tap skips the popup.
                                await MarkedThemaList.RefreshItemProperty(i, x => x.IsExpanded, !item.IsExpanded);
                                await MarkedThemaList.RefreshItemProperty(i, x => x.IsDownloaded, true);
                            }
                        }
                        else if (MarkedThemaList[i].IsExpanded)
                        {
                            await MarkedThemaList.RefreshItemProperty(i, x => x.IsExpanded, false);
                        }
                    }

                    //select Thema
                    await ThemaSelected(item, !item.IsExpanded);
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task MarkedThemaUnmark(object item)
        {
            try
            {
                // Non-item arguments leave both lists and the stored Thema unchanged.
                if (item is not MeineGebieteItem meineGebieteItem)
                {
                    return;
                }

                var index = MarkedThemaList.IndexOf(meineGebieteItem);

                // An item that is not in MarkedThemaList is not moved, but the stored Thema is
                // still cleared below.
                if (index != -1)
                {
                    MarkedThemaList.RemoveAt(index);
                    // Appended at the end of the unmarked list rather than at its original
                    // position.
                    UnmarkedThemaList.Add(meineGebieteItem);
                }

                // Passing true clears the account's current Thema and GruppenKz, whichever card
                // was unmarked.
                await ThemaSelected(meineGebieteItem, true);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task UnmarkedThemaMarked(object item)
        {
            try
            {
                if (item is MeineGebieteItem meineGebieteItem)
                {
                    //ask if item is downloaded, if not downloaded show popup
                    if (meineGebieteItem.IsDownloaded == false)
                    {
                        // A Thema that is not downloaded must be confirmed first. Any result other
                        // than true ends the command with both lists unchanged.
                        var pupupResult = await Navigation.ShowPopupAsync<GebietInfoPopup, GebietInfoPopupViewModel>(new Dictionary<string, object>()
                        {
                            { "Thema", meineGebieteItem.Data! }
                        });

                        if (pupupResult is not bool b || !b)
                        {
                            return;
                        }

                        // ThemaSelected and the Kapitel check need Data, so a card without it is
                        // not moved.
                        if (meineGebieteItem.Data == null)
                        {
                            return;
                        }

                        //show kapitel auswahl if no kapitel are set
                        if (Service<IKapitelFilterFunc>(Service<IAccountFunc>().GetGruppenKenzeichen(meineGebieteItem.Data)).HasKapitelSelectionAfterDownload(meineGebieteItem.Data))
                        {
                            // Asked only when the Kapitel filter for the item's GruppenKenzeichen
                            // reports that a selection is expected after download.
                            var result = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object>()
                            {
                                { "Headline" , "Kapitel einstellen" },
                                { "Message" , "Willst du jetzt die Kapitel einstellen die du Lernen willst ?" },
                                { "ButtonLeft" , "Zu den Einstellungen" },
                                { "ButtonRight" , "Weiter" },
                                { "TwoButton" , true }
                            });

                            // Only an exact true result opens the settings. Any other result
                            // continues with the move without changing Kapitel.
                            if (result is true)
                            {
                                bool success = await Service<IAccountFunc>().SelectThemaAndGruppenKz(meineGebieteItem.Data);
                                if (!success)
                                {
                                    // The exception reaches the outer catch, so the card is
                                    // neither flagged as downloaded nor moved.
                                    throw new Exception($"Thema {meineGebieteItem.Text} has no gruppenKz");
                                }

                                // After the root page is replaced, the method still continues and
                                // moves the card below.
                                await Navigation.ChangeRootPage<EinstellungenPage, EinstellungenViewModel>(new Dictionary<string, object>()
                                {
                                    { "ShowKapitelauswahl" , true }
                                });
                            }
                        }

                        //mark item as downloaded
                        meineGebieteItem.IsDownloaded = true;
                    }

                    //refresh if is expanded ========================================
                    int itemIndex = UnmarkedThemaList.IndexOf(meineGebieteItem);

                    // A card that is not in UnmarkedThemaList is not moved, although IsDownloaded
                    // may already have been set to true above.
                    if (itemIndex == -1)
                    {
                        return;
                    }

                    //delete IsExpanded from all MarkedItems when move item from unmarked to marked
                    for (int i = 0; i < MarkedThemaList.Count; i++)
                    {
                        if (MarkedThemaList[i].IsExpanded)
                        {
                            // Every marked card is collapsed first, so the newly inserted card is
                            // the only expanded one.
                            await MarkedThemaList.RefreshItemProperty(i, x => x.IsExpanded, false);
                        }
                    }

                    UnmarkedThemaList.RemoveAt(itemIndex);

                    meineGebieteItem.IsExpanded = true;
                    // Inserted at index 0 so the newly marked Thema appears first, matching the
                    // current-first order of the initial load.
                    MarkedThemaList.Insert(0, meineGebieteItem);

                    // set setting and send refresh event
                    await ThemaSelected(meineGebieteItem, false);

                    //scroll to the beginning of MarkedList
                    ScrollBackground?.Execute(0);
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        /// <summary>
        /// Persists the choice through IAccountFunc: unmark true clears the Thema and GruppenKz,
        /// false selects item.Data. A false result from the selection becomes an exception, which
        /// the calling command's catch shows as a popup. The method is virtual, so subclasses can
        /// change what a selection stores.
        /// </summary>
        protected virtual async Task ThemaSelected(MeineGebieteItem item, bool unmark)
        {
            //save new Thema setting
            if (unmark)
            {
                await Service<IAccountFunc>().UnsetThemaAndGruppenKz();
            }
            else
            {
                bool success = await Service<IAccountFunc>().SelectThemaAndGruppenKz(item.Data!);
                if (!success)
                {
                    throw new Exception($"Thema {item.Text} hat kein Gruppenkenzeichen");
                }
            }
        }

        [RelayCommand]
        public async Task Lernen()
        {
            try
            {
                // Replaces the root page with the Lernen page and passes no parameters. The
                // commands below do the same for their own pages.
                await Navigation.ChangeRootPage<LernenPage, LernenViewModel>(null);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task Pruefung()
        {
            try
            {
                await Navigation.ChangeRootPage<PruefungPage, PruefungViewModel>(null);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task Statistik()
        {
            try
            {
                await Navigation.ChangeRootPage<StatistikPage, StatistikViewModel>(null);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task Search()
        {
            try
            {
                // Opens the Fragesuche page as the new root.
                await Navigation.ChangeRootPage<FragesuchePage, FragesuchePageViewModel>(null);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task GoToEntdeckenPage()
        {
            try
            {
                // Opens the Entdecken page as the new root. A failure is shown as an
                // ExceptionPopup, and the current page stays in place.
                await Navigation.ChangeRootPage<EntdeckenPage, EntdeckenViewModel>(null);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
                {
                    { "Exception", ex }
                });
            }
        }
    }
}
