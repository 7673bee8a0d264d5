/*
 * Builds and grades exams for a Thema. GetNewPruefungsFragen returns the exam-filtered questions,
 * but only when exams are active for the Thema. PruefungAuswerten checks each answered question
 * from the algorithm's history and counts correct answers per Kapitel. It compares those counts
 * with pass thresholds for the whole Thema or per Kapitel, then records every exam question with
 * the user's input. Finally it saves the PruefungAuswertung and returns whether the exam was
 * passed. The threshold, duration and selection helpers are virtual and can be overridden.
 */
using System.Data.Common;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic.Dtos;

namespace Lernplattform.Logic
{
    public class PruefungFunc : BasisFunc, IPruefungFunc
    {
        public virtual async Task<List<Frage>> GetNewPruefungsFragen(Thema thema)
        {
            // Only the value 1 counts as active; any other value throws with the key string as its
            // message.
            if (thema.PruefungAktiv != 1)
            {
                throw new InvalidOperationException("KeinePruefung_vorhanden");
            }

            return await Service<IFrageFilterFunc>().FilterFrageList(thema, null, null, null, true);
        }

        public virtual async Task<bool> PruefungAuswerten(Thema thema, ILernenAlgo pruefungAlgo)
        {
            // alleFragen holds every exam question, while fragen holds only the answered states,
            // so totals use the first and correct counts the second.
            List<(Frage, FrageScore)> alleFragen = pruefungAlgo.GetFragenListe();
            List<FrageState> fragen = pruefungAlgo.GetFrageHistory();
            Dictionary<string, int> correct = new(); // Kapitelid, correct
            IFragelernenFunc fragelernenFunc = Service<IFragelernenFunc>();
            for (int i = 0; i < fragen.Count; i++)
            {
                FrageState frageState = fragen[i];
                fragelernenFunc.GetFragetypAlgo(frageState.Frage.Fragentyp).CheckAnswer(frageState);

                // Questions without a Kapitel are grouped under their Thema id.
                var kapitelId = string.IsNullOrEmpty(frageState.Frage.Kapitel_id) ? frageState.Frage.Thema_id : frageState.Frage.Kapitel_id;
                // A group is created with 0 before counting, so a Kapitel whose answers were all
                // wrong still gets an evaluation item.
                if (!correct.ContainsKey(kapitelId))
                {
                    correct.Add(kapitelId, 0);
                }
                if (frageState.IsCorrect)
                {
                    correct[kapitelId]++;
                }
            }
            PruefungAuswertung result = new()
            {
                thema_id = thema.obj_id,
                AnzahlFragen = alleFragen.Count,
                AnzahlFragenRichtig = correct.Select(a => a.Value).Sum(),
                SaveTime = DateTime.Now.ToUnixTimeSeconds()
            };
            
            // The whole-Thema threshold is computed in both branches, because it is also applied
            // after the per-Kapitel evaluation.
            int themaBestandenBei = GetThemaBestandenBei(thema, alleFragen.Count);
            var kapitelList = await Service<IKapitelAccess>().GetKapitelListPruefung(thema.obj_id);
            // Whole-Thema mode yields a single item with KapitelNr 0 and the Thema threshold.
            if (!IsPruefungAuswertungKapitelweise(thema, kapitelList)) // wenn thema nicht kapitelweise. auswertung für das ganze thema
            {
                result.BestandenBei = themaBestandenBei;
                var corrections = correct.Select(a => a.Value).Sum();
                PruefungAuswertungItem auswertungItem = new()
                {
                    AnzahlFragen = alleFragen.Count,
                    BestandenBei = themaBestandenBei,
                    Name = thema.Bezeichnung,
                    KapitelNr = 0,
                    RichtigBeantwortet = corrections,
                    Bestanden = themaBestandenBei <= corrections
                    
                };
                result.Auswertung.Add(auswertungItem);
            } 
            else
            {
                // bestanden-bei aller kapitel
                var bestandenBeiDict = kapitelList.ToDictionary(x => x.obj_id, x => x.PruefungKorrekt);
                // Only groups with answered questions get an item; a key with no matching Kapitel
                // gets threshold 0, an empty name and Nr 0.
                foreach (var key in correct.Keys)
                {
                    var kapitel = kapitelList.FirstOrDefault(a => a.obj_id == key);
                    if (!bestandenBeiDict.TryGetValue(key, out int kapitelBestandenBei))
                    {
                        kapitelBestandenBei = 0;
                    }
                    // The overall threshold becomes the sum of the Kapitel thresholds, e.g. 3 and
                    // 4 give 7.
                    result.BestandenBei += kapitelBestandenBei;
                    PruefungAuswertungItem auswertungItem = new()
                    {
                        AnzahlFragen = alleFragen.Where(a => a.Item1.Kapitel_id == key).Count(),
                        BestandenBei = kapitelBestandenBei,
                        Name = kapitel?.Bezeichnung ?? "",
                        KapitelNr = kapitel?.Nr ?? 0,
                        RichtigBeantwortet = correct[key],
                        Bestanden =  kapitelBestandenBei <= correct[key]
                    };
                    result.Auswertung.Add(auswertungItem);
                }
            }

            // setze Themenauswertung-Übersicht
            result.Bestanden = true;
            // The exam fails if any single item has fewer correct answers than its threshold.
            for (int i = 0; i < result.Auswertung.Count; i++)
            {
                if (result.Auswertung[i].BestandenBei > result.Auswertung[i].RichtigBeantwortet)
                {
                    result.Bestanden = false;
                }
            }

            // das thema auch ausgewertet werden soll als ganzes (unabhängig ob kapitelweise ausgewertet wurde)
            if (themaBestandenBei > result.BestandenBei)
            {
                // A Thema threshold above the Kapitel sum still applies: with Kapitel thresholds
                // 3+4=7, a Thema threshold of 8 and 3+4 correct, every Kapitel passes, yet 7 < 8
                // fails the exam.
                result.BestandenBei = themaBestandenBei;
                if (result.Bestanden)
                {
                    result.Bestanden = result.AnzahlFragenRichtig >= result.BestandenBei;
                }
            }

            // erstelle PruefungAuswertungAntwort für die einzelnen fragen (mit der eingabe des nutzers)
            for (int i = 0; i < alleFragen.Count; i++)
            {
                var frage = alleFragen[i].Item1;
                // Unanswered questions get an empty input.
                string userInput = fragen.FirstOrDefault(x => x.Frage.obj_id == frage.obj_id)?.UserInput ?? "";

                // Nr is the 1-based position in the exam order.
                result.Antworten.Add(new PruefungAuswertungAntwort()
                {
                    frage_id = frage.obj_id,
                    ResolveParams = userInput,
                    Nr = i + 1
                });
            }

            // The result is saved before the pass flag is returned.
            await Service<IPruefungAuswertungAccess>().Save(result);

            return result.Bestanden;
        }

        /// <summary>
        /// Wieviele Fragen müssen für bestehen mindestens richtig sein?
        /// </summary>
        /// <param name="anzahlPruefungsfragen"></param>
        /// <returns></returns>
        protected virtual int GetThemaBestandenBei(Thema thema, int anzahlPruefungsfragen)
        {
            // A non-zero absolute count wins; otherwise the percentage applies, e.g. 30 questions
            // at 60 give 18, and Convert.ToInt32 rounds halves to even, so 25 at 70 (17.5) gives
            // 18.
            if (thema.PruefungKorrekt != 0)
            {
                return thema.PruefungKorrekt;
            }
            return Convert.ToInt32(anzahlPruefungsfragen * thema.PruefungKorrektProz / 100d);
        }

        /// <summary>
        /// Soll die Prüfung Kapitelweise ausgewertet werden?
        /// </summary>
        /// <param name="thema"></param>
        /// <param name="kapitel"></param>
        /// <returns></returns>
        public virtual bool IsPruefungAuswertungKapitelweise(Thema thema, IEnumerable<Kapitel> kapitel)
        {
            // The flag alone is not enough: if every Kapitel threshold is 0, the sum is 0 and the
            // exam is graded as a whole.
            if (thema.PruefungKapitelweise == 1)
            {
                var sum = kapitel.Sum(a => a.PruefungKorrekt);
                return sum > 0;
            }
            return false;
        }
        
        public virtual Task<int> GetPruefungsdauer(Thema thema)
        {
            // Returns the duration stored on the Thema, wrapped in an already completed task.
            return Task.FromResult(thema.PruefungDauer);
        }

        #region Pruefungsauswahl
        public virtual List<Dtos.PruefungAuswahl> GetPruefungAuswahl()
        {
            // The base class offers no exam choices.
            return new List<PruefungAuswahl>();
        }

        /// <summary>
        /// Es gibt Tests, bei denen die KapitelList nicht vom Nutzer gewählt werden kann, sondern vordefiniert ist.
        /// <para>
        /// Die Funktion gibt die vordefinierte Liste wenn sie existiert, ansonsten eine leere Liste
        /// </para>
        /// </summary>
        /// <returns></returns>
        public virtual List<KapitelSelection> GetPredefinedKapitels()
        {
            return new List<KapitelSelection>();
        }
        # endregion
    }
}
