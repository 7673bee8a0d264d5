/*
 * Declares setup of the learning system and the adding of topics, chapters, subchapters, question
 * lists and exam results to it, plus creation of ILernenAlgo instances.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic
{
    public interface ILernsystemFunc
    {
        Lernalgorithmus Lernalgorithmus { get; }
        /// <summary>
        /// The algorithm is nullable and defaults to null.
        /// </summary>
        Task CreateLernsystem(Lernalgorithmus? lernalgorithmus = null);
        /// <summary>
        /// One creator takes an explicit Lernalgorithmus, and the other takes no argument.
        /// </summary>
        ILernenAlgo GetPlainLernalgorythmus(Lernalgorithmus lernalgorithmus);
        Task AddThema(Thema thema);
        Task AddKapitel(Thema thema, Kapitel kapitel);
        Task AddUnterkapitel(Thema thema, Unterkapitel unterkapitel);
        Task AddFrageListe(Thema thema, IEnumerable<Frage> frageListe);
        Task AddAuswertung(List<PruefungAuswertungAntwort> pruefungAuswertungList);
        ILernenAlgo CreateLernalgorythmus();
    }
}
