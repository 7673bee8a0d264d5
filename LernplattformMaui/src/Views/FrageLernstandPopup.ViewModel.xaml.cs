/*
 * Fills a question's score-history popup. ApplyQueryAttributes sets a translated headline and
 * takes the topic from the parameters or the account's current topic. It then reads that topic's
 * learning-algorithm setting and loads the question's last scores, passing a limit of 10. Each
 * score becomes a line with its local time and a right/wrong result. With no scores, a single
 * placeholder line is shown. Any error, such as a missing question, opens an exception popup
 * instead of being thrown.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;

using System.Collections.ObjectModel;

using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views;

public partial class FrageLernstandItem : ObservableObject
{
    [ObservableProperty, NotNull]
    public string info = string.Empty;

}


public partial class FrageLernstandPopupViewModel : BaseViewModel
{
    /// <summary>
    /// Closes the popup with the result true; an error while closing is shown in the exception
    /// popup.
    /// </summary>
    [RelayCommand]
    private async Task Okay()
    {
        try
        {
            await ClosePopup(true);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }
    [ObservableProperty, NotNull]
    public string headline = string.Empty;

    [ObservableProperty]
    public ObservableCollection<string> infoList;

    public override async Task ApplyQueryAttributes()
    {
        try
        {
            if (GetParameterValue("Headline", out string? headline, true) == false || headline == null)
                Headline = Translation("FrageLernstandPopup_NoHeadline");
            else Headline = Translation("FrageLernstandPopup_Headline", null, null, headline);

            Thema thema;
            // A passed topic is used first; without one the account's current topic is used, and
            // having neither aborts with an exception.
            if (GetParameterValue("Thema", out Thema? th, true) == true && th != null)
            {
                thema = th;
            }
            else thema = await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");

            if (GetParameterValue("Frage", out Frage? q, true) == false || q == null)
                throw new ArgumentException("No frage parameter");
            var frage = q;
            // Scores are read for one learning algorithm, so this topic's setting decides which
            // history is listed.
            var lernalgo = await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, thema);
            var scores = await Service<IScoresAccess>().GetLastFrageScore(frage.obj_id, lernalgo, 10);

            if (scores.Count > 0)
            {
                InfoList = new ObservableCollection<string>(scores.Select(x =>
                {
                    var t = x.SaveTime.ToDateTime();
                    t = t.ToLocalTime();
                    // A ScoreVal of 0 counts as wrong and any other value as right; the "g" format
                    // gives short local date and time.
                    return t.ToString("g") + " - " +  (x.ScoreVal == 0 ? "Falsch" : "Richtig");
                }));
            }
            else InfoList = new ObservableCollection<string>(new[] { "Noch nicht gelernt" });
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }
}
