/*
 * Builds an answer letter by letter and grades the spelled word. "add:X" appends the character X
 * and "remove" drops the last character. CheckAnswer compares the collected letters with the
 * answer text up to an optional "//", ignoring case. The answer area renders as an empty
 * container.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp;

public class SwipePoolLettersAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
{
    protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
    {
        await Task.Yield();
        return $"<div class='antwortDiv'>{string.Empty}</div>";
    }
    public override void SetUserInput(FrageState frageState, string resolveParams)
    {
        if (string.IsNullOrWhiteSpace(resolveParams))
            return;

        var param = resolveParams.Split(':');
        if (param.Length >= 1)
        {
            if (param[0] == "remove")
            {
                if (frageState.GegebeneAntworten.Count >= 1)
                    frageState.GegebeneAntworten.RemoveAt(frageState.GegebeneAntworten.Count - 1);
            }
            else if (param[0] == "add")
            {
                if (param.Length >= 2)
                    frageState.GegebeneAntworten.Add(Convert.ToChar(param[1]));
            }
        }

        // HasUserInput follows whether any letters remain, so removing the last letter resets it.
        if (frageState.GegebeneAntworten.Count >= 1)
        {
            frageState.HasUserInput = true;
            frageState.UserInput = resolveParams;
        }
        else
        {
            frageState.HasUserInput = false;
            frageState.UserInput = null;
        }
    }
    public override void CheckAnswer(FrageState frageState)
    {
        var antwortText = frageState.Antworten[0].Antworttext;
        // Text after "//" is not part of the expected word, e.g. "Haus//Tipp" expects "HAUS",
        // which the letters h, a, u, s match.
        var tokenSeparatorIndex = antwortText.IndexOf("//");
        var filteredAntwortText = (tokenSeparatorIndex != -1) ? antwortText[..tokenSeparatorIndex] : antwortText;
        var filteredGegebeneAntwort = new String([.. frageState.GegebeneAntworten.Cast<char>()]);
        frageState.IsCorrect = filteredAntwortText.ToUpperInvariant() == filteredGegebeneAntwort.ToUpperInvariant();
        frageState.IsAnswered = true;
    }
}
