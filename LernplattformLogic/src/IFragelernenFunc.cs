/*
 * Declares context setup from algorithm, display density and dark mode, per-type algorithm lookup,
 * and base HTML retrieval.
 */
using Lernplattform.Core;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface IFragelernenFunc
    {
        void SetContext(Lernalgorithmus context, double displayDensity, bool darkMode);
        IFragetypAlgo GetFragetypAlgo(FragenTyp fragenTyp);
        Task<string> GetBaseHtml();
    }
}
