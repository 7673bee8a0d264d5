/*
 * Grades a swipe question in which each image is swiped to the left or the right side. Each page
 * message 'id#itemIndex#correctItemIndex' appends an entry [Antwort, itemIndex, correctItemIndex]
 * to GegebeneAntworten. A message with -1 for both indexes, or a lone '-', clears the entries.
 * CheckAnswer needs as many entries as there are correct answers, and each entry's side must match
 * the Zuordnung of its answer.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    public class ImageSwipeAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
    {
        protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
        {
            // The page sends the side an image is swiped to (0 left, 1 right) with the side its Zuordnung (1, 2) names.
            return await FrageHtml.AntwortContent.GetAntwortenHtml(frageState, a => "correct='" + (a.Zuordnung - 1) + "'");
        }

        public override void SetUserInput(FrageState frageState, string? resolveParams)
        {
            if (string.IsNullOrWhiteSpace(resolveParams))
                return;

            // The flags are reset first, so a message that is neither a swipe nor a reset leaves
            // HasUserInput false while the earlier entries stay.
            frageState.HasUserInput = false;
            frageState.UserInput = null;

            string[] splitParams = resolveParams.Split('#');
            if (splitParams.Length >= 3)
            {
                string id = splitParams[0];
                // int.Parse throws if an index is not numeric.
                int itemIndex = int.Parse(splitParams[1]);
                int correctItemIndex = int.Parse(splitParams[2]);

                if (itemIndex == -1 && correctItemIndex == -1)
                {
                    //OnReset
                    frageState.GegebeneAntworten.Clear();
                    return;
                }

                frageState.HasUserInput = true;
                frageState.UserInput = resolveParams;
                // The entry is [Antwort, itemIndex, correctItemIndex]; CheckAnswer compares
                // itemIndex with the side the answer's own Zuordnung names.
                dynamic[] antwortResultInfo = [findAntwortFromId(id, frageState), itemIndex, correctItemIndex];

                // Entries are appended without looking for an earlier swipe of the same image, so
                // swiping one image twice adds two entries.
                frageState.GegebeneAntworten.Add(antwortResultInfo);

                return;
            }

            if (splitParams.Length == 1 && splitParams[0] == "-")
            {
                //OnReset
                frageState.GegebeneAntworten.Clear();
                return;
            }
        }

        public Antwort findAntwortFromId(string id, FrageState frageState)
        {
            // First throws InvalidOperationException when no answer has the id.
            return frageState.Antworten.First(a => a.obj_id == id);
        }

        public override void CheckAnswer(FrageState frageState)
        {
            List<string> antwortsIds = frageState.Antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id).ToList();

            List<dynamic> gegeben = frageState.GegebeneAntworten.ToList();

            if (antwortsIds.Count == gegeben.Count)
            {
                frageState.IsCorrect = true;

                for (int i = 0; i < frageState.GegebeneAntworten.Count; i++)
                {
                    // An answer with Zuordnung 2 passes only if it was swiped to side 1, the right
                    // side; Equals compares the stored index by value.
                    if (frageState.GegebeneAntworten[i] is object[] infos && !Equals(infos[1], ((Antwort)infos[0]).Zuordnung - 1))
                    {
                        frageState.IsCorrect = false;
                        break;
                    }
                }
            }
            else
            {
                frageState.IsCorrect = false;
            }

            frageState.IsAnswered = true;
        }
    }
}
