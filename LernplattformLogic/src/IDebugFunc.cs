/*
 * Declares generation of fake scores for a topic over a given question count, correct percentage
 * and day span.
 */
using System.Threading.Tasks;
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public interface IDebugFunc
    {
        Task CreateFakeScore(Thema thema, int anzahlFragen, double percentCorrect, int overDays);
    }
}
