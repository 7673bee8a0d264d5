/*
 * Declares question-search filtering that returns a FrageSuche, with or without a Regex, plus
 * lookup of a FragenTyp from a string.
 */
using Lernplattform.Core;
using System.Text.RegularExpressions;


namespace Lernplattform.Logic
{
    public interface IFragesucheFunc
    {
        /// <summary>
        /// The predicate receives each Frage together with a string.
        /// </summary>
        FrageSuche FilterBy(FrageSuche searchObj, Regex regex, System.Func<Frage, string, bool> propertyExpression);
        FrageSuche FilterBy(FrageSuche searchObj, System.Func<Frage, string, bool> propertyExpression);
        FragenTyp GetFragenTyp(string frageTyp);
    }
}
