/*
 * Wraps one Frage with its answering state: the Antworten shown, the answers given, correctness,
 * free user input and the gemerkt and markiert flags, plus the Lernalgorithmus it runs under.
 */
using Lernplattform.Core;
using System.Collections.Generic;

namespace Lernplattform.Core
{
    public class FrageState
    {
        public FrageState(Frage frage)
        {
            Frage = frage;
        }
        public Frage Frage { get; set; }
        public bool IsAnswered { get; set; }
        public bool IsCorrect { get; set; }
        public List<Antwort> Antworten { get; set; } = [];
        public List<object> GegebeneAntworten { get; set; } = [];
        public Lernalgorithmus Context { get; set; }
        /// <summary>
        /// Returns true only for Pruefungsmodus and PruefungsmodusOhneWiederholungen; any other
        /// Context value returns false.
        /// </summary>
        public bool IsPruefungsmodus()
        {
            return Context switch
            {
                Lernalgorithmus.Pruefungsmodus => true,
                Lernalgorithmus.PruefungsmodusOhneWiederholungen => true,
                _ => false
            };
        }
        public bool HasUserInput { get; set; }
        public string UserInput { get; set; }
        public bool IsFrageGemerkt { get; set; }
        public bool IsFrageMarkiert { get; set; }
    }
}
