/*
 * Chooses the next question for spaced repetition and scores answers. GetNextFrage replays history
 * entries ahead of the current index. Otherwise it sorts the pool, picks a random index that
 * favours the front among leading questions sharing one follow-up date, and appends the loaded
 * state to the history. SaveFrageAnswer recomputes the current question's FrageScore from the new
 * score and the last three stored ones, then writes both.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public class LernenTalvoraAlgo : LernenBaseAlgo
{
	public override async Task<FrageState> GetNextFrage()
	{
		if (FragenHistory.Count > FragenHistoryIndex + 1)
		{
			FragenHistoryIndex++;
			return FragenHistory[FragenHistoryIndex];
		}

		// Sorting a bool descending puts due, not fully learned questions first; ties go to the
		// earliest FollowUpDate, then to chance. New questions carry a negative FollowUpDate, so
		// they lead the non-due group.
		FragenListe = new List<(Frage Frage, FrageScore FrageScore)>(FragenListe.OrderByDescending(x => x.FrageScore.FollowUpDate > 0 && x.FrageScore.FollowUpDate <= DateTime.UtcNow.ToUnixTimeSeconds() && x.FrageScore.Score < 0.99).ThenBy(a => a.FrageScore.FollowUpDate).ThenBy(b => new Random().Next()));
		if (FragenListe.Count == 0) throw new Exception("Es gab ein fehler beim Fragekatalog downloaden. Bitte laden sie den Fragekatalog unter Profile neu runter.");

		var first = FragenListe.First();
		DateTime onlyDate = first.FrageScore.FollowUpDate.ToDateTime();

		int fragenCount = 1;
		// Counts the leading entries that share the first entry's follow-up date; the loop stops
		// before the last element.
		for (int i = 1; i < FragenListe.Count - 1; i++)
		{
			if (FragenListe[i].FrageScore.FollowUpDate.ToDateTime() != onlyDate)
			{
				break;
			}

			fragenCount++;
		}

		var index = -1;
		string? frageId = FragenHistory.Count == 0 ? string.Empty : FragenHistory[FragenHistoryIndex].Frage.obj_id;
		// Redraws until the index lies inside the pool and, when there is a choice, differs from
		// the current question. Example: fragenCount 4 and a draw of 1.2 give floor(1.2 * 4 * 0.5)
		// = 2.
		while (index >= FragenListe.Count || index < 0 || (FragenHistory.Count != 0 && FragenListe.Count > 1 && FragenListe[index].Frage.obj_id == frageId))
		{
			index = (int)Math.Floor(Math.Abs(RndGauss()) * Convert.ToDouble(fragenCount) * 0.5);
		}

		var frage = FragenListe[index].Frage;


		var currentFrageState = await LoadFrageState(frage);
		FragenHistory.Add(currentFrageState);
		// The first branch was not taken, so the index was on the last entry and now points at the
		// one just added.
		FragenHistoryIndex++;
		return currentFrageState;
	}

	private static double RndGauss()
	{
		double A, B;
		do
		{
			A = new Random().NextDouble();
			B = new Random().NextDouble();
		} while (A * B == 0);

		// Box–Muller form: sqrt(ln(1/A²)) equals sqrt(-2 ln A), giving a standard normal value;
		// draws where A or B is zero are repeated.
		return Math.Sqrt(Math.Log(1 / (A * A))) * Math.Sin(2 * Math.PI * B);
	}

	public override async Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null)
	{
		// An answered question reached by going back in the history is not scored again.
		if (FragenHistory.Count > FragenHistoryIndex + 1 && FragenHistory[FragenHistoryIndex].IsAnswered)
		{
			return;
		}

		if (FragenHistory[FragenHistoryIndex].Frage.obj_id != frage.obj_id)
		{
			throw new Exception("FragenHistory.Count " + FragenHistory.Count + " | FragenHistoryIndex " + FragenHistoryIndex + " | FragenHistory[FragenHistoryIndex].frageId " + FragenHistory[FragenHistoryIndex].Frage.obj_id + " | frage.obj_id " + frage.obj_id);
		}
		FragenHistory[FragenHistoryIndex].IsCorrect = correct;

		var frageInfo = FragenListe.FirstOrDefault(x => x.Frage.obj_id == frage.obj_id);
		var lastScores = await Service<IScoresAccess>().GetLastFrageScore(frage.obj_id, Lernalgorithmus, 3);

		Score newScore = new()
		{
			frage_id = frage.obj_id,
			ScoreVal = correct ? 1 : 0,
			SaveTime = (saveTime ?? DateTime.UtcNow).ToUnixTimeSeconds(),
			Lernalgorithmus = Lernalgorithmus,
			SyncedFlag = 0
		};

		CalculateNewFrageScore(frageInfo.FrageScore, new[] { newScore }, lastScores);

		await Service<IGeneralAccess>().ReplaceOrUpdate<FrageScore>(frageInfo.FrageScore);
		await Service<IGeneralAccess>().Insert<Score>(newScore);
	}

	public override int CalculateCorrectInRow(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
	{
		IEnumerable<Score> list = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
		// Adds the number of correct new scores (ScoreVal at least 0.98) to the stored count; a
		// wrong answer adds nothing.
		return frageScore.CorrectInRow + list.Count(x => newScoreList.Contains(x) && x.ScoreVal >= 0.98);
	}

	public override long CalculateNextLearnDate(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
	{
		IEnumerable<Score> list = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
		int correct3InRow = list.Take(3).Count(x => x.ScoreVal >= 0.98);
		// Correct answers among the newest three count only when the new answer is correct.
		// Rounded e^(n-1) gives 0 days for 0, 1 day for 1 and 3 days for 2; three or more gives
		// 999.
		int correctInRow = newScoreList.FirstOrDefault()?.ScoreVal >= 0.98 ? correct3InRow : 0;

		int fakFolgeTage = correctInRow switch
		{
			0 => (int)Math.Round(Math.Exp(correctInRow - 1)),
			>= 3 => 999,
			_ => (int)Math.Round(Math.Exp(correctInRow - 1)),
		};

		var now = DateTime.UtcNow;
		// Zero days brings the question back within 15 minutes; otherwise the date is moved back
		// by up to 3 hours.
		if (fakFolgeTage == 0)
		{
			double randomMinuteOffset = new Random().NextDouble() * 15;
			return now.AddMinutes(randomMinuteOffset).ToUnixTimeSeconds();
		}

		double randomHourOffset = new Random().NextDouble() * -3;
		return now.AddDays(fakFolgeTage).AddHours(randomHourOffset).ToUnixTimeSeconds();
	}

	public override double CalculateScoreValue(IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
	{
		IEnumerable<Score> list = lastScores.Concat(newScoreList).OrderByDescending(x => x.SaveTime);
		List<Score> listaux = list.Take(3).ToList();
		double newScoreValue = 0;
		for (int i = 0; i < listaux.Count; i++)
		{
			// The newest score is multiplied by 3, the next by 2 and the third by 1, each divided
			// by 6; the sum is then clamped to 0..1.
			newScoreValue += (listaux[i].ScoreVal * (3 - i)) / 6;
		}

		return newScoreValue < 0 ? 0.0 : (newScoreValue > 1 ? 1.0 : newScoreValue);
	}
}
