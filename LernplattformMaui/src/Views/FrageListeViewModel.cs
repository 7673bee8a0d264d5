/*
 * Builds a question list for a page. On first appearance it reads navigation parameters, takes a
 * passed list of question/score pairs or loads one for a Thema, Kapitel or Unterkapitel, converts
 * each question's BBCode text to plain text and derives a learning status from its score.
 * Selecting an item opens a popup with that question's learning state, and errors in either path
 * go to an exception popup instead of propagating.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views {
    public partial class FrageListeViewModel : BaseViewModel {

        #region Lifecycle

        /// <summary>
        /// Headline, FrageList and the status mapping are all set here. Any failure leaves
        /// FrageList as it was, but a Headline that was already assigned stays.
        /// </summary>
        public override async Task OnFirstAppearing() {
            try {
                if (GetParameterValue("Headline", out string? tmpHeadline, true) && tmpHeadline != null) {
                    Headline = tmpHeadline;
                }
                else {
                    Headline = "Fragen";
                }

                // The result is discarded because a passed list is detected later through tmpList
                // still being null. A passed List therefore takes precedence over every lookup
                // below.
                _ = GetParameterValue("List", out IEnumerable<(Frage, Lernplattform.Database.FrageScore)> tmpList, true);

                // Only the Kapitel and Unterkapitel lookups receive selectedThema, and it is
                // passed along even when the parameter was absent.
                _ = GetParameterValue("SelectedThema", out Thema selectedThema, true);
                // The lookups are checked in the order Thema, Kapitel, Unterkapitel, and each runs
                // only while tmpList is null. If both Thema and Kapitel are passed, only the Thema
                // list is loaded.
                if (GetParameterValue("Thema", out Thema thema, true) && thema != null && tmpList == null) {
                    tmpList = await Service<IScoreFunc>().GetFrageAndFrageScore(thema);
                }
                if (GetParameterValue("Kapitel", out Kapitel kapitel, true) && kapitel != null && tmpList == null) {
                    tmpList = await Service<IScoreFunc>().GetFrageAndFrageScore(kapitel, selectedThema);
                }
                if (GetParameterValue("Unterkapitel", out Unterkapitel unterkapitel, true) && unterkapitel != null && tmpList == null) {
                    tmpList = await Service<IScoreFunc>().GetFrageAndFrageScore(unterkapitel, selectedThema);
                }
                // This exception is caught below and shown in the popup, so the page remains with
                // an empty list.
                if (tmpList == null) {
                    throw new Exception("Kein Thema, Kapitel oder Unterkapitel übergeben");
                }

                // Task.WhenAll keeps input order. Nummer falls back to Nr when Org_id is blank.
                // Status: no score is NeedsRepeated, FollowUpDate 0 is New, CorrectInRow 0 is
                // Wrong, Score from 0.98 (right, as in the statistics; three right answers give
                // 0.999…) is Correct, otherwise NeedsRepeated.
                IBbCodeConverter converter = Service<IBbCodeConverter>();

                // Start all conversions simultaneously
                var frageList = await Task.WhenAll(tmpList.Select(async x => new FrageItem {
                    Nummer = string.IsNullOrWhiteSpace(x.Item1.Org_id) ? x.Item1.Nr.ToString() : x.Item1.Org_id,
                    Text = await converter.ConvertBBCodeToText(x.Item1.Fragentext),
                    Status = x.Item2 != null
                        ? (x.Item2.FollowUpDate != 0
                            ? (x.Item2.CorrectInRow == 0
                                ? FrageLernstatus.Wrong
                                : (x.Item2.Score >= 0.98 ? FrageLernstatus.Correct : FrageLernstatus.NeedsRepeated))
                            : FrageLernstatus.New)
                        : FrageLernstatus.NeedsRepeated,
                    Data = x.Item1
                }));

                // Update UI once all conversions are done
                FrageList = new ObservableCollection<FrageItem>(frageList);
            }
            catch (Exception ex) {
                // Errors are shown rather than rethrown, so the caller's OnFirstAppearing never
                // fails.
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
            }
        }

        #endregion

        #region Properties

        [ObservableProperty] string headline;
        [ObservableProperty] ObservableCollection<FrageItem> frageList = new();
        /// <summary>
        /// Selected is typed as object because the binding may hand over anything, and
        /// SelectedFrage ignores any value that is not a FrageItem.
        /// </summary>
        [ObservableProperty] object selected;

        #endregion

        #region Commands

        /// <summary>
        /// The toolkit generates a SelectedFrageCommand from this method for the view to bind to.
        /// </summary>
        [RelayCommand]
        public async Task SelectedFrage() {
            try {
                if (Selected is not FrageItem item) {
                    return;
                }

                await Navigation.ShowPopupAsync<FrageLernstandPopup, FrageLernstandPopupViewModel>(new() {
                    { "Headline", item.Nummer },
                    { "Frage", item.Data }
                });
                // Selected is cleared only after the popup call returns, so if that call throws,
                // the selection stays set.
                Selected = null;
            }
            catch (Exception ex) {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
            }
        }

        #endregion
    }
}
