/*
 * Picks the next question by weakness. Whenever no later history entry is waiting, GetNextFrage
 * re-sorts FragenListe by score and follow-up date and loads the top question. SaveFrageAnswer
 * records each answer as a Score and stores an updated FrageScore.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public class LernenSchnellAlgo : LernenBaseAlgo
{
    public override async Task<FrageState?> GetNextFrage()
    {
        if (FragenHistory.Count > FragenHistoryIndex + 1)
        {
            FragenHistoryIndex++;
            return FragenHistory[FragenHistoryIndex];
        }

        // Lowest Score comes first, then earliest FollowUpDate, with a random key breaking
        // remaining ties. The list must not be empty, since First() throws on an empty sequence.
        FragenListe = FragenListe
            .OrderBy(a => a.Item2.Score)
            .ThenBy(x => x.Item2.FollowUpDate)
            .ThenBy(x => new Random().Next())
            .ToList();
        var nextFrage = FragenListe.First().Item1;
        var ergebnis = await LoadFrageState(nextFrage);
        FragenHistory.Add(ergebnis);
        FragenHistoryIndex++;
        return ergebnis;
    }

    public override async Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null)
    {
        // Re-answering an already answered earlier entry while newer ones exist changes nothing.
        if (FragenHistory.Count > FragenHistoryIndex + 1 && FragenHistory[FragenHistoryIndex].IsAnswered)
            return;
        if (FragenHistory[FragenHistoryIndex].Frage.obj_id == frage.obj_id)
            FragenHistory[FragenHistoryIndex].IsCorrect = correct;
        else
            throw new Exception("FragenHistory.Count " + FragenHistory.Count + " | FragenHistoryIndex " + FragenHistoryIndex
                + " | FragenHistory[FragenHistoryIndex].frageId " + FragenHistory[FragenHistoryIndex].Frage.obj_id + " | frage.obj_id " + frage.obj_id);
        var targetFrage = FragenListe.FirstOrDefault(x => x.Item1.obj_id == frage.obj_id);
        var newScore = new Score
            { frage_id = frage.obj_id, ScoreVal = correct ? 1 : 0, SaveTime = (saveTime ?? DateTime.UtcNow).ToUnixTimeSeconds(), Lernalgorithmus = Lernalgorithmus,
            SyncedFlag = 0};
        // Earlier scores are not passed; only the new one is, together with the current
        // FrageScore.
        targetFrage.Item2 = CalculateNewFrageScore(targetFrage.Item2, [newScore], []);
        await BasisFunc.Service<IGeneralAccess>().ReplaceOrUpdate<FrageScore>(targetFrage.Item2);
        await BasisFunc.Service<IGeneralAccess>().Insert<Score>(newScore);
    }

    public override int CalculateCorrectInRow(FrageScore frageScore, IEnumerable<Score> newScoreList,
        IEnumerable<Score> lastScores)
    {
        var scores = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
        // With CorrectInRow 0 and one new score of 1, the result is 1; a new 0 leaves the count
        // unchanged.
        var correctCount = frageScore.CorrectInRow + scores.Count(x => newScoreList.Contains(x) && x.ScoreVal > 0.98);
        return correctCount;
    }

    public override long CalculateNextLearnDate(FrageScore frageScore, IEnumerable<Score> newScoreList,
        IEnumerable<Score> lastScores)
    {
        // Die Methode CalculateNextLearnDate wird für diese Klasse nicht verwendet und liefert einen Platzhalterwert.
        return DateTime.UtcNow.ToUnixTimeSeconds();
    }

    public override double CalculateScoreValue(IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
    {
        // Ordered newest first, so Last() takes the earliest score; no scores give 0.
        var scores = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
        if (!scores.Any()) return 0;
        return scores.Last().ScoreVal >= 0.99 ? 1 : 0;
    }
}
