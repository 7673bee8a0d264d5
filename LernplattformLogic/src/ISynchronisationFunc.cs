/*
 * Declares syncing of purchases, scores, the question catalogue and bookmarked questions, plus
 * entry points for app start, automatic score sync and logout. The four Sync methods take a force
 * flag and return success as a bool.
 */
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic;

public interface ISynchronisationFunc
{
    Task<bool> SyncPurchase(bool force = false);

    Task<bool> SyncScore(Thema thema, ProgressCalculator? progressCallback = null, bool force = false, bool autoSync = false);

    Task<Dictionary<string, IEnumerable<string>>> IsFragenkatalogUpdateAvailable(Thema thema);

    Task<bool> SyncFragenkatalog(Thema thema, ProgressCalculator? progressCallback = null, bool force = false);

    Task<bool> SyncGemerkteFragen(Thema thema, bool force = false);

    Task AppStartSync(Thema thema);

    /// <summary>
    /// Returns void, so unlike the other entry points, callers cannot await it.
    /// </summary>
    void AutoScoreSync(Thema thema);

    Task LogoutSync(Thema thema);
}
