/*
 * Renders a multiple-choice question as a list of clickable answer boxes, records the ticked
 * answers and grades them. The page sends the selection as semicolon-separated answer ids.
 * SetUserInput maps those ids back to Antwort objects in GegebeneAntworten, and CheckAnswer
 * compares them with the answers marked correct and sets IsAnswered. The rendering helpers read
 * IsAnswered and GegebeneAntworten from the same FrageState, so after CheckAnswer the same HTML
 * call draws coloured, disabled boxes instead of neutral ones.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml;
using System.Globalization;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    public class AnswerVariationAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
    {
        protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
        {
            string ret = "<div class='antwortDiv'>";
            for (int i = 0; i < frageState.Antworten.Count; i++)
            {
                // Each box holds read-aloud markup, the answer text converted from BBCode, and a
                // checkbox element whose id is the answer's obj_id, the kind of id SetUserInput
                // matches.
                ret += GetAbstandshalter(i)
                    + "<div class='antwortMultipleChoice " + GetAntwortClass(frageState, i) + "' " + GetDisabled(frageState) + " onclick='javascript:multiplechoice_answerClicked(event);'>"
                    + await AntwortContent.GetVorlesenHtml(frageState.Antworten[i].Antworttext)
                    + "<div class='multipleChoiceAntwortText'>" + await BasisFunc.Service<IBbCodeConverter>().ConvertBBCodeToHtml(frageState.Antworten[i].Antworttext, frageState.Antworten[i].obj_id) + "</div>"
                    + "<div class='multipleChoiceAntwortCheckbox'>"
                    + "<div class='multipleChoiceAntwortCheckboxImage' id='" + frageState.Antworten[i].obj_id + "' " + await GetAntwortStatus(frageState, i) + "></div>"
                    + "</div></div>";
            }

            ret += "</div>";
            return ret;
        }

        protected string GetAbstandshalter(int index)
        {
            // The invariant '.' separator keeps the CSS valid under cultures that use a comma;
            // with density 2 this gives 'height: 10.356px'.
            if (index > 0)
                return "<div style='height: " + (5.178 * displayDensity).ToString(new NumberFormatInfo { NumberDecimalSeparator = "." }) + "px'></div>";

            return string.Empty;
        }

        protected string GetDisabled(FrageState frageState)
        {
            if (!frageState.IsAnswered)
                return "disabled='false'";

            return "disabled='true'";
        }

        protected async Task<string> GetAntwortStatus(FrageState frageState, int index)
        {
            // Both cross images are loaded and Base64-encoded on every call, so once per rendered
            // answer.
            var checkedImage = Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.getImg, "antwort_kreuz_black"));
            var richtigImage = Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.getImg, "antwort_kreuz_green"));

            // After grading, a ticked answer shows the black cross, an unticked correct one the
            // green cross, and any other answer gets no style at all.
            if (frageState.IsAnswered)
            {
                if (frageState.IsAnswered && frageState.GegebeneAntworten.Contains(frageState.Antworten[index]))
                    return "style='visibility:visible; background-image:url(data:image/png;base64," + checkedImage + ");'";
                else if (frageState.Antworten[index].IsKorrekt)
                    return "style='visibility:visible; background-image:url(data:image/png;base64," + richtigImage + ");'";

                return string.Empty;
            }

            if (frageState.GegebeneAntworten.Contains(frageState.Antworten[index]))
                return "style='visibility:visible; background-image:url(data:image/png;base64," + checkedImage + ");'";

            // Before grading every box carries the black cross, and only its visibility follows
            // the selection.
            return "style='visibility:hidden; background-image:url(data:image/png;base64," + checkedImage + ");'";
        }

        protected string GetAntwortClass(FrageState frageState, int index)
        {
            // After grading, a ticked answer is 'true' or 'false' by its IsKorrekt flag and a
            // missed correct answer is 'trueBorder'; everything else, including every answer
            // before grading, is 'noAnswer'.
            if (frageState.IsAnswered)
            {
                if (frageState.GegebeneAntworten.Contains(frageState.Antworten[index]))
                {
                    if (!frageState.Antworten[index].IsKorrekt)
                        return "false";

                    return "true";
                }
                else if (frageState.Antworten[index].IsKorrekt)
                {
                    return "trueBorder";
                }
            }

            return "noAnswer";
        }

        public override void SetUserInput(FrageState frageState, string? resolveParams)
        {
            // Trailing semicolons are trimmed first, so input that is empty or only separators
            // returns early and keeps the earlier selection.
            string? param = resolveParams?.TrimEnd(';');
            if (string.IsNullOrWhiteSpace(param))
                return;

            // Real input replaces the whole selection, while UserInput keeps the untrimmed string.
            frageState.GegebeneAntworten = [];
            frageState.HasUserInput = !string.IsNullOrEmpty(param);
            frageState.UserInput = resolveParams;

            if (!frageState.HasUserInput || param == null)
                return;
            string[] gegebeneAntworten = param.Split(';');
            for (int i = 0; i < gegebeneAntworten.Length; i++)
            {
                // Ids that match no answer are skipped; for example 'a;x;' with answers a and b
                // selects only a.
                Antwort? antwort = frageState.Antworten.FirstOrDefault(a => a.obj_id == gegebeneAntworten[i]);
                if (antwort != null)
                {
                    frageState.GegebeneAntworten.Add(antwort);
                }
            }
        }

        public override void CheckAnswer(FrageState frageState)
        {
            List<string> antworten = frageState.Antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id).ToList();
            List<string> gegeben = frageState.GegebeneAntworten.Select(a => ((Antwort)a).obj_id).ToList();

            // The selection must be exactly the set of correct answers. With correct {a, b}, 'a;b'
            // passes, 'a' fails on the count, and 'a;a' fails because b is left after Except.
            if ((antworten.Count == gegeben.Count) && (antworten.Except(gegeben).Count() == 0))
                frageState.IsCorrect = true;
            else
                frageState.IsCorrect = false;

            frageState.IsAnswered = true;
        }
    }
}
