/*
 * Narrows a question list by a search text. Each regex pulls one prefixed token such as t:, nr:,
 * org:, f: or a: out of the text and filters by its value, and the text-only overload filters by
 * whatever text is left. Question type names map to the enum by exact, case-sensitive string.
 */
using Lernplattform.Core;
using System.Text.RegularExpressions;

namespace Lernplattform.Logic
{
    public partial class FragesucheFunc : IFragesucheFunc
    {
        /// <summary>
        /// The remove group spans prefix, value and trailing spaces, and the value stops lazily
        /// before the next word-colon token or the end. So in "t:Input nr:12" the value is Input
        /// and "t:Input " is removed.
        /// </summary>
        [GeneratedRegex(@"(?<remove>t:(?<value>[^:]+?)\s*)(\w+:|$)")]
        public static partial Regex QuestionTypeRegex();
        [GeneratedRegex(@"(?<remove>nr:(?<value>[^:]+?)\s*)(\w+:|$)")]
        public static partial Regex QuestionNumberRegex();
        [GeneratedRegex(@"(?<remove>org:(?<value>[^:]+?)\s*)(\w+:|$)")]
        public static partial Regex QuestionOrgIdRegex();
        [GeneratedRegex(@"(?<remove>f:(?<value>[^:]+?)\s*)(\w+:|$)")]
        public static partial Regex QuestionTextRegex();
        [GeneratedRegex(@"(?<remove>a:(?<value>[^:]+?)\s*)(\w+:|$)")]
        public static partial Regex QuestionAnswerTextRegex();

        public FrageSuche FilterBy(FrageSuche searchObj, Regex regex, Func<Frage, string, bool> propertyExpression)
        {
            Match match = regex.Match(searchObj.SearchText);
            if (!match.Success)
                return searchObj;

            string toRemove = match.Groups["remove"].Value;
            string searchFor = match.Groups["value"].Value;

            // Replace strips every occurrence of the removed text, and the trimmed rest is passed
            // on for further filtering. A new object is returned, and the input one is left as it
            // was.
            return new FrageSuche()
            {
                SearchText = searchObj.SearchText.Replace(toRemove, string.Empty).Trim(),
                FrageListe = searchObj.FrageListe.Where(x => propertyExpression.Invoke(x, searchFor)).ToList()
            };
        }

        public FrageSuche FilterBy(FrageSuche searchObj, Func<Frage, string, bool> propertyExpression)
        {
            // Blank text leaves the list untouched. Otherwise the whole text is used as the value
            // and then cleared, and a null predicate keeps no question.
            if (String.IsNullOrWhiteSpace(searchObj.SearchText))
                return searchObj;

            return new FrageSuche()
            {
                SearchText = String.Empty,
                FrageListe = searchObj.FrageListe.Where(x => propertyExpression?.Invoke(x, searchObj.SearchText) ?? false).ToList()
            };
        }

        public FragenTyp GetFragenTyp(string frageTyp)
        {
            switch (frageTyp)
            {
                case "MultipleChoice": return FragenTyp.MultipleChoice;
                case "Freitext": return FragenTyp.Freitext;
                case "Input": return FragenTyp.Input;
                case "Select": return FragenTyp.Select;
                case "Zuordnung": return FragenTyp.Zuordnung;
                case "ImageSwipe": return FragenTyp.ImageSwipe;
                case "AnswerVariation": return FragenTyp.AnswerVariation;
                case "ImageSelection": return FragenTyp.ImageSelection;
                case "MultiImageSelection": return FragenTyp.MultiImageSelection;
                case "TextSequenz": return FragenTyp.TextSequenz;
                case "SwipePool": return FragenTyp.SwipePool;
                case "SwipePoolLetters": return FragenTyp.SwipePoolLetters;
                // Unlisted strings, including different casing, fall to Unknown.
                case "Unknown": default: return FragenTyp.Unknown;
            }
        }
    }
}
