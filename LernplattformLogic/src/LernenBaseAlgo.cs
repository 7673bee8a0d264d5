/*
 * Holds the state shared by the learning algorithms: a pool of questions paired with their scores,
 * a history of question states already shown, and an index into that history for the current
 * question. Subclasses choose the next question and supply the score formulas. This class fills
 * the pool, moves through the history, builds a question state with its answers and counts new and
 * due questions. A score counts as new when its FollowUpDate is DateTime.MinValue in Unix seconds.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public abstract class LernenBaseAlgo : BasisFunc, ILernenAlgo
{
	public Lernalgorithmus Lernalgorithmus { get; set; }

	/// <summary>
	/// Position of the current entry in FragenHistory; -1 until a question has been shown.
	/// </summary>
	protected int FragenHistoryIndex = -1;
	protected List<FrageState> FragenHistory = new();
	protected int FragenIndex = -1;
	protected List<(Frage Frage, FrageScore FrageScore)> FragenListe = new();

	public abstract Task<FrageState> GetNextFrage();

	public abstract Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null);

	public abstract int CalculateCorrectInRow(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores);

	public abstract long CalculateNextLearnDate(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores);

	public abstract double CalculateScoreValue(IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores);

	public virtual Task AddFragen(IEnumerable<Frage> frageListe, IEnumerable<FrageScore>? frageScoreListe)
    {
		// A question already in the pool is skipped, including a repeat within frageListe itself.
		// A question without a matching stored score gets a fresh one whose FollowUpDate marks it
		// as new.
		for (int i = 0; i < frageListe.Count(); i++)
		{
			Frage frage = frageListe.ElementAt(i);

			if (!FragenListe.Exists(x => x.Frage.obj_id == frage.obj_id))
			{
				FragenListe.Add((frage, frageScoreListe?.FirstOrDefault(x => x != null && x.frage_id == frage.obj_id)
					?? new FrageScore
					{ 
						frage_id = frage.obj_id, 
						Score = 0,
						CorrectInRow = 0,
						Lernalgorithmus = Lernalgorithmus,
						FollowUpDate = DateTime.MinValue.ToUnixTimeSeconds(),
					}
				));
			}
		}
		return Task.CompletedTask;
	}

	public virtual async Task AddFrageWithStatus(List<FrageState> frageStateList)
	{
		for (int i = 0; i < frageStateList.Count; i++)
		{
			FrageState frageState = frageStateList[i];
			// The state is appended to the history even when its question was already in the pool.
			// FragenHistoryIndex is left unchanged, so later calls to GetNextFrage step forward
			// through these entries.
			if (FragenListe.FindIndex(x => x.Frage.obj_id == frageState.Frage.obj_id) == -1)
			{
				var frageScore = await Service<IFrageScoreAccess>().GetFrageScore(frageState.Frage.obj_id, Lernalgorithmus);
				FragenListe.Add((frageState.Frage, frageScore ?? new FrageScore
					{
						frage_id = frageState.Frage.obj_id,
						Score = 0,
						CorrectInRow = 0,
						Lernalgorithmus = Lernalgorithmus,
						FollowUpDate = DateTime.MinValue.ToUnixTimeSeconds(),
					}
				));
			}
			FragenHistory.Add(frageState);
		}
	}

	public virtual void Create()
    {

    }

	public bool ToggleFrageMarkieren(FrageState frageState)
	{
		frageState.IsFrageMarkiert = !frageState.IsFrageMarkiert;
		// The same question can appear several times in the history, so the flag is copied to
		// every entry with its id.
		for (int i = 0; i < FragenHistory.Count; i++)
		{
			if (FragenHistory[i].Frage.obj_id == frageState.Frage.obj_id)
			{
				FragenHistory[i].IsFrageMarkiert = frageState.IsFrageMarkiert;
			}
		}
		return frageState.IsFrageMarkiert;
	}

	public virtual FrageState GetPreviousFrage()
	{
		if (FragenHistory.Count == 0)
		{
			throw new Exception("Cant get previous question because there is none");
		}
		// At the first entry the index stays at 0 and that entry is returned again.
		if (FragenHistoryIndex >= 1)
		{
			FragenHistoryIndex--;
		}

		return FragenHistory[FragenHistoryIndex];
	}

	public virtual async Task<FrageState> GoToFrage(string frageId)
	{
		FrageState? frageState = FragenHistory.LastOrDefault(a => a.Frage.obj_id == frageId);
		if (frageState != null)
		{
			FragenHistoryIndex = FragenHistory.LastIndexOf(frageState);
			return frageState;
		}

		// FirstOrDefault on the tuple list yields a pair of nulls for an unknown id, which the
		// check below turns into an ArgumentException.
		var frageInfo = FragenListe.FirstOrDefault(a => a.Frage.obj_id == frageId);
		Frage? frage = frageInfo.Frage;
		FrageScore? frageScore = frageInfo.FrageScore;
		if (frage == null && frageScore == null)
		{
			throw new ArgumentException("GoToFrage: Question not found");
		}

		FrageState currentFrageState = await LoadFrageState(frageInfo.Frage);
		FragenHistory.Add(currentFrageState);
		FragenHistoryIndex = FragenHistory.Count - 1;
		return currentFrageState;
	}

	public virtual FrageState GetCurrentFrage()
	{
		return FragenHistory[FragenHistoryIndex];
	}

	public async Task<FrageState> LoadFrageState(Frage frage)
	{
		var currentFrageState = new FrageState(frage)
		{
			Context = Lernalgorithmus,
			Antworten = await Service<IAntwortAccess>().GetAntworten(frage.obj_id)
		};
		currentFrageState.IsFrageGemerkt = await Service<IFrageAccess>().IsFrageGemerkt(frage.obj_id);

		Thema thema = await Service<IGeneralAccess>().GetObjectWhere<Thema>(x => x.obj_id == frage.Thema_id);

		// Answers are shuffled unless the Thema's setting asks to keep their order.
		if (!await Service<ISettingsFunc>().GetSetting<bool>(x => x.AntwortReihenfolgeBeibehalten, thema))
		{
			currentFrageState.Antworten = ListExtension.Shuffle(currentFrageState.Antworten);
		}

		return currentFrageState;
	}

	public virtual FrageScore CalculateNewFrageScore(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores)
	{
		// CorrectInRow is set first, so CalculateNextLearnDate already sees the updated value; the
		// passed instance is changed in place and returned.
		frageScore.CorrectInRow = CalculateCorrectInRow(frageScore, newScoreList, lastScores);
		frageScore.FollowUpDate = CalculateNextLearnDate(frageScore, newScoreList, lastScores);
		frageScore.Score = CalculateScoreValue(newScoreList, lastScores);
		return frageScore;
	}

	public virtual List<(Frage Frage, FrageScore Score)> GetFragenListe()
	{
		// Returns the field itself, not a copy; once a subclass reassigns FragenListe, references
		// returned earlier point at the old list.
		return FragenListe;
	}

	public virtual List<FrageState> GetFrageHistory()
	{
		return FragenHistory;
	}

	public int GetAnzahlNeueFragen()
	{
		return FragenListe.Count(x => x.FrageScore.FollowUpDate == DateTime.MinValue.ToUnixTimeSeconds());
	}

	public int GetAnzahlZuWiederholendenFragen()
	{
		// Due means the FollowUpDate has passed, the question is not new, and its Score is below
		// 0.99.
		return FragenListe
			.Count(x =>
				x.FrageScore.FollowUpDate <= DateTime.UtcNow.ToUnixTimeSeconds()
				&& x.FrageScore.FollowUpDate > DateTime.MinValue.ToUnixTimeSeconds()
				&& x.FrageScore.Score < 0.99);
	}
}
