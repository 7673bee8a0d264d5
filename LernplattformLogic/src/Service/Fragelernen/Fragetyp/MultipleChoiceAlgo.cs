/*
 * Renders a multiple-choice question's answers as HTML, turns clicked or spoken choices into
 * selected answers, grades them and reads the question aloud. SetUserInput or ProcessVoiceInput
 * fill GegebeneAntworten with Antwort objects. CheckAnswer compares those against the answers
 * flagged IsKorrekt and sets IsCorrect and IsAnswered. The HTML helpers and VoiceResolveAnswer
 * then switch from the selection view to the graded view based on IsAnswered.
 */
using Lernplattform.Core;
using System.Globalization;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp;

public class MultipleChoiceAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
{
    protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
    {
        // The markup is built by string concatenation, one answer block per entry in Antworten; an
        // empty list yields only the wrapper div.
        string result = "<div class='antwortDiv'>";

        for (var i = 0; i != frageState.Antworten.Count; i++)
        {
            var antwort = frageState.Antworten[i];

            // Each checkbox image carries the answer's obj_id as its id, the same key SetUserInput
            // looks up in the semicolon-separated input.
            result += $"{GetAbstandshalter(i)}" +
                         $"<div class='{$"antwortMultipleChoice {(GetAntwortClass(frageState, i))}"}' {GetDisabled(frageState)} onclick='javascript:multiplechoice_answerClicked(event);'>" +
                            $"{await AntwortContent.GetVorlesenHtml(antwort.Antworttext)}" +
                            $"<div class='multipleChoiceAntwortText'>{await BasisFunc.Service<IBbCodeConverter>().ConvertBBCodeToHtml(antwort.Antworttext, antwort.obj_id)}</div>" +
                            $"<div class='multipleChoiceAntwortCheckbox'><div class='multipleChoiceAntwortCheckboxImage' id='{antwort.obj_id}' {await GetAntwortStatus(frageState, antwort)}></div></div>" +
                         $"</div>";
        }
        result += "</div>";

        return result;
    }
    /// <summary>
    /// The spacer height is 5.178 times the display density, e.g. a density of 2 gives "10.356px";
    /// the first answer (index 0) gets no spacer.
    /// </summary>
    protected string GetAbstandshalter(int index)
    {
        if (index <= 0)
            return string.Empty;

        // A dot separator is forced so cultures that write decimals with a comma still produce
        // valid CSS.
        var abstandshalter = (5.178 * displayDensity).ToString(new NumberFormatInfo() { NumberDecimalSeparator = "." });
        return $"<div style='height: {abstandshalter}px'></div>";
    }
    protected static string GetDisabled(FrageState frageState)
    {
        return !frageState.IsAnswered ? "disabled='false'" : "disabled='true'";
    }
    /// <summary>
    /// Both cross images are loaded and base64-encoded on every call and embedded as data URIs.
    /// After grading, a chosen answer shows the black cross, an unchosen correct answer shows the
    /// green cross, and any other answer gets no style. Before grading, chosen answers show the
    /// black cross and the rest carry it hidden, so only visibility differs.
    /// </summary>
    protected static async Task<string> GetAntwortStatus(FrageState frageState, Antwort antwort)
    {
        var checkedImage = Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.Bild, "antwort_kreuz_black"));
        var checkedGreenImage = Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.Bild, "antwort_kreuz_green"));
        if (frageState.IsAnswered)
        {
            if (frageState.GegebeneAntworten.Contains(antwort))
            {
                return $"style='visibility:visible; background-image:url(data:image/png;base64,{checkedImage});'";
            }
            if (antwort.IsKorrekt)
            {
                return $"style='visibility:visible; background-image:url(data:image/png;base64,{checkedGreenImage});'";
            }
            return string.Empty;
        }
        if (frageState.GegebeneAntworten.Contains(antwort))
        {
            return $"style='visibility:visible; background-image:url(data:image/png;base64,{checkedImage});'";
        }
        return $"style='visibility:hidden; background-image:url(data:image/png;base64,{checkedImage});'";
    }
    /// <summary>
    /// After grading, a chosen wrong answer gets "false", a chosen right one "true" and a missed
    /// correct one "trueBorder". Before grading, correct answers get "trueBorder" only when the
    /// ShowCorrectAnswer setting is on; everything else gets "noAnswer".
    /// </summary>
    protected static string GetAntwortClass(FrageState frageState, int index)
    {
        if (frageState.IsAnswered)
        {
            if (frageState.GegebeneAntworten.Contains(frageState.Antworten[index]))
            {
                if (!frageState.Antworten[index].IsKorrekt)
                    return "false";

                return "true";
            }
            if (frageState.Antworten[index].IsKorrekt)
                return "trueBorder";
        }
        else if(Context.GetApplicationInfo<bool>(x=>x.ShowCorrectAnswer) && frageState.Antworten[index].IsKorrekt)
        {
            return "trueBorder";
        }

        return "noAnswer";
    }

    /// <summary>
    /// Input is answer ids joined by ';', e.g. "a1;a3;" is trimmed to "a1;a3" and selects those
    /// two. Blank input returns before anything is reset, so the previous selection stays in place.
    /// Ids with no matching answer are dropped, and UserInput keeps the untrimmed string.
    /// </summary>
    public override void SetUserInput(FrageState frageState, string resolveParams)
    {
        var trimmedParams = resolveParams?.TrimEnd(';');
        if (string.IsNullOrWhiteSpace(trimmedParams))
            return;

        frageState.GegebeneAntworten = [];

        frageState.HasUserInput = !string.IsNullOrEmpty(trimmedParams);
        if (!frageState.HasUserInput) return;

        if (trimmedParams != null)
        {
            frageState.UserInput = resolveParams;
            var gegebeneAntworten = trimmedParams.Split(';');
            for (var i = 0; i < gegebeneAntworten.Length; i++)
            {
                var antwort = frageState.Antworten.FirstOrDefault(a => a.obj_id == gegebeneAntworten[i]);
                if (antwort != null)
                    frageState.GegebeneAntworten.Add(antwort);
            }
        }
    }
    /// <summary>
    /// The answer is correct when the count of given answers equals the count of correct ones and
    /// every correct id is among the given ones. Example: correct {a,b} and given {a,c} have equal
    /// counts, but Except leaves b, so the result is false. IsAnswered is set either way, which
    /// switches the HTML to the graded view.
    /// </summary>
    public override void CheckAnswer(FrageState frageState)
    {
        List<string> antwortenObj_ID = frageState.Antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id).ToList();
        // GegebeneAntworten is an object list that other question types fill with other element
        // types; here its entries are the Antwort instances added by SetUserInput or
        // ProcessVoiceInput.
        List<string> geggebeneAntwortenObj_ID = [.. frageState.GegebeneAntworten.Select(a => (a as Antwort).obj_id)];

        if (antwortenObj_ID.Count == geggebeneAntwortenObj_ID.Count && !antwortenObj_ID.Except(geggebeneAntwortenObj_ID).Any())
        {
            frageState.IsCorrect = true;
        }
        else
        {
            frageState.IsCorrect = false;
        }
        frageState.IsAnswered = true;
    }
    /// <summary>
    /// Speaks the question number, the question text, then "Antwort" and each answer prefixed with
    /// its 1-based number, with one-second pauses in between. The token is passed to the delays and
    /// to the per-answer Speak calls only.
    /// </summary>
    public override async Task ReadQuestion(FrageState frageState, CancellationToken cancellationToken)
    {
        var textToSpeech = BasisFunc.Service<ITextToSpeechFunc>();
        var converter = BasisFunc.Service<IBbCodeConverter>();

        await textToSpeech.Speak("Frage " + frageState.Frage.Nr);
        await Task.Delay(1000, cancellationToken);
        await textToSpeech.Speak(await converter.ConvertBBCodeToText(frageState.Frage.Fragentext));
        await Task.Delay(1000, cancellationToken);

        await textToSpeech.Speak("Antwort");
        for (var i = 0; i < frageState.Antworten.Count; i++)
        {
            await textToSpeech.Speak($"{i + 1}{await converter.ConvertBBCodeToText(frageState.Antworten[i].Antworttext)}", cancellationToken);
            await Task.Delay(1000, cancellationToken);
        }
    }
    /// <summary>
    /// Spoken text is split on "und" and commas, e.g. "eins und drei" gives "eins" and "drei". Each
    /// part is tried as a substring of an answer text and as an index from GetVoiceAntwortToIndex
    /// (-1 meaning no match). Returns true once any answer is selected.
    /// </summary>
    public override bool ProcessVoiceInput(string resolveParams, FrageState frageState, CancellationToken cancellationToken)
    {
        var splitListendText = resolveParams.Split(["und", ","], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        for (var i = 0; i < splitListendText.Length; i++)
        {
            var antwort = frageState.Antworten.FirstOrDefault(x => x.Antworttext.Contains(splitListendText[i]));

            if (antwort != null && !frageState.GegebeneAntworten.Contains(antwort))
            {
                // GegebeneAntworten is not cleared here, so repeated voice input adds to it, but
                // an answer already selected is not added again.
                frageState.GegebeneAntworten.Add(antwort);
            }

            var index = BasisFunc.Service<ISpeechToTextFunc>().GetVoiceAntwortToIndex(splitListendText[i], frageState.Antworten.Count);
            if (index != -1 && !frageState.GegebeneAntworten.Contains(frageState.Antworten[index]))
                frageState.GegebeneAntworten.Add(frageState.Antworten[index]);
        }

        return frageState.GegebeneAntworten.Count != 0;
    }
    /// <summary>
    /// Speaks nothing until CheckAnswer has run. When the answer is wrong, it reads out the text of
    /// every correct answer.
    /// </summary>
    public override async Task VoiceResolveAnswer(FrageState frageState)
    {
        if (!frageState.IsAnswered)
            return;

        var textToSpeech = BasisFunc.Service<ITextToSpeechFunc>();

        if (frageState.IsCorrect)
        {
            await textToSpeech.Speak("Richtig");
            return;
        }

        var converter = BasisFunc.Service<IBbCodeConverter>();
        await textToSpeech.Speak("Falsch, die richtige Antwort wäre");
        foreach (var antwort in frageState.Antworten.Where(x => x.IsKorrekt))
        {
            await textToSpeech.Speak(await converter.ConvertBBCodeToText(antwort.Antworttext));
        }
    }
}
