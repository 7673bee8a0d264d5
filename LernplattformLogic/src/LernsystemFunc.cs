/*
 * Sets up a learning session and fills it with questions. CreateLernsystem picks a learning mode,
 * either the one passed in or the one stored in the settings of the current Thema, and resolves
 * the matching algorithm into LernenAlgo. The Add methods then feed that algorithm, from a whole
 * Thema, a Kapitel, an Unterkapitel, a given list, or stored exam answers. Each of them filters
 * the questions, keeping exam questions only when the mode is Pruefung, and pairs them with the
 * stored scores for that mode. CreateLernsystem must run first, because every other method throws
 * while LernenAlgo is null; CreateLernalgorythmus then finalizes the algorithm and hands it out.
 */
using System.Formats.Asn1;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;

namespace Lernplattform.Logic
{
    public class LernsystemFunc : BasisFunc, ILernsystemFunc
    {
        /// <summary>
        /// Mode chosen in CreateLernsystem; the Add methods use it to pick which stored scores to
        /// load and whether to restrict to exam questions.
        /// </summary>
        public Lernalgorithmus Lernalgorithmus { get; private set; }
        public List<Frage> FrageListe { get; private set; }
        /// <summary>
        /// Stays null until CreateLernsystem has run, which is what the guard in every Add method
        /// and in CreateLernalgorythmus checks.
        /// </summary>
        public ILernenAlgo? LernenAlgo { get; private set; }
        
        public LernsystemFunc()
        {
            FrageListe = new();
            LernenAlgo = null;
        }

        /// <summary>
        /// When no mode is given, the setting of the current Thema is used; an ArgumentException is
        /// thrown if no current Thema is set.
        /// </summary>
        public async Task CreateLernsystem(Lernalgorithmus? lernalgorithmus = null)
        {
            if( lernalgorithmus == null)
            {
                // also der im Thema hinterlegte lernalgorithmus
                Thema currentThema = await Service<IAccountFunc>().GetCurrentThema() 
                        ?? throw new ArgumentException("No current thema set");
                lernalgorithmus = await Service<ISettingsFunc>().GetSetting(s => s.Lernalgorithmus, currentThema);
            }
            // Unwraps the nullable value obtained above.
            Lernalgorithmus = (Lernalgorithmus)lernalgorithmus;
            LernenAlgo = GetPlainLernalgorythmus(Lernalgorithmus); // exception if unknown
            // Talvora and Marks resolve to the same algorithm service, so the mode is stored on
            // the instance to keep them distinguishable.
            LernenAlgo.Lernalgorithmus = Lernalgorithmus;
        }


        /// <summary>
        /// Maps a mode to its algorithm service, with Talvora and Marks sharing one; any other
        /// value throws NotImplementedException carrying the enum name.
        /// </summary>
        public ILernenAlgo GetPlainLernalgorythmus(Lernalgorithmus lernalgorithmus)
        {
            switch (lernalgorithmus)
            {
                case Lernalgorithmus.Talvora:
                // a tapped bookmark (FragesuchePage) learns its list as the default mode does
                case Lernalgorithmus.Marks:
                    return Service<LernenTalvoraAlgo>();
                case Lernalgorithmus.Schnell:
                    return Service<LernenSchnellAlgo>();
                case Lernalgorithmus.Reihenfolge:
                    return Service<LernenReihenfolgeAlgo>();
                case Lernalgorithmus.Pruefung:
                    return Service<LernenPruefungAlgo>();
                case Lernalgorithmus.PruefungFinish:
                    return Service<LernenPruefungFinishAlgo>();
                default:
                    throw new NotImplementedException(Enum.GetName(lernalgorithmus));
            }
        }

        public async Task AddThema(Thema thema)
        {
            if (LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using AddThema");
            }

            // Scores for the whole Thema under the current mode.
            IEnumerable<FrageScore> frageScoreListe = await Service<IFrageScoreAccess>()
                .GetFrageScore(thema, Lernalgorithmus);

            var pruefungsFragen = Lernalgorithmus == Lernalgorithmus.Pruefung;
            // No pre-fetched list and no Kapitel or Unterkapitel filter are passed, so only the
            // Thema and the exam flag restrict the result.
            IEnumerable<Frage> frageListe = await Service<IFrageFilterFunc>().FilterFrageList(thema, null, null, null, pruefungsFragen);
            await LernenAlgo.AddFragen(frageListe, frageScoreListe);
        }

        public async Task AddKapitel(Thema thema, Kapitel kapitel)
        {
            if (LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using AddKapitel.");
            }

            // get the fragescore list for the kapitel
            List<FrageScore> frageScoreListe = await Service<IFrageScoreAccess>().GetFrageScore(kapitel, Lernalgorithmus);
            
            // all fragen in the list
            List<Frage> frageListe = await Service<IFrageAccess>().GetFragen(kapitel);
            
            // filter
            bool pruefungsFragen = Lernalgorithmus == Lernalgorithmus.Pruefung;
            // The questions already fetched for the Kapitel are narrowed again with a
            // single-Kapitel filter and the exam flag.
            frageListe = await Service<IFrageFilterFunc>().FilterFrageList(thema, frageListe, new SingleItemFilter<Kapitel>(kapitel), null, pruefungsFragen);

            await LernenAlgo.AddFragen(frageListe, frageScoreListe);
        }

        public async Task AddUnterkapitel(Thema thema, Unterkapitel unterkapitel)
        {
            if (LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using AddUnterkapitel.");
            }

            // get the fragescore list for the unterkapitel
            List<FrageScore> frageScoreListe = await Service<IFrageScoreAccess>().GetFrageScore(unterkapitel, Lernalgorithmus);
            
            // all fragen in the list
            List<Frage> frageListe = await Service<IFrageAccess>().GetFragen(unterkapitel);
            
            // filter
            
            bool pruefungsFragen = Lernalgorithmus == Lernalgorithmus.Pruefung;
            // Same as in AddKapitel, but the single-item filter goes into the Unterkapitel slot
            // and the Kapitel slot stays null.
            frageListe = await Service<IFrageFilterFunc>().FilterFrageList(thema, frageListe, null, new SingleItemFilter<Unterkapitel>(unterkapitel), pruefungsFragen);

            await LernenAlgo.AddFragen(frageListe, frageScoreListe);
        }

        public async Task AddFrageListe(Thema thema, IEnumerable<Frage> frageListe)
        {
            if (LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using AddFrageListe.");
            }

            bool pruefungsFragen = Lernalgorithmus == Lernalgorithmus.Pruefung;
            // The caller's list is filtered first, so the score matching below only keeps scores
            // of questions that survived the filter; e.g. 3 questions left and 10 Thema scores, 2
            // of which match, pass 2 scores.
            frageListe = await Service<IFrageFilterFunc>().FilterFrageList(thema, frageListe, null, null, pruefungsFragen);

            // Scores of the current mode are fetched for the Thema; questions without a stored score
            // are dropped from the score list, so it can be shorter than the question list.
            await LernenAlgo.AddFragen(frageListe,
                               new FrageScoreCollection<FrageScore>(
                               // get the scores of the current learning mode for the fragen
                               (await Service<IFrageScoreAccess>().GetFrageScore(thema, Lernalgorithmus))
                               // keep only scores of questions in the list
                               .Where( (a) => a != null && frageListe.Any(item => item.obj_id == a.frage_id))
                               .ToList()));
        }

        /// <summary>
        /// Replays stored exam answers: each answer is turned back into a checked FrageState, and
        /// all states reach the algorithm in one call at the end; an empty list hands over an empty
        /// state list.
        /// </summary>
        public async Task AddAuswertung(List<PruefungAuswertungAntwort> pruefungAuswertungList)
        {
            if (LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using AddFrageListe.");
            }

            List<FrageState> frageStateList = new();

            IFrageAccess frageAccess = Service<IFrageAccess>();
            IFragelernenFunc fragelernenFunc = Service<IFragelernenFunc>();

            for (int i = 0; i < pruefungAuswertungList.Count; i++)
            {
                var pruefungAuswertung = pruefungAuswertungList[i];
                Frage frage = await frageAccess.GetFrage(pruefungAuswertung.frage_id);
                FrageState frageState = await LernenAlgo.LoadFrageState(frage);
                // The checker is chosen by the question type of the loaded state.
                IFragetypAlgo fragetypAlgo = fragelernenFunc.GetFragetypAlgo(frageState.Frage.Fragentyp);

                // Without stored input the answer is checked against whatever input LoadFrageState
                // left in the state.
                if (pruefungAuswertung.ResolveParams != null && pruefungAuswertung.ResolveParams.Length>0)
                {
                    fragetypAlgo.SetUserInput(frageState, pruefungAuswertung.ResolveParams);
                }
                // Must follow SetUserInput so the restored input is what gets checked.
                fragetypAlgo.CheckAnswer(frageState);
                frageStateList.Add(frageState);
            }
            await LernenAlgo.AddFrageWithStatus(frageStateList);         
            
        }

        /// <summary>
        /// Gibt den zuvor erstellten lernalgo zurück
        /// </summary>
        public ILernenAlgo CreateLernalgorythmus()
        {
            if (this.LernenAlgo == null)
            {
                throw new Exception("Use CreateLernsystem bevor using GetLernalgorythmus.");
            }
            // Create runs on every call, not just the first, and the instance held in LernenAlgo
            // is returned.
            LernenAlgo.Create();
            return LernenAlgo;
        }
    }
}
