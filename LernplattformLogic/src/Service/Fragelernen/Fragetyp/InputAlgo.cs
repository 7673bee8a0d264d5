/*
 * Grades a fill-in-the-blank question whose single answer text contains '[inp]expected[/inp]'
 * tags. Rendering hands the BBCode converter an extra 'inp' conversion, so every tag becomes an
 * input field numbered by its match index. The page returns the fields as 'index♠value' pairs
 * joined by '♦', and SetUserInput splits these into string arrays. CheckAnswer finds the same tags
 * with the regex and compares each field with its expected value, ignoring case.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using System.Net;
using System.Text.RegularExpressions;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    public partial class InputAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
    {
        // ♠ = inputDataSeperator
        // ♦ = inputSeperator

        protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
        {
            // Only questions with exactly one Antwort are rendered; a null list also yields an
            // empty string.
            if (frageState.Antworten?.Count != 1)
                return string.Empty;

            Dictionary<string, Func<Match, int, Task<string>>> extraConverions = new Dictionary<string, Func<Match, int, Task<string>>>
            {
                    { "inp", async (match, matchIndex) => {

                        await Task.Yield();
                        // Looks up the stored [index, value] pair for this field; the Cast relies
                        // on the string arrays that SetUserInput stores.
                        string[]? prevValue = frageState.GegebeneAntworten.Cast<string[]>().FirstOrDefault(x => x[0] == matchIndex.ToString());

                        if (prevValue != null && prevValue.Length >= 2)
                        {
                            if (frageState.IsAnswered)
                            {
                                // After grading, the field is disabled and coloured by a
                                // case-insensitive comparison, and a wrong entry is followed by
                                // the expected value in green.
                                bool correct = match.Groups["value"].Value.ToLower() == prevValue[1].ToLower();
                                string html = "<input disabled type='" + (IsInt(match.Groups["value"].Value) ? "number" : "text") + "' class='inputField " + (correct ? "true" : "false") + "' fieldid='" + matchIndex + "' value='" + WebUtility.HtmlEncode(prevValue[1]) + "'>";

                                if (!correct)
                                    html += "<span style='color: var(--green)'>&nbsp;(" + match.Groups["value"].Value + ")</span>";

                                return html;
                            }
                            else
                            {
                                // Before grading, a stored value is filled back in so the
                                // learner's entries survive a re-render; fields without a value
                                // show a placeholder instead.
                                return "<input type='" + (IsInt(match.Groups["value"].Value) ? "number" : "text") + "' class='inputField noAnswer' fieldid='" + matchIndex + "' value='" + WebUtility.HtmlEncode(prevValue[1]) + "'/>";
                            }
                        }
                        else
                        {
                            return "<input type='" + (IsInt(match.Groups["value"].Value) ? "number" : "text") + "' class='inputField noAnswer' fieldid='" + matchIndex.ToString() + "' placeholder='" + Context.GetTranslation("AntwortEingeben", "BaseTranslation") + "' />";
                        }
                    }
                }
            };

            string antText = await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(frageState.Antworten[0].Antworttext, frageState.Antworten[0].obj_id, extraConverions);

            return "<div class='inputContainer'>" + antText + "</div>";
        }

        public bool IsInt(string value)
        {
            // Decides between number and text fields: '42' or '-7' give a number field, '4.2' or a
            // word give a text field.
            return int.TryParse(value, out _);
        }

        public override void SetUserInput(FrageState frageState, string resolveParams)
        {
            // Trailing separators are trimmed, and input that is blank after trimming keeps the
            // previous entries.
            string? param = resolveParams?.TrimEnd('♦');
            if (string.IsNullOrWhiteSpace(param))
                return;

            frageState.GegebeneAntworten = [];
            frageState.HasUserInput = !string.IsNullOrWhiteSpace(param);
            frageState.UserInput = resolveParams;
            if (string.IsNullOrWhiteSpace(param))
                return;

            foreach (string userIn in param.Split('♦'))
            {
                // Each part is split at '♠' and trimmed, so '0♠4♦1♠7♦' gives ['0','4'] and
                // ['1','7'].
                string[] userInput = userIn.Split('♠').Select(x => x.Trim()).ToArray();
                frageState.HasUserInput = frageState.HasUserInput || userInput[0].Length > 0;

                frageState.GegebeneAntworten.Add(userInput);
            }
        }

        public override void CheckAnswer(FrageState frageState)
        {
            // A wrong number of answers or missing input leaves the question both unanswered and
            // wrong.
            if (frageState.Antworten.Count != 1 || !frageState.HasUserInput)
            {
                frageState.IsAnswered = false;
                frageState.IsCorrect = false;
                return;
            }

            frageState.IsCorrect = true;
            MatchCollection inpTag = BBTagInp().Matches(frageState.Antworten[0].Antworttext);
            for (int i = 0; i != inpTag.Count; ++i)
            {
                // Field i is compared with the pair whose first value is i, and a field with no
                // pair does not fail the check. With '2+[inp]4[/inp]=[inp]6[/inp]' and the input
                // above, field 1 expects 6 but gets 7, so the answer is wrong.
                string[]? prevValue = frageState.GegebeneAntworten.Cast<string[]>().FirstOrDefault(x => x[0] == i.ToString());
                if (prevValue != null && inpTag[i].Groups[2].Value.ToLower() != prevValue[1].ToLower())
                {
                    frageState.IsCorrect = false;
                    frageState.IsAnswered = true;
                    return;
                }
            }

            frageState.IsAnswered = true;
        }

        /// <summary>
        /// Group 1 is the whole tag and group 2 the expected value; the lazy '.*?' keeps two tags
        /// on one line apart.
        /// </summary>
        [GeneratedRegex(@"(\[inp\](.*?)\[\/inp\])")]
        private static partial Regex BBTagInp();
    }
}
