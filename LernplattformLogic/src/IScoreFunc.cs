/*
 * Declares the score contract: summed scores per Kapitel, Unterkapitel or Thema for a
 * Lernalgorithmus, questions paired with their FrageScore at each level, per-day values built from
 * Score records, and resetting a Thema's progress. Every member except CalculateTagesscore is
 * asynchronous.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public interface IScoreFunc
{
    Task<double> GetScoreSum(Kapitel kapitel, Lernalgorithmus lernalgorithmus);
    Task<double> GetScoreSum(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus);
    Task<double> GetScoreSumNoKapitel(Thema thema, Lernalgorithmus lernalgorithmus);
    /// <summary>
    /// Unlike the score sums, these lookups take an optional Lernalgorithmus that may be left null.
    /// </summary>
    Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Thema thema, Lernalgorithmus? lernalgorithmus = null);
    Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Kapitel kapitel, Thema currentThema = null, Lernalgorithmus? lernalgorithmus = null);
    Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Unterkapitel unterkapitel, Thema currentThema = null, Lernalgorithmus? lernalgorithmus = null);
    List<Tageswert> CalculateTagesscore(Lernalgorithmus lernalgorithmus, double fragenCount, IEnumerable<Score> scores);
    Task ResetLernstand(Thema thema);
}
