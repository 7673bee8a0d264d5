/*
 * Declares bulk insertion of Score rows and three reads per Lernalgorithmus: the latest rows for a
 * Frage up to a limit, all rows for a Thema, or only the unsynced ones.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IScoresAccess
{
    Task InsertScoreList(IEnumerable<Score> scores);
    Task<List<Score>> GetLastFrageScore(string frageId, Lernalgorithmus lernalgorithmus, int limit);
    Task<List<Score>> GetScores(Thema thema, Lernalgorithmus lernalgorithmus);
    Task<List<Score>> GetNonSyncScores(Thema thema, Lernalgorithmus lernalgorithmus);
}
