/*
 * Replays the questions already in FragenHistory as a closed loop, without loading or reordering
 * anything. It ignores answers, so the finished exam can be browsed unchanged.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public class LernenPruefungFinishAlgo : LernenBaseAlgo
{
    public override Task<FrageState?> GetNextFrage()
    {
        // Forward wraps from the last entry to the first; with 3 entries, index 2 becomes 0. The
        // history must not be empty, or the indexing throws.
        if (FragenHistoryIndex < FragenHistory.Count - 1)
            FragenHistoryIndex++;
        else if (FragenHistoryIndex >= FragenHistory.Count - 1)
            FragenHistoryIndex = 0;
        return Task.FromResult(FragenHistory[FragenHistoryIndex]);
    }

    public override FrageState? GetPreviousFrage()
    {
        // Backward wraps from the first entry to the last; with 3 entries, index 0 becomes 2.
        if (FragenHistoryIndex > 0)
            FragenHistoryIndex--;
        else if (FragenHistoryIndex == 0) FragenHistoryIndex = FragenHistory.Count - 1;
        return FragenHistory[FragenHistoryIndex];
    }

    public override Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null)
    {
        // Fragen Lernfortschritt wird nicht gespeichert
        return Task.CompletedTask;
    }

    public override int CalculateCorrectInRow(FrageScore frageScore, IEnumerable<Score> newScoreList,
        IEnumerable<Score> lastScores)
    {
        var scores = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
        var correctCount = frageScore.CorrectInRow + scores.Count(x => newScoreList.Contains(x) && x.ScoreVal > 0.98);
        return correctCount;
    }

    public override long CalculateNextLearnDate(FrageScore frageScore, IEnumerable<Score> newScoreList,
        IEnumerable<Score> lastScores)
    {
        // Die Methode CalculateNextLearnDate wird für diese Klasse nicht verwendet und liefert einen Platzhalterwert.
        return DateTime.MaxValue.ToUnixTimeSeconds();
    }

    public override double CalculateScoreValue(IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
    {
        // No earlier scores give 0; otherwise the final one gives 1 at 0.99 or more.
        if (!lastScores.Any()) return 0;
        return lastScores.Last().ScoreVal >= 0.99 ? 1 : 0;
    }
}
