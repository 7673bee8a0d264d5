/*
 * Renders and grades a gap-fill question with dropdowns. The question holds a single Antwort whose
 * text contains [select] tags valued "set;correct", where correct is a ♣-separated list of item
 * numbers. User input is ♦-separated gaps, each ♠-separated, with the third field holding the
 * chosen item Nr or "undefined". Rendering hands each [select] tag to a BBCode override and pairs
 * the n-th tag with the n-th stored gap. CheckAnswer pairs them the same way.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using System.Text.RegularExpressions;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp;

public class SelectAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
{
    /// <summary>
    /// Separators between gaps, between the fields of one gap, and between the correct numbers
    /// inside a tag.
    /// </summary>
    private const char separatorAntworten = '♦';
    private const char separatorAntwort = '♠';
    private const char separatorRichtigeAntworten = '♣';

    protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
    {
        // Only questions with exactly one Antwort are rendered; a null list also ends here.
        if (frageState.Antworten?.Count != 1)
            return string.Empty;

        // The candidate items are loaded once per render by the answer's obj_id and filtered per
        // tag by AntwortSet against the tag's first field.
        var moeglicheAntworten = await Context.GetService<IAntwortAccess>().GetAntwortAuswahl(frageState.Antworten[0].obj_id);

        // The converter replaces each "select" tag with this function's output; the int argument
        // is used as the tag's position to pick the gap stored at that position.
        var BBCodeOverwrite = new Dictionary<string, Func<Match, int, Task<string>>>();
        if (frageState.IsAnswered)
        {
            // Graded view. For the tag "3;2♣4", a chosen Nr of "4" gives a "true" box. A chosen
            // "1" gives a "false" box plus the first correct item's text in parentheses.
            BBCodeOverwrite.Add("select", async (match, matchCount) =>
            {
                await Task.Yield();
                var selectInfo = match.Groups["value"].Value.Split(';');
                string[]? gegebeneAntwort = null;
                if (frageState.GegebeneAntworten.Count > matchCount)
                    gegebeneAntwort = frageState.GegebeneAntworten.Cast<string[]>().ElementAt(matchCount);

                var antwortItemList = moeglicheAntworten.FindAll(x => x.AntwortSet.ToString() == selectInfo[0]);
                var gegebeneAntwortIsCorrect = false;
                string? gegebeneAntwortText = null;

                if (gegebeneAntwort != null && gegebeneAntwort.Length >= 3)
                {
                    gegebeneAntwortIsCorrect = selectInfo[1].Split(separatorRichtigeAntworten).Contains(gegebeneAntwort![2]);
                    gegebeneAntwortText = antwortItemList.FirstOrDefault(x => x.Nr.ToString() == gegebeneAntwort[2])?.Text;
                }

                // A gap left "undefined", too short, or pointing to an unknown Nr has no text, so
                // only the correct item is shown in a trueBorder box.
                if (string.IsNullOrEmpty(gegebeneAntwortText))
                    return @$"<div class='dropdown-solution trueBorder'>{antwortItemList.FirstOrDefault(x => selectInfo[1].Split(separatorRichtigeAntworten).Contains(x.Nr.ToString()))?.Text}</div>";

                return @$"<div class='dropdown-resolveBox {(gegebeneAntwortIsCorrect ? "true" : "false")}'>{(string.IsNullOrEmpty(gegebeneAntwortText) ? Context.GetTranslation("AntwortAuswaehlen") : gegebeneAntwortText)}</div>" +
                            $"{(gegebeneAntwortIsCorrect ? string.Empty : $"<div class='dropdown-rightSolution'>({antwortItemList.FirstOrDefault(x => selectInfo[1].Split(separatorRichtigeAntworten).Contains(x.Nr.ToString()))?.Text})</div>")}";
            });
        }
        else
        {
            // Selection view: builds a dropdown that carries the set id and the correct list as
            // attributes.
            BBCodeOverwrite.Add("select", async (match, matchIndex) =>
            {
                await Task.Yield();
                var selectInfo = match.Groups["value"].Value.Split(';');
                string[]? gegebeneAntwort = null;
                if (frageState.GegebeneAntworten.Count > matchIndex)
                    gegebeneAntwort = frageState.GegebeneAntworten.Cast<string[]>().ElementAt(matchIndex);

                var antwortItemList = moeglicheAntworten.FindAll(x => x.AntwortSet.ToString() == selectInfo[0]);
                if (gegebeneAntwort != null)
                {
                    // A gap with fewer than three fields or marked "undefined" counts as no
                    // choice, so the header shows the "AntwortAuswaehlen" translation.
                    if (gegebeneAntwort.Length < 3 || gegebeneAntwort[2] == "undefined")
                        gegebeneAntwort = null;
                }

                var itemsHtml = string.Empty;
                for (var i = 0; i != antwortItemList.Count; i++)
                {
                    // An item is marked d-itemActive when the user chose it, or when
                    // ShowCorrectAnswer is on and the item is correct; spacers go between items
                    // but not after the last.
                    itemsHtml += @"<div class='dropdown-item " + ((gegebeneAntwort != null && gegebeneAntwort[2] == antwortItemList[i].Nr.ToString()) || (Context.GetApplicationInfo<bool>(x => x.ShowCorrectAnswer) && selectInfo[1].Split(separatorRichtigeAntworten).Contains(antwortItemList[i].Nr.ToString())) ? "d-itemActive" : "") + @"' aswerid='" + antwortItemList[i].Nr + @"' value='" + antwortItemList[i].Antwort_id + @"'>" + antwortItemList[i].Text + @"</div>" +
                        (i < antwortItemList.Count - 1 ? "<div class='dropdown-itemSpacer'></div>" : string.Empty);
                }

                return @"<div class='dropdown' setid='" + selectInfo[0] + @"' correct='" + selectInfo[1] + @"' onclick='dropboxClick(event)'><div class='dropdown-selected'><div class='dropdown-itemSelected'>" +
                    $"{(gegebeneAntwort != null && gegebeneAntwort.Length >= 3 ? antwortItemList.FirstOrDefault(x => x.Nr.ToString() == gegebeneAntwort[2])?.Text : Context.GetTranslation("AntwortAuswaehlen"))}" +
                    $"</div><div class='dropdown-arrow'></div></div><div class='dropdown-itemContainer'>{itemsHtml}</div></div>";
            });
        }

        var result = await AntwortContent.GetVorlesenHtml(frageState.Antworten[0].Antworttext);
        // The read-aloud markup is followed by a line break only when it is not blank.
        result = string.IsNullOrWhiteSpace(result) ? string.Empty : result + "<br/>";
        result += await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(frageState.Antworten[0].Antworttext, frageState.Antworten[0].obj_id, BBCodeOverwrite);
        return $"<div class='lueckentextContainer'>{result}</div>";
    }
    /// <summary>
    /// Trailing ♦ separators are trimmed; blank input returns early and keeps the previous gaps.
    /// </summary>
    public override void SetUserInput(FrageState frageState, string resolveParams)
    {
        var trimmedParams = resolveParams?.TrimEnd(separatorAntworten);

        if (string.IsNullOrWhiteSpace(trimmedParams))
            return;

        frageState.GegebeneAntworten = [];

        frageState.HasUserInput = !string.IsNullOrEmpty(trimmedParams);
        frageState.UserInput = null;
        if (!frageState.HasUserInput) return;

        if (trimmedParams != null)
        {
            var gegebeneAntworten = trimmedParams.Split(separatorAntworten);

            foreach (var gegebeneAntwortRaw in gegebeneAntworten)
            {
                // Each gap is expected to have at least three ♠-separated fields.
                var gegebeneAntwort = gegebeneAntwortRaw.Split(separatorAntwort);
                // Unselected gaps are kept so later gaps stay at their position for the
                // position-based match in the renderer.
                // UserInput is set only if at least one gap was filled.
                if (gegebeneAntwort[2] != "undefined")
                    frageState.UserInput = resolveParams;
                frageState.GegebeneAntworten.Add(gegebeneAntwort);
            }
        }
    }
    /// <summary>
    /// Correct when at least one gap was answered and every given gap's choice appears in its ♣
    /// list; gaps that were skipped are not counted. The ♣ lists are read from the answer's own
    /// [select] tags, by position, not from the input.
    /// </summary>
    public override void CheckAnswer(FrageState frageState)
    {
        // The regex collects each [select] value and keeps its second ';' field, or "" if there is
        // none. Example: "A [select]1;2♣3[/select] B [select]2;5[/select]" gives ["2♣3", "5"];
        // gaps choosing "3" and "undefined" are then correct.
        var richtigeAntworten = Regex.Matches(frageState.Antworten?.FirstOrDefault()?.Antworttext ?? string.Empty, @"\[\s*select\s*\](?<value>[^\[]*)\[\s*/\s*select\s*\]")
            .Select(x => x.Groups["value"].Value.Split(';').ElementAtOrDefault(1) ?? string.Empty).ToList();
        // An empty gap list, or one with every gap "undefined", is graded wrong.
        if (!frageState.GegebeneAntworten.Cast<string[]>().Any(x => x[2] != "undefined"))
        {
            frageState.IsCorrect = false;
        }
        else
        {
            frageState.IsCorrect = !frageState.GegebeneAntworten.Any(x =>
            {
                // IndexOf finds the gap's own array by reference, which gives its position for the
                // lookup in richtigeAntworten.
                if (x is string[] antwort)
                    return antwort[2] != "undefined" && !(richtigeAntworten.ElementAtOrDefault(frageState.GegebeneAntworten.IndexOf(x)) ?? string.Empty).Split(separatorRichtigeAntworten).Contains(antwort[2]);

                return false;
            });
        }

        frageState.IsAnswered = true;
    }
}
