/*
 * Drives the question search page for one topic. OnFirstAppearing has to run first: it picks the
 * topic, reads the learning algorithm setting and collects the ids of the questions that pass the
 * topic filter. It then fills three foldable sections (wrong-answered, bookmarked and updated
 * questions), each keeping only the questions in that id set. CurrentThema, Lernalgorithmus and
 * FilterList are shared by every later method, and the commands throw NoThemaException while no
 * topic is set. A search narrows the filtered questions through a chain of FilterBy steps.
 * Selecting a question or starting a learn command builds an ILernsystemFunc from a list and hands
 * it to FragePage.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views
{
    public partial class FragesuchePageViewModel() : BaseViewModel()
    {
        /// <summary>
        /// Bound to the search input. SucheStarten writes the trimmed text back here, and
        /// TextChanged empties the results once the text turns blank.
        /// </summary>
        [ObservableProperty]
        public partial string SuchText { get; set; } = string.Empty;


        /// <summary>
        /// Selected item of the result list. OnNavigatedFrom resets it to null together with the
        /// three section selections.
        /// </summary>
        [ObservableProperty]
        public partial FrageItem GesuchteFrageSelected { get; set; }

        /// <summary>
        /// Holds the search results as Frage objects in SourceList. The ConvertFunction set in
        /// OnFirstAppearing turns each one into the FrageItem that is displayed.
        /// </summary>
        [ObservableProperty]
        public partial ViewBindingList<Frage, FrageItem> AllGesuchteFragen { get; set; } = new();

        /// <summary>
        /// True while SucheStarten runs. Its finally block sets it back to false on every early
        /// return and on every exception.
        /// </summary>
        [ObservableProperty]
        public partial bool IsSearching { get; set; }


        /// <summary>
        /// Header of the wrong-answered section. It stays null until OnFirstAppearing creates it,
        /// which is why OnReappearing and OpenHead check for null. Its IsUnfolded flag decides
        /// whether the list is shown.
        /// </summary>
        [ObservableProperty]
        public partial DropDownItem FalscheFragen { get; set; }

        [ObservableProperty]
        public partial FrageItem FalscheFrageSelected { get; set; }

        /// <summary>
        /// Wrong-answered questions, already restricted to FilterList. The bookmarked and updated
        /// lists below follow the same pattern.
        /// </summary>
        [ObservableProperty]
        public partial ViewBindingList<Frage, FrageItem> AllFalscheFragen { get; set; } = new();


        [ObservableProperty]
        public partial DropDownItem GemerkteFragen { get; set; }

        [ObservableProperty]
        public partial FrageItem GemerkteFrageSelected { get; set; }

        [ObservableProperty]
        public partial ViewBindingList<Frage, FrageItem> AllGemerkteFragen { get; set; } = new();


        [ObservableProperty]
        public partial DropDownItem UpdatedFragen { get; set; }

        [ObservableProperty]
        public partial FrageItem UpdatedFrageSelected { get; set; }

        [ObservableProperty]
        public partial ViewBindingList<Frage, FrageItem> AllUpdatedFragen { get; set; } = new();


        /// <summary>
        /// Set of obj_id values of the questions that IFrageFilterFunc.FilterFrageList returns for
        /// the current topic. Every section and the answer lookup in the search keep only ids found
        /// here. The set is empty before OnFirstAppearing, so nothing passes until then.
        /// </summary>
        protected HashSet<string> FilterList = [];

        /// <summary>
        /// Assigned only in OnFirstAppearing. Every other method treats null here as an error.
        /// </summary>
        protected Thema CurrentThema;
        /// <summary>
        /// Read from settings for CurrentThema and passed to the wrong-answer query. It is not what
        /// SelectGemerkteFrage uses.
        /// </summary>
        protected Lernalgorithmus Lernalgorithmus;

        /// <summary>
        /// The order of steps matters: the topic must be known before the setting and the filter
        /// can be read, and FilterList must be built before the sections are filled.
        /// </summary>
        public override async Task OnFirstAppearing()
        {
            try
            {
                // A "Thema" navigation parameter that is not null wins. Otherwise the account's
                // current topic is used. If that is null too, the ArgumentException goes to the
                // catch below and CurrentThema stays null.
                if (GetParameterValue<Thema>("Thema", out var parameterThema, true) && parameterThema is not null)
                {
                    CurrentThema = parameterThema;
                }
                else
                {
                    CurrentThema = await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");
                }

                Lernalgorithmus = await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, CurrentThema);

                var Fragen = await Service<IFrageFilterFunc>().FilterFrageList(CurrentThema);
                // Only the ids are kept, so membership checks in the Where clauses below are set
                // lookups.
                FilterList = [.. Fragen.Select(x => x.obj_id)];

                var Converter = Service<IBbCodeConverter>();

                IsSearching = false;

                // Conversion shared by all four lists. Nummer shows Org_id unless it is blank, in
                // which case Nr is used: Org_id "A-3" gives "A-3", while Org_id "" with Nr 12
                // gives "12". Text is the BBCode question text turned into plain text. Data keeps
                // the Frage so the selection commands can get it back.
                async Task<FrageItem> convertFunction(Frage x) => new()
                {
                    Nummer = string.IsNullOrWhiteSpace(x.Org_id) ? x.Nr.ToString() : x.Org_id,
                    Text = await Converter.ConvertBBCodeToText(x.Fragentext),
                    Data = x
                };

                AllGesuchteFragen.ConvertFunction = convertFunction;


                // The header first shows a count of 0 and is replaced by the real count once
                // SourceList is loaded. The other two sections repeat this.
                FalscheFragen = new()
                {
                    HeaderText = Translation("FragesuchePage_FalscheFragen", null, null, 0)
                };

                AllFalscheFragen.ConvertFunction = convertFunction;
                // The collection expression builds a new list that keeps only filtered ids. For
                // example, wrong answers with ids a, b and c against a FilterList of a and c keep
                // two questions, and the header then shows 2.
                AllFalscheFragen.SourceList = [.. (await Service<IFrageAccess>().GetWrongAnswerdFragen(CurrentThema, Lernalgorithmus))

                    .Where(x => FilterList.Contains(x.obj_id))];

                FalscheFragen.HeaderText = Translation("FragesuchePage_FalscheFragen", null, null, AllFalscheFragen.Count);


                GemerkteFragen = new()
                {
                    HeaderText = Translation("FragesuchePage_GemerkteFragen", null, null, 0)
                };

                AllGemerkteFragen.ConvertFunction = convertFunction;
                AllGemerkteFragen.SourceList = [.. (await Service<IFrageAccess>().GetGemerkteFragen(CurrentThema))

                    .Where(x => FilterList.Contains(x.obj_id))];

                GemerkteFragen.HeaderText = Translation("FragesuchePage_GemerkteFragen", null, null, AllGemerkteFragen.Count);


                UpdatedFragen = new()
                {
                    HeaderText = Translation("FragesuchePage_UpdatedFragen", null, null, 0)
                };

                AllUpdatedFragen.ConvertFunction = convertFunction;
                AllUpdatedFragen.SourceList = [.. (await Service<IFrageAccess>().GetAktualisierteFragen(CurrentThema))

                    .Where(x => FilterList.Contains(x.obj_id))];

                UpdatedFragen.HeaderText = Translation("FragesuchePage_UpdatedFragen", null, null, AllUpdatedFragen.Count);
            }
            catch (Exception e)
            {
                // Any failure ends up here. The sections are created one after another, so a
                // failure partway through leaves the later DropDownItem properties null.
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }

        /// <summary>
        /// Reloads the three sections with the same FilterList each time the page shows again,
        /// updates their header counts, and calls ShowList again for unfolded sections only.
        /// </summary>
        public override async Task OnReappearing()
        {
            try
            {
                // A failed first load leaves no topic, and nothing can be reloaded without one.
                if (CurrentThema == null)
                    throw new NoThemaException();

                // The wrong-answer list is reloaded even if its header is null. The other two
                // lists are reloaded only when their header exists.
                AllFalscheFragen.SourceList = [.. (await Service<IFrageAccess>().GetWrongAnswerdFragen(CurrentThema, Lernalgorithmus))

                    .Where(x => FilterList.Contains(x.obj_id))];

                if (FalscheFragen is not null)
                {
                    FalscheFragen.HeaderText = Translation("FragesuchePage_FalscheFragen", null, null, AllFalscheFragen.Count);

                    // A folded section gets only its new SourceList and count. Its list is rebuilt
                    // the next time OpenHead unfolds it.
                    if (FalscheFragen.IsUnfolded)
                        AllFalscheFragen.ShowList();
                }



                if (GemerkteFragen is not null)
                {
                    AllGemerkteFragen.SourceList = [.. (await Service<IFrageAccess>().GetGemerkteFragen(CurrentThema))

                        .Where(x => FilterList.Contains(x.obj_id))];

                    GemerkteFragen.HeaderText = Translation("FragesuchePage_GemerkteFragen", null, null, AllGemerkteFragen.Count);

                    if (GemerkteFragen.IsUnfolded)
                        AllGemerkteFragen.ShowList();
                }



                if (UpdatedFragen is not null)
                {
                    AllUpdatedFragen.SourceList = [.. (await Service<IFrageAccess>().GetAktualisierteFragen(CurrentThema))

                        .Where(x => FilterList.Contains(x.obj_id))];

                    UpdatedFragen.HeaderText = Translation("FragesuchePage_UpdatedFragen", null, null, AllUpdatedFragen.Count);

                    if (UpdatedFragen.IsUnfolded)
                        AllUpdatedFragen.ShowList();
                }
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }

        /// <summary>
        /// Resets every selection when the page is left.
        /// </summary>
        public override async Task OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            try
            {
                GesuchteFrageSelected = null;
                FalscheFrageSelected = null;
                GemerkteFrageSelected = null;
                UpdatedFrageSelected = null;
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }


        /// <summary>
        /// Keeps at most one section unfolded. Tapping a folded header unfolds that section and
        /// folds the others. Tapping an unfolded header fails the first condition, so the else
        /// branch folds it. Example: the wrong-answered section is open and the bookmarked header
        /// is tapped. The wrong-answered section is cleared and folded, the bookmarked section is
        /// unfolded and shown, and the updated section stays folded.
        /// </summary>
        [RelayCommand]
        public async Task OpenHead(DropDownItem current)
        {
            try
            {
                // A null argument is reported through Helper.Context.ReportException and then
                // ignored.
                if (current is null)
                {
                    await Helper.Context.ReportException(new Exception($"{nameof(current)} is null"), true);
                    return;
                }

                if (current == FalscheFragen && !current.IsUnfolded)
                {
                    // The displayed list is emptied before ShowList fills it again from
                    // SourceList.
                    AllFalscheFragen.Clear();
                    FalscheFragen.IsUnfolded = true;

                    AllFalscheFragen.ShowList();
                }
                else if (FalscheFragen is not null)
                {
                    // Also runs when current is another header, or when this section was already
                    // unfolded.
                    AllFalscheFragen.Clear();
                    FalscheFragen.IsUnfolded = false;
                }



                if (current == GemerkteFragen && !current.IsUnfolded)
                {
                    AllGemerkteFragen.Clear();
                    GemerkteFragen.IsUnfolded = true;

                    AllGemerkteFragen.ShowList();
                }
                else if (GemerkteFragen is not null)
                {
                    AllGemerkteFragen.Clear();
                    GemerkteFragen.IsUnfolded = false;
                }



                if (current == UpdatedFragen && !current.IsUnfolded)
                {
                    AllUpdatedFragen.Clear();
                    UpdatedFragen.IsUnfolded = true;

                    AllUpdatedFragen.ShowList();
                }
                else if (UpdatedFragen is not null)
                {
                    AllUpdatedFragen.Clear();
                    UpdatedFragen.IsUnfolded = false;
                }
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }


        [RelayCommand]
        public async Task TextChanged()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SuchText))
                {
                    AllGesuchteFragen.Clear();
                    AllGesuchteFragen.SourceList = [];
                }
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }

        [RelayCommand]
        public async Task SucheStarten()
        {
            try
            {
                // Set before the topic check so that the finally block also covers that failure.
                IsSearching = true;
                if(CurrentThema == null)
                    throw new NoThemaException();

                // The trimmed text is written back to the bound property. Input made only of
                // whitespace becomes empty and returns after the results are cleared.
                SuchText = SuchText.Trim();

                AllGesuchteFragen.Clear();
                AllGesuchteFragen.SourceList = [];

                if (string.IsNullOrWhiteSpace(SuchText))
                    return;

                // These exact texts, compared after trimming and with case mattering, open other
                // pages instead of searching.
                if (SuchText == "dev_page")
                {
                    await Navigation.GoTo<DebugPage, DebugViewModel>();
                    return;
                }

                if(SuchText == "support_page")
                {
                    await Navigation.GoTo<SupportPage, SupportViewModel>();
                    return;
                }

                var fragesuche = Service<IFragesucheFunc>();

                var antworten = await Service<IAntwortAccess>().GetFragenAntworten(CurrentThema);

                // Answers outside FilterList are dropped, and the rest are grouped by frage_id.
                // Lookups with a question's obj_id then give that question's answers for the
                // answer-text predicates.
                var antwortenDictionary = antworten.Where(x => FilterList.Contains(x.frage_id)).SplitListByEquality(x => x.frage_id);

                await Service<IAccountFunc>().IsThemaBought(CurrentThema);

                // The search starts from the text as processed by IValidationFunc.Fragesuche and
                // from a freshly fetched filtered question list.
                FrageSuche suche = new()
                {
                    SearchText = Service<IValidationFunc>().Fragesuche(SuchText),
                    FrageListe = await Service<IFrageFilterFunc>().FilterFrageList(CurrentThema)
                };

                // Each FilterBy call pairs a regex for one kind of term with a predicate and
                // returns a FrageSuche that the next call narrows further. The steps run in this
                // order: type, number, Org_id, question text, answer text, and finally the
                // overload without a regex.
                suche = fragesuche.FilterBy(suche, FragesucheFunc.QuestionTypeRegex(),
                    (item, text) =>
                    {
                        return item.Fragentyp == fragesuche.GetFragenTyp(text);
                    });

                // The number is compared as text, so Nr 123 matches "12" as well as "23".
                suche = fragesuche.FilterBy(suche, FragesucheFunc.QuestionNumberRegex(),
                    (item, text) =>
                    {
                        return item.Nr.ToString().Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                        (item.Nr == 0 && item.Nr.ToString().Contains(text, StringComparison.CurrentCultureIgnoreCase));
                    });

                // Falls back to Nr when Org_id is blank, the same rule Nummer follows. For
                // example, Org_id "" with Nr 7 matches "7".
                suche = fragesuche.FilterBy(suche, FragesucheFunc.QuestionOrgIdRegex(),
                    (item, text) =>
                    {
                        return item.Org_id.Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                        (string.IsNullOrWhiteSpace(item.Org_id) && item.Nr.ToString().Contains(text, StringComparison.CurrentCultureIgnoreCase));
                    });

                suche = fragesuche.FilterBy(suche, FragesucheFunc.QuestionTextRegex(),
                    (item, text) =>
                    {
                        return item.Fragentext.Contains(text, StringComparison.CurrentCultureIgnoreCase);
                    });

                // Matches a question if any of its answers contains the text.
                suche = fragesuche.FilterBy(suche, FragesucheFunc.QuestionAnswerTextRegex(),
                    (item, text) =>
                    {
                        return antwortenDictionary[item.obj_id].Any(x => x.Antworttext.Contains(text, StringComparison.CurrentCultureIgnoreCase));
                    });

                // The overload without a regex uses a predicate that accepts a match in Org_id,
                // Nr, question text or any answer text.
                suche = fragesuche.FilterBy(suche,
                    (item, text) =>
                    {
                        return item.Org_id.Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                        item.Nr.ToString().Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                        item.Fragentext.Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                        antwortenDictionary[item.obj_id].Any(x => x.Antworttext.Contains(text, StringComparison.CurrentCultureIgnoreCase));
                    });

                // With no hits a message popup appears, and the list stays empty from the clearing
                // above.
                if (!suche.FrageListe.Any())
                {
                    await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                    {
                        { nameof(MessagePopupViewModel.Headline), Translation("FragesuchePage_Headline_NoSearchResult") },
                        { nameof(MessagePopupViewModel.Message), Translation("FragesuchePage_Message_NoSearchResult") },
                    });
                    return;
                }

                // Copies the remaining questions into the list before they are displayed.
                AllGesuchteFragen.SourceList = [.. suche.FrageListe];

                AllGesuchteFragen.ShowList(-1, 100);
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
            finally
            {
                IsSearching = false;
            }
        }


        [RelayCommand]
        public async Task SelectGesuchteFrage(object obj)
        {
            // The whole result list becomes the learning list, with the tapped question appended
            // by SelectedFrage.
            await SelectedFrage(obj, AllGesuchteFragen.SourceList);
        }

        [RelayCommand]
        public async Task SelectFalscheFrage(object obj)
        {
            await SelectedFrage(obj, AllFalscheFragen.SourceList);
        }

        [RelayCommand]
        public async Task SelectGemerkteFrage(object obj)
        {
            // Only the bookmarked section passes Lernalgorithmus.Marks. The other sections leave
            // the parameter at null.
            await SelectedFrage(obj, AllGemerkteFragen.SourceList, Lernalgorithmus.Marks);   
        }

        [RelayCommand]
        public async Task SelectAktualisierteFrage(object obj)
        {
            await SelectedFrage(obj, AllUpdatedFragen.SourceList);
        }

        /// <summary>
        /// Builds a learning system from the section's list plus the tapped question. It then opens
        /// FragePage and passes the tapped question's obj_id as GoToFrage and the configured
        /// ILernsystemFunc instance as a parameter.
        /// </summary>
        public async Task SelectedFrage(object obj, IEnumerable<Frage> list, Lernalgorithmus? lernalgorithmus = null)
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                // Anything that is not a FrageItem, or a FrageItem without Data, is ignored
                // without a message.
                if (obj is not FrageItem frage || frage.Data is null)
                    return;

                var lernsystem = Service<ILernsystemFunc>();

                await lernsystem.CreateLernsystem(lernalgorithmus);

                // Append works on a new sequence, so the section's SourceList is not changed. The
                // array ends with the tapped question.
                await lernsystem.AddFrageListe(CurrentThema, [.. list.Append(frage.Data)]);

                await Navigation.GoTo<FragePage, FrageViewModel>(true, new()
                {
                    { nameof(FrageViewModel.Headline), Translation("FrageListePage_SelectedHeadline") },
                    { "GoToFrage", frage.Data.obj_id },
                    { "ILernsystemFunc", lernsystem },
                });
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }


        [RelayCommand]
        public async Task GesuchteFragenLernen()
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                if (AllGesuchteFragen.SourceList.Count == 0)
                    return;

                var lernsystem = Service<ILernsystemFunc>();

                await lernsystem.CreateLernsystem();

                await lernsystem.AddFrageListe(CurrentThema, AllGesuchteFragen.SourceList.ToArray());

                await Navigation.GoTo<FragePage, FrageViewModel>(true, new()
                {
                    { nameof(FrageViewModel.Headline), Translation("FrageListePage_GesuchteFragenHeadline") },
                    { "ILernsystemFunc", lernsystem },
                });
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }

        [RelayCommand]
        public async Task FalscheFragenLernen()
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                if (AllFalscheFragen.SourceList.Count == 0)
                    return;

                var lernsystem = Service<ILernsystemFunc>();

                await lernsystem.CreateLernsystem();

                await lernsystem.AddFrageListe(CurrentThema, AllFalscheFragen.SourceList.ToArray());

                await Navigation.GoTo<FragePage, FrageViewModel>(true, new()
                {
                    { nameof(FrageViewModel.Headline), Translation("FrageListePage_WrongHeadline") },
                    { "ILernsystemFunc", lernsystem },
                });
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }


        [RelayCommand]
        public async Task GemerkteFragenLernen()
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                if (AllGemerkteFragen.SourceList.Count == 0)
                    return;

                var lernsystem = Service<ILernsystemFunc>();

                await lernsystem.CreateLernsystem();

                await lernsystem.AddFrageListe(CurrentThema, AllGemerkteFragen.SourceList.ToArray());

                await Navigation.GoTo<FragePage, FrageViewModel>(true, new()
                {
                    { nameof(FrageViewModel.Headline), Translation("FrageListePage_GemerkteFragenHeadline") },
                    { "ILernsystemFunc", lernsystem },
                });
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }

        [RelayCommand]
        public async Task GemerkteFragenReset()
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                if (AllGemerkteFragen.SourceList.Count == 0)
                    return;

                bool? result = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { nameof(MessagePopupViewModel.Headline), Translation("InfoPopup_Hinweis") },
                    { nameof(MessagePopupViewModel.Message), Translation("FragesuchePage_GemerkteFragePopupMessage") },
                    { nameof(MessagePopupViewModel.TwoButton), true },
                }) as bool?;

                if (result == true)
                {
                    // The reset receives the current UTC time.
                    await Service<IAccountFunc>().ResetGemerkteFragen(CurrentThema, DateTime.UtcNow);

                    if (GemerkteFragen is not null)
                        GemerkteFragen.HeaderText = Translation("FragesuchePage_GemerkteFragen", null, null, 0);

                    // The displayed list is emptied in place, so that the section shows nothing
                    // after the reset and keeps its ConvertFunction for new bookmarks.
                    AllGemerkteFragen.SourceList = [];
                    AllGemerkteFragen.Clear();
                }
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }


        [RelayCommand]
        public async Task UpdatedFragenLernen()
        {
            try
            {
                if (CurrentThema == null)
                    throw new NoThemaException();

                if (AllUpdatedFragen.SourceList.Count == 0)
                    return;

                var lernsystem = Service<ILernsystemFunc>();

                await lernsystem.CreateLernsystem();

                await lernsystem.AddFrageListe(CurrentThema, AllUpdatedFragen.SourceList.ToArray());

                await Navigation.GoTo<FragePage, FrageViewModel>(true, new()
                {
                    { nameof(FrageViewModel.Headline), Translation("FrageListePage_UpdatedFragenHeadline") },
                    { "ILernsystemFunc", lernsystem },
                });
            }
            catch (Exception e)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", e }
                });
            }
        }
    }
}
