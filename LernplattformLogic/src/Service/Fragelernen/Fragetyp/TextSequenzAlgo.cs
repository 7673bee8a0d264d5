/*
 * Grades an ordering question. The input is answer ids in the user's order, separated by ';'. The
 * answer is correct when every answer sits at the 1-based position given by its Zuordnung.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp;

public class TextSequenzAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
{
    protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
    {
        return await FrageHtml.AntwortContent.GetAntwortenHtml(frageState);
    }
    public override void SetUserInput(FrageState frageState, string resolveParams)
    {
        if (string.IsNullOrWhiteSpace(resolveParams))
            return;

        // Each input replaces the whole previous order instead of adding to it.
        frageState.GegebeneAntworten.Clear();
        frageState.HasUserInput = false;
        frageState.UserInput = null;

        var resolveParamArray = resolveParams.Split(';');

        for (var i = 0; i < resolveParamArray.Length; i++)
        {
            var antwort = frageState.Antworten.FirstOrDefault(ant => ant.obj_id == resolveParamArray[i]);

            if (antwort != null)
            {
                frageState.GegebeneAntworten.Add(antwort);
                frageState.HasUserInput = true;
                frageState.UserInput = resolveParams;
            }
        }
    }

    public override void CheckAnswer(FrageState frageState)
    {
        frageState.IsCorrect = true;
        for (int i = 0; i < frageState.Antworten.Count; i++)
        {
            var correctAnswer = frageState.Antworten[i];

            // Example: with a.Zuordnung = 1 and b.Zuordnung = 2, the input "b;a" puts a at index
            // 1, giving position 2 instead of 1, so the answer is false. With no answers at all,
            // the loop is skipped and the result stays true.
            if (!frageState.GegebeneAntworten.Contains(correctAnswer) || frageState.GegebeneAntworten.IndexOf(correctAnswer) + 1 != correctAnswer.Zuordnung)
            {
                frageState.IsCorrect = false;
                break;
            }
        }

        frageState.IsAnswered = true;
    }
}
