/*
 * Declares asynchronous question filtering for a topic. Every list argument defaults to null and
 * both flags default to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public interface IFrageFilterFunc
    {
        Task<List<Frage>> FilterFrageList(Thema thema, IEnumerable<Frage> frageList = null, IEnumerable<Kapitel> kapitelList = null, IEnumerable<Unterkapitel> unterkapitelList = null, bool isPruefung = false, bool ignoreFrageCount = false);
    }
}
