/*
 * Builds the chapter overview of one learning corpus and starts learning sessions from it.
 * OnFirstAppearing resolves the corpus, loads its chapters, subchapters and chapterless questions
 * with their question counts and score sums, and fills KapitelList with every item while
 * DisplayedKapitelList shows only top-level ones. SelectThema expands a chapter by inserting its
 * subchapter items from KapitelList right after it, and collapses them again on the next
 * selection. Chosen items lead to ChoseThema, which creates a learning system, adds the matching
 * content and passes it to FragePage. Locked items are routed to BuyThema, which unlocks every
 * item after a successful purchase.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Extentions;
using Lernplattform.Maui.Services;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views
{
    /// <summary>
    /// ViewModel of <see cref="LernenPage"/>.
    /// </summary>
    public partial class LernenViewModel :
        BaseViewModel
    {
        // Contains the localized string of the number of questions in the current corpus.
        [ObservableProperty] public string questionCountText = string.Empty;

        // Enables or disables interaction with all controls on the user interface.
        [ObservableProperty] public bool isLoading = false;

        // Represents the learning progress sum of all data elements of the current corpus. 
        [ObservableProperty] public int questionProgress = 0;

        // The themes of the selected corpus.
        [ObservableProperty]
        [NotNull]
        public ObservableCollection<KapitelItem>? displayedKapitelList = new();

        // Allows moving the visible background image downwards.
        [ObservableProperty] 
        [NotNull] 
        public RelayCommand<int>? scrollBackground;

        // Represents whether the current corpus contains only individual questions.
        [ObservableProperty] public bool fragenOnly = false;

        // The list of individual questions of the current corpus or empty if they don't exists.
        [ObservableProperty]
        [NotNull]
        public ObservableCollection<KapitelItem>? fragenList = new();

        // The chapters of the selected corpus.
        protected List<KapitelItem> KapitelList = new();

        // The current ongoing learning corpus.
        protected Thema CurrentThema;

        // The current learning algorithm.
        protected Lernalgorithmus CurrentLernalgorythmus;

        /// <inheritdoc/>
        public override async Task OnFirstAppearing()
        {
            // Set before the try so that the finally below always clears it, even when loading
            // fails or the error popup is shown.
            IsLoading = true;
            try
            {
                // The Thema parameter is used only when it is present and not null; otherwise the
                // account's current corpus is loaded, and a missing one throws into the catch
                // below so the page stays empty and an error popup appears.
                try
                {
                    // Use the passed corpus or the current one of the account
                    CurrentThema = GetParameterValue<Thema>(nameof(Thema), out var thema, true) && thema is not null
                        ? thema
                        : await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");
                    // The background image is loaded without awaiting, so the chapter list is
                    // built while the image is still loading.
                    _ = Task.Run(() => LoadBackgroundImage(CurrentThema));

                    // The chosen learning algorithm decides how the score sums below are
                    // calculated, so it must be read before any chapter is processed.
                    CurrentLernalgorythmus = await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, CurrentThema);
                    IContentFunc contentFunc = Service<IContentFunc>();
                    IScoreFunc scoreFunc = Service<IScoreFunc>();
                    // One purchase check serves every item: a bought corpus makes all chapters,
                    // subchapters and questions available.
                    bool isBought = await Service<IAccountFunc>().IsThemaBought(CurrentThema);
                    // Totals over all chapters and chapterless questions, turned into
                    // QuestionProgress and QuestionCountText at the end.
                    int questionCount = 0;
                    double scoreSum = 0d;

                    // Add chapters
                    IEnumerable<Kapitel> kapitelList = await Service<IKapitelFilterFunc>().FilterKapitelList(CurrentThema, null, false);
                    // Ordering by Nr fixes the display order and is also the order in which
                    // subchapter items are later inserted below their chapter.
                    foreach (Kapitel kapitel in kapitelList.OrderBy(x => x.Nr))
                    {
                        int frageAnzahl = await Service<IContentFunc>().GetFrageAnzahl(kapitel);
                        double score = await scoreFunc.GetScoreSum(kapitel, CurrentLernalgorythmus);
                        questionCount += frageAnzahl;
                        scoreSum += score;
                        // Progress is the score scaled to a percentage of the question count, e.g.
                        // 20 questions with score 5 gives 100 / 20 * 5 = 25; Convert.ToInt32
                        // rounds halves to even, so 12.5 becomes 12. Chapters without questions
                        // show 0 instead of dividing by zero.
                        KapitelList.Add(new KapitelItem
                        {
                            ViewId = kapitel.obj_id,
                            Nummer = kapitel.Nr.ToString(),
                            Name = kapitel.Bezeichnung,
                            Progress = frageAnzahl != 0 ? Convert.ToInt32(100d / frageAnzahl * score) : 0,
                            ProgressDescription = Translation("LernenPage_QuestionCount", null, null, frageAnzahl),
                            Type = kapitel.IsMitUnterkapiteln ? ThemaType.HasSubThema : ThemaType.NormalThema,
                            IsAvailable = isBought || kapitel.IsProbekapitel,
                            Data = kapitel
                        });
                    }

                    // Add subchapters
                    IEnumerable<Unterkapitel> unterkapitelList = await Service<IKapitelFilterFunc>().FilterUnterkapitelList(CurrentThema, null, false);
                    // Subchapters are handled after all chapters so each can find its parent item
                    // in KapitelList by the parent's object id.
                    foreach (Unterkapitel unterkapitel in unterkapitelList.ToList().OrderBy(x => x.Nr))
                    {
                        // A subchapter whose parent chapter was filtered out or is missing is
                        // reported and skipped instead of failing the whole load.
                        KapitelItem? kapitelItem = KapitelList?.FirstOrDefault(x => x.ViewId == unterkapitel.Kapitel_id);
                        if (kapitelItem is null)
                        {
                            await Context.ReportException(new Exception("kapitelItem not found by ViewId"), true);
                            continue;
                        }

                        // A trial subchapter also unlocks its parent chapter, so the parent stays
                        // reachable even when the corpus is not bought.
                        kapitelItem.IsAvailable = unterkapitel.IsProbekapitel || kapitelItem.IsAvailable;
                        int frageAnzahl = await contentFunc.GetFrageAnzahl(unterkapitel);
                        double score = await scoreFunc.GetScoreSum(unterkapitel, CurrentLernalgorythmus);
                        // The ViewId suffix links the item to its parent: SelectThema finds
                        // subchapters by searching for the parent id plus "-subKapitel". Nummer
                        // combines both numbers, e.g. chapter 3 and subchapter 2 give "3.2".
                        // Availability also inherits the parent's state as updated just above.
                        KapitelList?.Add(new KapitelItem
                        {
                            ViewId = unterkapitel.Kapitel_id + "-subKapitel",
                            Nummer = kapitelItem.Nummer + "." + unterkapitel.Nr.ToString(),
                            Name = unterkapitel.Bezeichnung,
                            Progress = frageAnzahl != 0 ? Convert.ToInt32(100d / frageAnzahl * score) : 0,
                            ProgressDescription = Translation("LernenPage_QuestionCount", null, null, frageAnzahl),
                            Type = ThemaType.IsSubThema,
                            IsAvailable = isBought || unterkapitel.IsProbekapitel
                                || (KapitelList.FirstOrDefault(y => y.ViewId == unterkapitel.Kapitel_id)?.IsAvailable ?? false),
                            Data = unterkapitel
                        });
                    }

                    // Add individual questions without chapter
                    List<Frage> fragenNoKapitel = await contentFunc.GetFrageNoKapitel(CurrentThema);
                    // The converter turns the BBCode question text into plain text used as the
                    // item name.
                    IBbCodeConverter bbCodeConverter = Service<IBbCodeConverter>();
                    // Chapterless questions are listed as items only when the corpus has no
                    // chapters at all; otherwise they count only towards the overall totals below.
                    if (KapitelList?.Count == 0)
                    {
                        FragenOnly = true;
                        FragenList = new();
                        foreach (Frage frage in fragenNoKapitel.OrderBy(x => x.Nr))
                        {
                            FragenList.Add(new KapitelItem
                            {
                                ViewId = frage.obj_id,
                                Nummer = frage.Nr.ToString(),
                                Name = await bbCodeConverter.ConvertBBCodeToText(frage.Fragentext, null),
                                Type = ThemaType.NormalThema,
                                IsAvailable = isBought,
                                Data = frage
                            });
                        }
                    }

                    // Subchapter items are held back here and appear only when SelectThema expands
                    // their chapter.
                    if (KapitelList != null)
                        DisplayedKapitelList = new(KapitelList.Where(x => x.Type != ThemaType.IsSubThema));

                    // Chapterless questions are added to the totals in both cases, so the overall
                    // progress covers the whole corpus, e.g. 40 questions with a score sum of 10
                    // give 25.
                    questionCount += fragenNoKapitel.Count;
                    scoreSum += await scoreFunc.GetScoreSumNoKapitel(CurrentThema, CurrentLernalgorythmus);
                    QuestionProgress = questionCount != 0 ? Convert.ToInt32(100d / questionCount * scoreSum) : 0;
                    QuestionCountText = Translation("LernenPage_QuestionCount", null, null, questionCount);
                }
                catch (Exception ex)
                {
                    // Any failure during loading is shown to the user as an exception popup
                    // instead of being rethrown.
                    await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                        new Dictionary<string, object> { { "Exception", ex } });
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <inheritdoc/>
        public override Task OnReappearing()
        {
            // A full reload on every return refreshes counts and progress; it expects KapitelList
            // to have been replaced by OnNavigatedFrom, because the load only appends to it.
            return OnFirstAppearing();
        }

        /// <inheritdoc/>
        public override async Task OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            try
            {
                // Selection is cleared on every item, including subchapter items not currently
                // displayed, before both lists are replaced so the next load starts empty.
                for (int i = 0; i < KapitelList.Count; i++)
                {
                    KapitelList[i].IsSelected = false;
                }
                KapitelList = new();
                DisplayedKapitelList = new();
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        # region Commands

        /// <summary>
        /// Opens the page showing actual questions and answers.
        /// </summary>
        [RelayCommand]
        public async Task GoToFragePage()
        {
            try
            {
                // Without a corpus no learning system can be built, so this raises an error that
                // ends in the popup below.
                if (CurrentThema is null) throw new NoThemaException();
                ILernsystemFunc lernsystem = Service<ILernsystemFunc>();
                // The learning system must be created before content is added; the same instance
                // is then handed to FragePage under the interface name as key.
                await lernsystem.CreateLernsystem();
                await lernsystem.AddThema(CurrentThema);
                await Navigation.GoTo<FragePage, FrageViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "Headline", CurrentThema.Bezeichnung },
                        { nameof(ILernsystemFunc), lernsystem}
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Opens a new page and starts a corpus containing all marked questions of the selected corpus.
        /// </summary>
        [RelayCommand]
        public async Task GoToFragesuche()
        {
            try
            {
                if (CurrentThema is null) throw new NoThemaException();
                // Only the questions the user marked in this corpus are gathered for the session.
                var frageListe = await Service<IFrageAccess>().GetGemerkteFragen(CurrentThema);
                // With no marked questions a message naming the corpus is shown and no page is
                // opened.
                if (frageListe.Count == 0)
                {
                    await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                        new Dictionary<string, object>
                        {
                            { "Headline", Translation("LernenPage_NoMarkedQuestionsHeader") },
                            { "Message", Translation("LernenPage_NoMarkedQuestionsText", null, null, CurrentThema.Bezeichnung) },
                        });
                    return;
                }
                ILernsystemFunc lernsystem = Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem();
                // The session is filled with just the marked questions instead of the whole
                // corpus.
                await lernsystem.AddFrageListe(CurrentThema, frageListe);
                await Navigation.GoTo<FragePage, FrageViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "Headline", Translation("FrageListePage_GemerkteFragenHeadline") },
                        { nameof(ILernsystemFunc), lernsystem}
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Fills the <see cref="DisplayedKapitelList"/> with relevant themes from clicked item.
        /// </summary>
        /// <param name="item">Must by a <see cref="KapitelItem"/> of one of the visible items.</param>
        [RelayCommand]
        public async Task SelectThema(object item)
        {
            try
            {
                // Calls without a usable item or list are silently ignored.
                if (DisplayedKapitelList is null) return;
                if (item is not KapitelItem themaItem) return;

                // Item is an individual question
                if (themaItem.Data is Frage frage)
                {
                    // Chapterless questions have no subitems or selection state, so they open
                    // directly at that question.
                    await ChoseThema(themaItem);
                    return;
                }

                // Item is subThema and locked
                if (themaItem.Type == ThemaType.IsSubThema && !themaItem.IsAvailable)
                {
                    // A locked subchapter is briefly marked as selected and the purchase starts;
                    // BuyThema deselects selected subchapters again when it ends.
                    int index = DisplayedKapitelList.IndexOf(themaItem);
                    await DisplayedKapitelList.RefreshItemProperty(index, x => x.IsSelected, !themaItem.IsSelected);
                    await BuyThema();
                    return;
                }

                // Select and mark ItemView
                for (int i = 0; i < DisplayedKapitelList.Count; i++)
                {
                    // Items are compared by their Data object, so the tapped item is toggled
                    // before the removal check below and survives even when it is a subchapter.
                    KapitelItem item2 = DisplayedKapitelList[i];
                    if (item2.Data == themaItem.Data)
                    {
                        await DisplayedKapitelList.RefreshItemProperty(i, x => x.IsSelected, !themaItem.IsSelected);
                        continue;
                    }

                    // Remove added subThemas when selecting another
                    if (item2.Type == ThemaType.IsSubThema)
                    {
                        // Decrementing i after the removal keeps the loop from skipping the item
                        // that moves into the freed position.
                        DisplayedKapitelList.RemoveAt(i--);
                        continue;
                    }

                    // Deselect other UI items
                    if (item2.IsSelected)
                    {
                        await DisplayedKapitelList.RefreshItemProperty(i, x => x.IsSelected, false);
                    }
                }

                // Add subThemas
                if (themaItem.Type == ThemaType.HasSubThema)
                {
                    // All subchapter items were removed by the loop above, so they come back only
                    // when the chapter is selected now; selecting it again leaves it collapsed.
                    if (themaItem.IsSelected)
                    {
                        int index = DisplayedKapitelList.IndexOf(themaItem);
                        // The offset grows with the chapter's position, e.g. index 2 passes (2 +
                        // 1) * 60 = 180.
                        ScrollBackground?.Execute((index + 1) * 60);

                        // Subchapters are inserted one after another directly below the chapter,
                        // keeping their order from KapitelList.
                        foreach (var subKapitel in KapitelList)
                        {
                            if (subKapitel.ViewId.Contains(themaItem.ViewId + "-subKapitel"))
                                DisplayedKapitelList.Insert(++index, subKapitel);
                        }
                    }
                }
                else
                {
                    // Plain chapters and available subchapters open the question page right away.
                    await ChoseThema(themaItem);
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Opens the page showing actual questions and answers.
        /// </summary>
        /// <param name="item">Must be a <see cref="KapitelItem"/> </param>
        [RelayCommand]
        public async Task ChoseThema(object item)
        {
            try
            {
                // A missing corpus raises an error that is shown as an exception popup.
                if (CurrentThema is null) throw new NoThemaException();
                if (item is not KapitelItem themaItem) return;

                // Kapitel is locked 
                if (!themaItem.IsAvailable)
                {
                    // Locked items start the purchase instead of a session.
                    await BuyThema();
                    return;
                }

                // GoToFrage stays empty for chapters and subchapters; only a single question fills
                // it.
                string headline = string.Empty;
                string goToFrage = string.Empty;
                ILernsystemFunc lernsystem = Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem();

                // The session content depends on the item's Data: a chapter or subchapter adds
                // only that part, while a question adds the whole corpus.
                if (themaItem.Data is Kapitel kapitel)
                {
                    headline = kapitel.Bezeichnung;
                    await lernsystem.AddKapitel(CurrentThema, kapitel);
                }
                else if (themaItem.Data is Unterkapitel unterkapitel)
                {
                    headline = unterkapitel.Bezeichnung;
                    await lernsystem.AddUnterkapitel(CurrentThema, unterkapitel);
                }
                else if (themaItem.Data is Frage frage)
                {
                    headline = CurrentThema.Bezeichnung;
                    // The question's id is passed so FragePage can jump to that question inside
                    // the corpus session.
                    goToFrage = frage.obj_id;
                    await lernsystem.AddThema(CurrentThema);
                }
                else
                    throw new Exception("Selected item is not from type kapitel or unterkapitel");

                await Navigation.GoTo<FragePage, FrageViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "Headline", headline },
                        { "GoToFrage", goToFrage },
                        { nameof(ILernsystemFunc), lernsystem }
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Opens a new page containing a comprehensive overview of all questions from a theme or chapter. 
        /// </summary>
        /// <param name="item">Must be a <see cref="KapitelItem"/> for a chapter or null for the whole theme.</param>
        [RelayCommand]
        public async Task GoToFrageuebersicht(object item)
        {
            try
            {
                if (CurrentThema is null) throw new NoThemaException();
                object data;
                // An item without Data falls back to the whole corpus.
                if (item is KapitelItem kapitelItem && kapitelItem.Data != null)
                    data = kapitelItem.Data;
                else
                    data = CurrentThema;
                // The headline depends only on whether a KapitelItem was passed, not on which data
                // was chosen.
                var headline = item is KapitelItem ? Translation("FrageListePage_KapitelHeadline") : Translation("FrageListePage_ThemaHeadline");
                // The data is passed under its runtime type name, e.g. "Kapitel", "Unterkapitel"
                // or "Thema", so the list page can tell which level to show.
                await Navigation.GoTo<FrageListePage, FrageListeViewModel>(true, 
                    new Dictionary<string, object>
                    {
                        { "Headline" , headline },
                        { data.GetType().Name, data},
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Initiates the purchase of the current corpus and unlocks themes after purchase was successful.
        /// </summary>
        [RelayCommand]
        public async Task BuyThema()
        {
            try
            {
                if (CurrentThema is null) throw new NoThemaException();
                // The purchase is tied to the current corpus; the result decides whether items get
                // unlocked.
                bool purchased = await Service<IStoreFunc>().PurchaseInAppItem(CurrentThema);
                if (!purchased)
                {
                    // After a cancelled or failed purchase the selection flags are cleared on the
                    // model items only, without refreshing the displayed views.
                    for (int i = 0; i < KapitelList.Count; i++)
                    {
                        KapitelList[i].IsSelected = false;
                    }
                }
                else
                {
                    // A successful purchase unlocks every item, including subchapters not
                    // currently displayed.
                    for (int i = 0; i < KapitelList.Count; i++)
                    {
                        KapitelList[i].IsAvailable = true;
                    }
                    // The displayed list is updated as well, since it can hold items that are also
                    // in KapitelList.
                    for (int i = 0; i < DisplayedKapitelList.Count; i++)
                    {
                        DisplayedKapitelList[i].IsAvailable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
            finally
            {
                // Deselect selected subThemas
                for (int i = 0; i < DisplayedKapitelList.Count; i++)
                {
                    // Runs after success, failure or an exception, so a subchapter marked as
                    // selected before the purchase is always shown unselected again.
                    if (DisplayedKapitelList[i].IsSelected && DisplayedKapitelList[i].Type == ThemaType.IsSubThema)
                        await DisplayedKapitelList.RefreshItemProperty(i, x => x.IsSelected, false);
                }
            }
        }

        #endregion Commands
    }
}
