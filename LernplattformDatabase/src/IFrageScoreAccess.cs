/*
 * Declares async reads of FrageScore values under a given Lernalgorithmus, either for one Frage or
 * as lists per Thema, Kapitel or Unterkapitel. It also declares summed scores as doubles per
 * Kapitel, per Unterkapitel, or for the Fragen of a Thema without Kapitel.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IFrageScoreAccess
{
    Task<FrageScore> GetFrageScore(string frageId, Lernalgorithmus lernalgorithmus);
    Task<List<FrageScore>> GetFrageScore(Thema thema, Lernalgorithmus lernalgorithmus);
    Task<List<FrageScore>> GetFrageScore(Kapitel kapitel, Lernalgorithmus lernalgorithmus);
    Task<List<FrageScore>> GetFrageScore(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus);
    Task<double> GetScoreSum(Kapitel kapitel, Lernalgorithmus lernalgorithmus);
    Task<double> GetScoreSum(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus);
    Task<double> GetScoreSumNoKapitel(Thema thema, Lernalgorithmus lernalgorithmus);
}
