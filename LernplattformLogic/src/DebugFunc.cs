/*
 * Seeds a new learning system for one topic with simulated answers spread over past days. Each
 * answer is fetched from the learning algorithm and saved as right or wrong with a backdated
 * timestamp.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public class DebugFunc : BasisFunc, IDebugFunc
    {
        public async Task CreateFakeScore(Thema thema, int anzahlFragen, double percentCorrect, int overDays)
        {
            ILernsystemFunc lernsystemFunc = Service<ILernsystemFunc>();
            await lernsystemFunc.CreateLernsystem();

            await lernsystemFunc.AddThema(thema);
            ILernenAlgo lernenAlgo = lernsystemFunc.CreateLernalgorythmus();

            int restquestions = anzahlFragen;
            int[] fragenPerDay = new int[overDays];
            for (int i = 0; i != overDays - 2; i++)
            {
                // For 100 questions over 5 days, each draw lies between 10 and 100, 50, 33 or 25,
                // because the inner divisor is 1 to 4. The loop fills days 0 to overDays-3, so day
                // overDays-2 keeps 0.
                int day = Random.Shared.Next(anzahlFragen / overDays/ 2, anzahlFragen / Random.Shared.Next(1, overDays));
                fragenPerDay[i] = day;
                restquestions -= day;
            }
            fragenPerDay[overDays - 1] = restquestions;


            for (int day = 0; day < overDays; day++)
            {
                int frageCount = 0;
                while (frageCount < fragenPerDay[day])
                {
                    // Day 0 is today and day n is n days back; only the date is kept, and the time
                    // of day is random.
                    DateTime save = DateTime.UtcNow.AddDays(-day);
                    DateTime saveTime = new DateTime(save.Year, save.Month, save.Day, Random.Shared.Next(1,24), Random.Shared.Next(1, 60), Random.Shared.Next(1, 60));
                    FrageState frageState = await lernenAlgo.GetNextFrage();
                    // A random 0–99 below percentCorrect counts as right, so a value of 70 gives
                    // about 70 % correct.
                    await lernenAlgo.SaveFrageAnswer(frageState.Frage, Random.Shared.Next(0, 100) < percentCorrect, saveTime);

                    frageCount++;
                }
            }
        }
    }
}
