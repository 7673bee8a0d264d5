/*
 * Declares conversion of BBCode input into HTML, plain text or speech text, plus a check for
 * whether text contains BBCode.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface IBbCodeConverter
    {
        /// <summary>
        /// Each CustomeBBCodes entry maps a key to an async handler that takes the regex Match and
        /// an int and returns replacement text.
        /// </summary>
        Task<string> ConvertBBCodeToHtml(
            string inputText,
            string parentObjId = null,
            Dictionary<string, System.Func<Match, int, Task<string>>> CustomeBBCodes = null,
            bool allowInvokeCSCode = true,
            bool autoPlay = false);

        Task<string> ConvertBBCodeToText(
            string inputText,
            Dictionary<string, System.Func<Match, int, Task<string>>> CustomeBBCodes = null);
        bool ContainsBbCode(string text);

        Task<string> ToTextToSpeech(string textToSpeech);
		string ToPruefungsmodusInfoText(string bbCode);
    }
}
