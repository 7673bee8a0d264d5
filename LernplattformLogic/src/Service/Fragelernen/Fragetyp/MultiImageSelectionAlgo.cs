/*
 * Grades an image question in which answers are tapped in sequence. Each page message 'true|id'
 * appends that answer and 'false|id' removes it, so GegebeneAntworten keeps the order of
 * selection. CheckAnswer then requires every answer to be selected at the position its Zuordnung
 * gives.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    public class MultiImageSelectionAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
    {
        protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
        {
            return await FrageHtml.AntwortContent.GetAntwortenHtml(frageState);
        }

        public override void SetUserInput(FrageState frageState, string? resolveParams)
        {
            if (string.IsNullOrWhiteSpace(resolveParams))
                return;

            string[] splitParams = resolveParams.Split('|');
            if (splitParams.Length >= 2)
            {
                Antwort? antwort = frageState.Antworten.Find(a => a.obj_id == splitParams[1]);

                if (antwort == null)
                    return;

                if (bool.Parse(splitParams[0]))
                {
                    // Selecting an answer that is already selected adds it a second time, and
                    // Remove drops only its first occurrence.
                    frageState.GegebeneAntworten.Add(antwort);
                }
                else
                {
                    frageState.GegebeneAntworten.Remove(antwort);
                }

                // HasUserInput and UserInput follow whether anything is still selected.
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
        }

        public override void CheckAnswer(FrageState frageState)
        {
            frageState.IsCorrect = true;
            for (int i = 0; i < frageState.Antworten.Count; i++)
            {
                Antwort antwort = frageState.Antworten[i];
                // IndexOf is zero-based and 1 is added to it. Answers A with Zuordnung 2 and B
                // with Zuordnung 1 are right only when B is tapped first. Removing an answer
                // shifts the positions of every answer after it.
                if (!frageState.GegebeneAntworten.Contains(antwort) || frageState.GegebeneAntworten.IndexOf(antwort) + 1 != antwort.Zuordnung)
                {
                    frageState.IsCorrect = false;
                    break;
                }
            }

            frageState.IsAnswered = true;
        }
    }
}
