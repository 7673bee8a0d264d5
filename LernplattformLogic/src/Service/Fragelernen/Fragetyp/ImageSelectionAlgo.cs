/*
 * SetUserInput expects 'true|id' or 'false|id' from the page and keeps at most one selected
 * answer, which CheckAnswer compares with the answers marked correct.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    /// <summary>
    /// Single image selection: the images are the answers, and a tap on one selects it.
    /// </summary>
    public class ImageSelectionAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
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
            // Messages with fewer than two parts, or an id that matches no answer, are ignored.
            if (splitParams.Length < 2)
                return;

            Antwort? antwort = frageState.Antworten.Find(a => a.obj_id == splitParams[1]);
            if (antwort == null)
                return;

            // Only a 'true' message changes anything, by replacing the selection. A 'false'
            // message leaves the selection as it is, and any other text makes bool.Parse throw.
            if (bool.Parse(splitParams[0]))
            {
                frageState.GegebeneAntworten.Clear();
                frageState.GegebeneAntworten.Add(antwort);

                frageState.HasUserInput = true;
                frageState.UserInput = resolveParams;
            }
        }

        public override void CheckAnswer(FrageState frageState)
        {
            List<string> antworten = frageState.Antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id).ToList();
            List<string> gegeben = frageState.GegebeneAntworten.Select(a => ((Antwort)a).obj_id).ToList();

            // At most one answer is ever selected, so the result can only be correct when exactly
            // one answer is marked correct and that one is chosen.
            if ((antworten.Count == gegeben.Count) && (antworten.Except(gegeben).Count() == 0))
                frageState.IsCorrect = true;
            else
                frageState.IsCorrect = false;

            frageState.IsAnswered = true;
        }
    }
}
