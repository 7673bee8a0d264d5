/*
 * Selects which questions of a topic a learner gets, for practice or for an exam. Each question is
 * matched to its chapter and subchapter from the filtered chapter lists. It is dropped if the
 * topic is unbought and neither is a trial chapter. In exam mode it is counted against a
 * per-chapter or per-topic cap, and surplus questions are kept aside to top up a short exam. An
 * unbought topic with no trial questions falls back to a percentage of the list.
 */
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic
{
    public class FrageFilterFunc : BasisFunc, IFrageFilterFunc
    {
        public async Task<List<Frage>> FilterFrageList(Thema thema, IEnumerable<Frage>? frageList = null, IEnumerable<Kapitel>? kapitelList = null, IEnumerable<Unterkapitel>? unterkapitelList = null, bool isPruefung = false, bool ignoreFrageCount = false)
        {
            // Without a given list, all questions of the topic are loaded.
            if(frageList == null)
                frageList = await Service<IFrageAccess>().GetFragen(thema);
            // Shuffling first makes the caps below keep a random selection rather than the first
            // questions in stored order.
            if(isPruefung)
                frageList = ListExtension.Shuffle(frageList);

            IEnumerable<Kapitel> kapitelResult = await Service<IKapitelFilterFunc>().FilterKapitelList(thema, kapitelList, isPruefung);
            Stack<Kapitel> kapitels = new Stack<Kapitel>(kapitelResult);

            IEnumerable<Unterkapitel> unterkapitelResult = await Service<IKapitelFilterFunc>().FilterUnterkapitelList(thema, unterkapitelList, isPruefung);
            Stack<Unterkapitel> unterkapitels = new Stack<Unterkapitel>(unterkapitelResult);

            // If both filters yield nothing, every question passes the chapter check instead of
            // none.
            bool ignoreKapitelCheck = kapitels.Count == 0 && unterkapitels.Count == 0;
            bool hasBoughtThema = await Service<IAccountFunc>().IsThemaBought(thema);
            Kapitel? kapitel = null;
            Unterkapitel? unterkapitel = null;
            Dictionary<string, int> pruefungFragenPerKapitelId = new();

            List<Frage> fragen = new();
            List<Frage> additionalfragen = new();

            for (int i = 0; i < frageList.Count(); i++)
            {
                Frage frage = frageList.ElementAt(i);

                // The chapter is looked up again only when the question's chapter id changes; a
                // chapter missing from the filtered list gives null.
                if (kapitel?.obj_id != frage.Kapitel_id)
                    kapitel = kapitels.FirstOrDefault(x => x.obj_id == frage.Kapitel_id);

                if (unterkapitel?.obj_id != frage.Unterkapitel_id)
                {
                    unterkapitel = unterkapitels.FirstOrDefault(x => x.obj_id == frage.Unterkapitel_id);
                    // A question whose own chapter was not found still gets one through its
                    // subchapter's chapter.
                    if (kapitel == null)
                        kapitel = kapitels.FirstOrDefault(x => x.obj_id == unterkapitel?.Kapitel_id);
                }
                if (!hasBoughtThema && kapitel?.IsProbekapitel != true && unterkapitel?.IsProbekapitel != true)
                    continue;

                if (kapitel != null || unterkapitel != null || ignoreKapitelCheck)
                {
                    if (isPruefung)
                    {
                        if (frage.Fragentyp == FragenTyp.Freitext)
                            continue;

                        if (thema.PruefungKapitelweise == 1)
                        {
                            // Prüfung aus Kapitel lernen
                            if (kapitel == null || kapitel.IsPruefung == 0)
                                continue;

                            // With a chapter cap of 3, the first three questions count 1, 2 and 3,
                            // and a fourth goes to the surplus list; ignoreFrageCount lifts the
                            // cap.
                            if (pruefungFragenPerKapitelId.TryGetValue(kapitel.obj_id, out int value))
                            {
                                // der erste Fall trifft seltener ein, deshalb wird zuerst getestet ob schon alle Fragen vorhanden sind
                                if (value >= kapitel.PruefungAnzFragen && !ignoreFrageCount)
                                {
                                    additionalfragen.Add(frage);
                                    continue;
                                }

                                pruefungFragenPerKapitelId[kapitel.obj_id] += 1;
                            }
                            else
                                pruefungFragenPerKapitelId[kapitel.obj_id] = 1;
                        }
                        else
                        {
                            if (pruefungFragenPerKapitelId.TryGetValue(thema.obj_id, out int value))
                            {
                                // A topic cap of zero or less means no limit, so every question is
                                // counted and kept.
                                if (thema.PruefungAnzFragen > 0 && value >= thema.PruefungAnzFragen && !ignoreFrageCount)
                                {
                                    additionalfragen.Add(frage);
                                    continue;
                                }

                                pruefungFragenPerKapitelId[thema.obj_id] += 1;
                            }
                            else
                                pruefungFragenPerKapitelId[thema.obj_id] = 1;
                        }
                    }
                    else if(kapitel?.IsPruefungOnly == true)
                    {
                        continue;
                    }

                    fragen.Add(frage);
                }
            }

            if (isPruefung)
            {
                // An exam short of the topic's count is topped up from the surplus in list order;
                // for example, 15 of 20 takes 5 more.
                if (fragen.Count < thema.PruefungAnzFragen)
                    fragen.AddRange(additionalfragen.Take(thema.PruefungAnzFragen - fragen.Count));
            }
            else if(!hasBoughtThema && fragen.Count == 0)
            {
                float prozent = thema.ProbeProzent > 0f ? thema.ProbeProzent : 0.25f;
                int add = await Service<IFrageAccess>().GetFrageAnzahl(thema);
                // Takes the lowest-id share of the list. With 42 questions at the default 0.25,
                // Convert.ToInt32 rounds 10.5 to even and gives 10.
                return frageList.OrderBy(a => a.obj_id).Take(Convert.ToInt32(prozent * add)).ToList();
            }
            
            return fragen;
        }
    }
}
