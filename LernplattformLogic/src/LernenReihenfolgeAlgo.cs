/*
 * Serves questions in Nr order with random tie-breaking and stores each answer. GetNextFrage
 * cycles through FragenListe, loading a new FrageState for every step and appending it to
 * FragenHistory. SaveFrageAnswer checks that the answer belongs to the current history entry,
 * updates that question's FrageScore and inserts a Score record. GoToFrage keeps the list position
 * in step with the history.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

/// <summary>
/// Die Menge von Fragen sollen in einer spezifischen Reihenfolge abgearbeitet werden.<br />
/// Fragen müssen in Echtzeit aus den Toolkategorien geladen werden.
/// </summary>
public class LernenReihenfolgeAlgo :LernenBaseAlgo
{
    public override void Create()
    {
        FragenListe = FragenListe
            .OrderBy(x => x.Item1.Nr)
            .ThenBy(x => new Random().Next())
            .ToList();
    }

    public override async Task<FrageState?> GetNextFrage()
    {
        if (FragenHistory.Count > FragenHistoryIndex + 1)
        {
            FragenHistoryIndex++;
            return FragenHistory[FragenHistoryIndex];
        }

        if (FragenIndex >= FragenListe.Count - 1)
            FragenIndex = 0;
        else
            FragenIndex++;

        var nextFrage = FragenListe[FragenIndex].Item1;
        // Unlike LernenPruefungAlgo, a question met again in a later round gets a fresh
        // FrageState, so it can appear several times in the history.
        var ergebnis = await LoadFrageState(nextFrage);
        FragenHistory.Add(ergebnis);
        FragenHistoryIndex++;
        return ergebnis;
    }

    public override async Task<FrageState?> GoToFrage(string frageId)
    {
        var ergebnis = await base.GoToFrage(frageId);
        FragenIndex = FragenListe.FindIndex(x => x.Item1.obj_id == frageId);
        return ergebnis;
    }

    public override async Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null)
    {
        // An already answered entry that is not the newest in the history is not scored again.
        if (FragenHistory.Count > FragenHistoryIndex + 1 && FragenHistory[FragenHistoryIndex].IsAnswered)
            return;
        // The answered question must be the current history entry; otherwise the exception lists
        // both ids and the history position.
        if (FragenHistory[FragenHistoryIndex].Frage.obj_id == frage.obj_id)
            FragenHistory[FragenHistoryIndex].IsCorrect = correct;
        else
            throw new Exception("FragenHistory.Count " + FragenHistory.Count + " | FragenHistoryIndex " + FragenHistoryIndex
                + " | FragenHistory[FragenHistoryIndex].frageId " + FragenHistory[FragenHistoryIndex].Frage.obj_id + " | frage.obj_id " + frage.obj_id);
        var targetFrage = FragenListe.FirstOrDefault(x => x.Item1.obj_id == frage.obj_id);
        // ScoreVal is 1 or 0, and SaveTime is in Unix seconds, defaulting to the current UTC time.
        var newScore = new Score
            { frage_id = frage.obj_id, ScoreVal = correct ? 1 : 0, SaveTime = (saveTime ?? DateTime.UtcNow).ToUnixTimeSeconds(), Lernalgorithmus = Lernalgorithmus,
            SyncedFlag = 0};
        // The FrageScore is recomputed from this single new score only, then stored before the
        // Score row is inserted.
        targetFrage.Item2 = CalculateNewFrageScore(targetFrage.Item2, [newScore], []);
        await BasisFunc.Service<IGeneralAccess>().ReplaceOrUpdate<FrageScore>(targetFrage.Item2);
        await BasisFunc.Service<IGeneralAccess>().Insert<Score>(newScore);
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
        return DateTime.UtcNow.ToUnixTimeSeconds();
    }

    public override double CalculateScoreValue(IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
    {
        // Ordered newest first, so Last() is the earliest score; a single new score of 1 with no
        // earlier ones gives 1.
        var scores = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);

        if (!scores.Any()) return 0;
        return scores.Last().ScoreVal >= 0.99 ? 1 : 0;
    }
}
