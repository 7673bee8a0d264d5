/*
 * Runs an exam over a fixed question set. Create orders it once by Nr with random tie-breaking.
 * GetNextFrage walks it cyclically and keeps one FrageState per question in FragenHistory.
 * GoToFrage keeps the list position in step. Answers are not persisted.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

/// <summary>
///     Die Menge von Fragen sollen in einer spezifischen Reihenfolge abgearbeitet werden.<br />
///     Die Fragen werden ausschließlich für diese Quizzeinheit geladen und "snapshoten".
/// </summary>
public class LernenPruefungAlgo : LernenBaseAlgo
{
    public override void Create()
    {
        // Ties on Nr get a random key per element, so for Nr 1, 1, 2 both Nr 1 questions come
        // first in random order.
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

        // With 3 questions and FragenIndex 2, the next index wraps to 0.
        if (FragenIndex >= FragenListe.Count - 1)
            FragenIndex = 0;
        else
            FragenIndex++;

        var nextFrage = FragenListe[FragenIndex].Item1;
        // Reusing an existing FrageState keeps answers given earlier in this exam instead of
        // reloading them.
        var index = FragenHistory.FindIndex(x => x.Frage.obj_id == nextFrage.obj_id);
        FrageState? ergebnis = null;
        if (index == -1)
        {
            ergebnis = await LoadFrageState(nextFrage);
            FragenHistory.Add(ergebnis);
            FragenHistoryIndex++;
        }
        else
        {
            ergebnis = FragenHistory[index];
            FragenHistoryIndex = index;
        }

        return ergebnis;
    }

    public override async Task<FrageState?> GoToFrage(string frageId)
    {
        var ergebnis = await base.GoToFrage(frageId);
        // An unknown id gives -1, so the next GetNextFrage moves to index 0.
        FragenIndex = FragenListe.FindIndex(x => x.Item1.obj_id == frageId);
        return ergebnis;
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
        // With CorrectInRow 2 and new values 1 and 0, the result is 3.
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
        // Only lastScores is read, and its final element decides.
        if (!lastScores.Any()) return 0;
        return lastScores.Last().ScoreVal >= 0.99 ? 1 : 0;
    }
}
