/*
 * Declares content access: downloading, deleting and listing topics, areas, news and legal
 * entries, plus question counts at three levels.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface IContentFunc
    {
        /// <summary>
        /// The topic is identified by an id string, and progressCallback and cancellationToken have
        /// no defaults.
        /// </summary>
        Task DownloadThema(string themaId, ProgressCalculator progressCallback, CancellationToken cancellationToken);
        Task DeleteThema(Thema thema, bool removeScore = false, bool removeMarkedQuestions = false, ProgressCalculator progressCalculator = null);
        Task<Dictionary<Gebiet, Bild>> GetGebiete();
        Task<List<Thema>> DownloadSubscribedThemen(string containerId);
        /// <summary>
        /// The result is already ordered, and gebietId defaults to null.
        /// </summary>
        Task<IOrderedEnumerable<Thema>> GetThemen(string gebietId = null);
        /// <summary>
        /// The overloads count questions for a Thema, a Kapitel or an Unterkapitel.
        /// </summary>
        Task<int> GetFrageAnzahl(Thema thema);
        Task<int> GetFrageAnzahl(Kapitel kapitel);
        Task<int> GetFrageAnzahl(Unterkapitel unterkapitel);
        Task<List<Frage>> GetFrageNoKapitel(Thema thema);
        Task<List<News>> GetNewNews(Thema thema = null);
        Task<List<Legal>> GetLegal();
    }
}
