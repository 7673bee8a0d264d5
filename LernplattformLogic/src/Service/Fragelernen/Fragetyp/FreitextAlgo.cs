/*
 * Handles a free-text question: a textarea for the learner's answer plus a hidden block with the
 * model answer, shown and coloured by the result once the question is graded. SetUserInput stores
 * the page's raw string as the only entry of GegebeneAntworten. CheckAnswer takes its verdict from
 * a leading 'true|' on that string rather than comparing it with the model answer. GetAntwortText
 * strips the verdict prefix again, so the textarea shows only the typed text.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using System.Net;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
    public class FreitextAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : FragetypBaseAlgo(context, displayDensity, darkMode)
    {
        protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
        {
            string answerClass = "freitextAntwort noAnswer";
            string loesungClass = "freitextLoesung lernen hidden";
            // Before grading the model answer block carries 'hidden'; after grading both elements
            // take their colour classes from IsCorrect.
            if (frageState.IsAnswered)
            {
                answerClass = "freitextAntwort freitextBeantwortet " + (frageState.IsCorrect ? "trueBorder" : "falseBorder");
                loesungClass = "freitextLoesung " + (frageState.IsCorrect ? "true" : "false");
            }

            string answerAttributes = frageState.IsAnswered ? "disabled" : "";
            string answerPlacehold = Context.GetTranslation("FreitextFrage_BitteAntwortEingeben", "BaseTranslation");
            string answerText = await GetAntwortText(frageState, true);
            string antwortHeader = Context.GetTranslation("FreitextFrage_RichtigeAntwort", "BaseTranslation");
            string antwortText = await GetAntwortText(frageState, false);

            return "<textarea class='" + answerClass + "'" + answerAttributes + " placeholder='" + answerPlacehold + "' oninput='resizeTextarea(this)'>" + answerText + "</textarea>" +
                "<div style='height: 10px'></div>" +
                "<div class='" + loesungClass + "'>" +
                "<div class='freitextLoesungHeader'>" + antwortHeader + "</div>" +
                "<div class='freitextLoesungText'>" + antwortText + "</div>" +
                "</div>";
        }

        /// <summary>
        /// With saved set, the text is the learner's stored input and gets HTML-encoded because it
        /// is raw user text. Otherwise it is the first Antwort converted from BBCode, which already
        /// yields HTML. A stored 'false|Paris' becomes 'Paris'.
        /// </summary>
        protected async Task<string> GetAntwortText(FrageState frageState, bool saved)
        {
            string? text = string.Empty;
            if (saved)
            {
                text = frageState.GegebeneAntworten.FirstOrDefault()?.ToString();
            }
            else
            {
                Antwort? firstOrDefault = frageState.Antworten.FirstOrDefault();
                if (firstOrDefault != null)
                    text = await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(firstOrDefault.Antworttext, firstOrDefault.obj_id);
            }

            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            if (text.StartsWith("true|"))
                text = text.Substring(5, text.Length - 5);

            if (text.StartsWith("false|"))
                text = text.Substring(6, text.Length - 6);

            if (saved)
                text = WebUtility.HtmlEncode(text);

            // Line breaks become numeric character references inside the generated markup.
            return text
                .Replace("\r", "&#13;")
                .Replace("\n", "&#10;")
                .Replace("\r\n", "&#13;&#10;");
        }

        public override void SetUserInput(FrageState frageState, string? resolveParams)
        {
            // Blank input returns early and keeps the earlier answer and flags.
            if (string.IsNullOrWhiteSpace(resolveParams))
                return;

            frageState.GegebeneAntworten = [];
            frageState.HasUserInput = !string.IsNullOrWhiteSpace(resolveParams);
            frageState.UserInput = resolveParams;
            if (!frageState.HasUserInput)
                return;

            // The whole string, verdict prefix included, is kept as the single entry that
            // CheckAnswer and GetAntwortText read.
            frageState.GegebeneAntworten.Add(resolveParams);
        }

        public override void CheckAnswer(FrageState frageState)
        {
            // Without a stored answer the result is set to wrong, but IsAnswered is left as it
            // was.
            if (frageState.GegebeneAntworten.Count < 1)
            {
                frageState.IsCorrect = false;
                return;
            }

            frageState.IsAnswered = true;
            // SetUserInput stores a string, so this check only fails for entries placed there some
            // other way.
            if (frageState.GegebeneAntworten.First() is not string check)
                throw new Exception("Die gegebene Antwort ist kein String");

            frageState.IsCorrect = check.StartsWith("true|");
        }
    }
}
