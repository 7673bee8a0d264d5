/*
 * Declares a learning algorithm: it is fed questions with their scores or states, then navigated
 * forward and back, jumped to by id, and it records answers. The calculation members derive a new
 * FrageScore, a correct-in-row count, a next learn date as a long and a score value from earlier
 * and new Score sequences.
 */
using Lernplattform.Database;
using Lernplattform.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface ILernenAlgo
    {
        Lernalgorithmus Lernalgorithmus { get; set; }

        /// <summary>
        /// Questions and their scores arrive as separate sequences.
        /// </summary>
        Task AddFragen(IEnumerable<Frage> frageListe, IEnumerable<FrageScore> frageScoreListe);
        Task AddFrageWithStatus(List<FrageState> frageStateList);
        void Create();
        bool ToggleFrageMarkieren(FrageState frageState);
        Task<FrageState> GetNextFrage();
        FrageState GetPreviousFrage();
        Task<FrageState> GoToFrage(string frageId);
        FrageState GetCurrentFrage();
        Task<FrageState> LoadFrageState(Frage frage);
        /// <summary>
        /// saveTime is nullable and defaults to null.
        /// </summary>
        Task SaveFrageAnswer(Frage frage, bool correct, DateTime? saveTime = null);
        FrageScore CalculateNewFrageScore(FrageScore frageScore, IEnumerable<Score> newScoreList, IEnumerable<Score> lastScores);
        /// <summary>
        /// The parameter order differs from CalculateNextLearnDate, which takes lastScores before
        /// newScoreList after frageScore the same way, but CalculateScoreValue has no frageScore.
        /// </summary>
        int CalculateCorrectInRow(FrageScore frageScore, IEnumerable<Score> lastScores, IEnumerable<Score> newScoreList);
        long CalculateNextLearnDate(FrageScore frageScore, IEnumerable<Score> lastScores, IEnumerable<Score> newScoreList);
        double CalculateScoreValue(IEnumerable<Score> lastScores, IEnumerable<Score> newScoreList);
        List<(Frage Frage, FrageScore Score)> GetFragenListe();
        List<FrageState> GetFrageHistory();
        int GetAnzahlNeueFragen();
        int GetAnzahlZuWiederholendenFragen();
    }
}
