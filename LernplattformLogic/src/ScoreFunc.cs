/*
 * Pairs each question of a topic, chapter or subchapter with its score record, builds a day-by-day
 * progress series and resets a topic's learning state. Score sums and score lists come from
 * IFrageScoreAccess and questions from IFrageAccess. The GetFrageAndFrageScore overloads first
 * fill in a missing Thema from IAccountFunc and a missing Lernalgorithmus from the topic's
 * settings, then hand both lists to JoinFrageAndFrageScore. CalculateTagesscore adds up each
 * question's score history day by day, using the algorithm object from ILernsystemFunc.
 * ResetLernstand reads the algorithm setting before clearing the stored state, then sets both sync
 * timestamps to DateTime.MinValue.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public class ScoreFunc : BasisFunc, IScoreFunc
    {
        public Task<double> GetScoreSum(Kapitel kapitel, Lernalgorithmus lernalgorithmus)
        {
            return Service<IFrageScoreAccess>().GetScoreSum(kapitel, lernalgorithmus);
        }

        public Task<double> GetScoreSum(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus)
        {
            return Service<IFrageScoreAccess>().GetScoreSum(unterkapitel, lernalgorithmus);
        }

        public Task<double> GetScoreSumNoKapitel(Thema thema, Lernalgorithmus lernalgorithmus)
        {
            return Service<IFrageScoreAccess>().GetScoreSumNoKapitel(thema, lernalgorithmus);
        }

        public virtual async Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Thema currentThema, Lernalgorithmus? lernalgorithmus = null)
        {
            lernalgorithmus ??= await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, currentThema);

            var frageListe = await Service<IFrageAccess>().GetFragen(currentThema);

            var frageScoreListe = await Service<IFrageScoreAccess>().GetFrageScore(currentThema, lernalgorithmus.Value);

            var resultListe = JoinFrageAndFrageScore(frageListe, frageScoreListe, currentThema, lernalgorithmus.Value);

            return resultListe;
        }

        public virtual async Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Kapitel kapitel, Thema? currentThema = null, Lernalgorithmus? lernalgorithmus = null)
        {
            // The `??` binds as currentThema ??= (await GetCurrentThema() ?? throw), so the
            // exception fires only when no Thema was passed and no current topic is set.
            currentThema ??= await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");

            lernalgorithmus ??= await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, currentThema);

            var frageListe = await Service<IFrageAccess>().GetFragen(kapitel);

            var frageScoreListe = await Service<IFrageScoreAccess>().GetFrageScore(kapitel, lernalgorithmus.Value);

            var resultListe = JoinFrageAndFrageScore(frageListe, frageScoreListe, currentThema, lernalgorithmus.Value);

            return resultListe;
        }

        public virtual async Task<IEnumerable<(Frage Frage, FrageScore FrageScore)>> GetFrageAndFrageScore(Unterkapitel unterkapitel, Thema? currentThema = null, Lernalgorithmus? lernalgorithmus = null)
        {
            currentThema ??= await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");

            lernalgorithmus ??= await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, currentThema);

            var frageListe = await Service<IFrageAccess>().GetFragen(unterkapitel);

            var frageScoreListe = await Service<IFrageScoreAccess>().GetFrageScore(unterkapitel, lernalgorithmus.Value);

            var resultListe = JoinFrageAndFrageScore(frageListe, frageScoreListe, currentThema, lernalgorithmus.Value);

            return resultListe;
        }

        /// <summary>
        /// The Select is deferred, so every enumeration searches frageScoreListe again (questions ×
        /// scores per pass) and builds new fallback records. If several scores share a frage_id,
        /// the first one wins.
        /// </summary>
        private static IEnumerable<(Frage frage, FrageScore fscore)> JoinFrageAndFrageScore(IEnumerable<Frage> frageListe, IEnumerable<FrageScore> frageScoreListe, Thema thema, Lernalgorithmus lernalgorithmus)
        {
            return frageListe.Select(item =>
            {
                Frage? frage = item;
                FrageScore? frageScore = frageScoreListe.FirstOrDefault(x => x.frage_id == item.obj_id);

                if (frageScore == null)
                {
                    // A question with no stored score gets a zeroed in-memory record on the chosen
                    // algorithm. Its follow-up date is DateTime.MinValue in Unix seconds. Nothing
                    // is saved here.
                    frageScore = new FrageScore
                    {
                        frage_id = item.obj_id,
                        Score = 0.0,
                        CorrectInRow = 0,
                        Lernalgorithmus = lernalgorithmus,
                        FollowUpDate = DateTime.MinValue.ToUnixTimeSeconds(),
                    };
                }

                return (frage, frageScore);
            });
        }

        /// <summary>
        /// Returns one Tageswert per day, from the earliest score day through today (UTC date).
        /// Each Score is cumulative: 100 / fragenCount times the sum of every question's latest
        /// value, rounded by Convert.ToInt32 to the nearest even number on ties. Example:
        /// fragenCount 4 and values 1.0 and 0.5 give 25 × 1.5 = 37.5, which becomes 38.
        /// </summary>
        public List<Tageswert> CalculateTagesscore(Lernalgorithmus lernalgorithmus, double fragenCount, IEnumerable<Score> scores)
        {
            var algo = Service<ILernsystemFunc>().GetPlainLernalgorythmus(lernalgorithmus);

            var result = new List<Tageswert>();

            // Keys are calendar dates. The loop below unpacks each value as (question id, that
            // question's scores on the day).
            var scoresGrouped = scores.GroupBy(x => x.SaveTime.ToDateTime().Date)
                .ToDictionary(g => g.Key, g => g.SplitListByEquality(x => x.frage_id));
            
            // allScores collects every score seen so far for each question. allScoreValue holds
            // each question's most recent computed value. Together they carry the total forward
            // across days.
            Dictionary<string, List<Score>> allScores = [];
            Dictionary<string, double> allScoreValue = [];

            // With no scores at all, the series starts six days back, so seven zero-score days are
            // returned.
            var start = scoresGrouped.Count == 0 ? DateTime.UtcNow.Date.AddDays(-6) : scoresGrouped.Min(x => x.Key);

            for (var day = start; day <= DateTime.UtcNow.Date; day = day.AddDays(1))
            {
                // A day without scores repeats the running total with zero correct and false
                // answers, or 0 when fragenCount is 0.
                if (!scoresGrouped.TryGetValue(day, out var daySorted))
                {
                    result.Add(new Tageswert
                    {
                        Correct = 0,
                        False = 0,
                        Score = fragenCount == 0 ? 0 : (Convert.ToInt32((100.0 / fragenCount) * allScoreValue.Sum(x => x.Value))),
                        Savetime = day.Date.ToUnixTimeSeconds(),
                    });

                    continue;
                }

                var ts = new Tageswert();

                foreach (var (fid, list) in daySorted)
                {
                    if (allScores.TryGetValue(fid, out var forKey))
                    {
                        forKey.AddRange(list);
                    }
                    else
                    {
                        // Stores the day's list itself, and later days append to that same list
                        // object.
                        allScores[fid] = list;
                    }

                    // Correct counts ScoreVal of at least 0.98 and False counts exactly 0.0, so
                    // values in between count toward neither.
                    ts.Correct += list.Count(x => x.ScoreVal >= 0.98);
                    ts.False += list.Count(x => x.ScoreVal == 0.0);

                    // The value is recomputed from the question's whole history up to this day,
                    // with an empty collection as the first argument.
                    allScoreValue[fid] = algo.CalculateScoreValue([], allScores[fid]);
                }

                ts.Savetime = day.Date.ToUnixTimeSeconds();
                ts.Score = (Convert.ToInt32((100.0 / fragenCount) * allScoreValue.Sum(x => x.Value)));

                result.Add(ts);
            }

            return result;
        }

        public async Task ResetLernstand(Thema thema)
        {
            // Read before the reset because ResetLernstand needs the topic's algorithm.
            var lernalgoritmus = await Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, thema);

            await Service<IThemaAccess>().ResetLernstand(thema, lernalgoritmus);

            var settingService = Service<ISettingsFunc>();
            await settingService.SetSetting(x => x.LastGemerkteFragenSync, DateTime.MinValue, thema);
            await settingService.SetSetting(x => x.LastScoreSync, DateTime.MinValue, thema);
        }
    }
}
