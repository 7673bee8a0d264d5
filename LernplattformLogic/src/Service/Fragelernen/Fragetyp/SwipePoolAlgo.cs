/*
 * Handles a pool question where answers are moved in and out one at a time with "add:id" or
 * "remove:id" commands, and grades the final set the same way multiple choice does.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp;

public class SwipePoolAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
{
    protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
    {
        return await FrageHtml.AntwortContent.GetAntwortenHtml(frageState);
    }
    public override void SetUserInput(FrageState frageState, string resolveParams)
    {
        if (string.IsNullOrWhiteSpace(resolveParams))
            return;

        // Input must have exactly two ':'-separated parts; anything else, or an unknown id, is
        // ignored.
        var param = resolveParams.Split(':');
        if (param.Length != 2)
        {
            return;
        }

        var antwort = frageState.Antworten.Where(a => a.obj_id == param[1]).FirstOrDefault();
        if (antwort == null)
        {
            return;
        }

        if(param[0]== "add")
            frageState.GegebeneAntworten.Add(antwort);
        if (param[0] == "remove")
            frageState.GegebeneAntworten.Remove(antwort);

        frageState.HasUserInput = true;
        frageState.UserInput = resolveParams;
    }
    public override void CheckAnswer(FrageState frageState)
    {
        List<string> antwortenObj_ID = frageState.Antworten.Where(a=>a.IsKorrekt).Select(a => a.obj_id).ToList();
        List<string> geggebeneAntwortenObj_ID = [.. frageState.GegebeneAntworten.Select(a=> (a as Antwort).obj_id)];

        // Correct only if the counts match and no correct id is missing, e.g. correct {a,b} with
        // given {b,a} is true, while given {a} is false.
        frageState.IsCorrect = antwortenObj_ID.Count == geggebeneAntwortenObj_ID.Count && !antwortenObj_ID.Except(geggebeneAntwortenObj_ID).Any();
        frageState.IsAnswered = true;
    }
}
