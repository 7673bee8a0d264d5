/*
 * Declares the operations the app performs against the learning platform: user account actions,
 * syncing purchases, bookmarked questions and scores, and fetching areas, topics, news, legal
 * texts, change logs and database file details. Each operation wraps its result in ApiResponse<T>,
 * so callers receive a response object rather than a raw value.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
// ReSharper disable UnusedMember.Global

namespace Lernplattform.API;

public interface IApiAccess
{
    #region user
    Task<ApiResponse<bool>> Register(string username, string email, string password, bool newsletter);
    Task<ApiResponse<string>> Login(string username, string password);
    Task<ApiResponse<bool>> PasswordForgotten(string usernameOrEmail);
    Task<ApiResponse<bool>> ChangePassword(string passwordOld, string passwordNew);
    Task<ApiResponse<bool>> ChangeEmail(string password, string newEmail);
    Task<ApiResponse<string>> GetEmail();
    Task<ApiResponse<bool>> DeleteUser();
    #endregion user

    Task<ApiResponse<List<object>>> GetObjects(string themaId, IEnumerable<string> objIds, string objTyp);
    Task<ApiResponse<bool>> IsAutoSyncAvailable();
    Task<ApiResponse<List<string>>> SyncPurchases(IEnumerable<string> inAppPurchasedThemenIds);
    /// <summary>
    /// The reply pairs a reset date with a list of bookmarks, and the caller passes in its own last
    /// reset date along with its bookmarks.
    /// </summary>
    Task<ApiResponse<(DateTime LastResetDate, List<GemerkteFrage> Marks)>> SyncGemerkteFragen(string themaId, IEnumerable<GemerkteFrage> gemerkteFragen, DateTime lastResetDate);
    Task<ApiResponse<List<Score>>> SyncScoresAsync(string themaId, IEnumerable<Score> scores, DateTime lastUpdateTime);
    Task<ApiResponse<bool>> ProtokollEmailAsync(string sTitle, string sBody);
    Task<ApiResponse<List<object>>> GetGebiete();
    Task<ApiResponse<List<News>>> GetNews(string? themaId = null);
    /// <summary>
    /// bFull selects the full database file instead of an update.
    /// </summary>
    Task<ApiResponse<(string Path, long ByteLength, DateTime LastModified)>> GetDatabaseFileInfo(string themaId, bool bFull);
    Task<ApiResponse<List<Legal>>> GetLegals(string sMandantID);
    Task<ApiResponse<List<string>>> GetContainerThemenFromUsr(string sContainerId);
    Task<ApiResponse<List<Thema>>> GetThemen(string sContainerId, string sGebietId = "");
    Task<ApiResponse<List<ItemChange>>> GetChangeLogAsync(Thema thema);
}
