/*
 * Synchronises one learning topic's local data with a web API: purchases, per-question scores, the
 * question catalogue built from a server change log, and marked questions. Each sync method first
 * checks for an internet connection. Unless forced, it throws SyncTimeException when its stored
 * last-sync stamp is within a configured number of minutes. It then does the server round trip,
 * writes results through the data-access services and stores a new UTC stamp. AppStartSync,
 * AutoScoreSync and LogoutSync chain these methods and decide which failures are swallowed,
 * reported or rethrown.
 */
namespace Lernplattform.Logic;

using System.Globalization;
using API;
using Core;
using static Core.Helper;
using Database;

/// <inheritdoc cref="ISynchronisationFunc"/>
public class SynchronisationFunc : BasisFunc, ISynchronisationFunc
{
    /// <inheritdoc/>
    public virtual async Task<bool> SyncPurchase(bool force = false)
    {
        // internet test
        if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NotAvailable)
        {
            // The connection check comes before any setting or database read, so callers such as
            // AppStartSync can treat being offline as a single catchable case.
            throw new NoInternetException();
        }

        var syncPurchaseTime = Context.GetApplicationInfo(x => x.SyncPurchaseTime);

        var lastSync = await Service<ISettingsFunc>().GetSetting(x => x.LastPurchaseSync);
        if (force == false)
        {
            // Throttle example: with syncPurchaseTime 60 and a last sync 30 minutes ago, 30 <= 60
            // throws. Exactly 60 minutes also throws because the test is <=, so a sync needs more
            // than the configured minutes to have passed.
            if (DateTime.UtcNow.Subtract(lastSync).TotalMinutes <= syncPurchaseTime)
            {
                throw new SyncTimeException(syncPurchaseTime);
            }
        }

        // send only not synced purchase
        var produktList = new List<Produkte>();
        // Only products whose IsSynced flag is false are considered; already synced purchases are
        // never sent again here.
        var needSync = await Service<IGeneralAccess>().GetTableWhere<Produkte>(x => x.IsSynced == false);

        var accountFunc = Service<IAccountFunc>();
        for (var i = 0; i < needSync.Count; i++)
        {
            // Products without a DatabaseId get one looked up from their StoreKey. The list items
            // are changed in place, so the two filters below see the looked-up ids.
            if (string.IsNullOrWhiteSpace(needSync[i].DatabaseId))
            {
                needSync[i].DatabaseId = await accountFunc.GetThemaFromStoreKey(needSync[i].StoreKey);
            }
        }

        // sync gekaufte produkte
        var sendList = needSync.Where(x => string.IsNullOrWhiteSpace(x.DatabaseId) == false);
        // Only products that now have an id are sent. Each id the server returns becomes a new
        // Produkte marked bought and synced; sent products the server does not return are not
        // added to produktList.
        var syncresult = await Service<IApiAccess>().SyncPurchases(sendList.Select(x => x.DatabaseId));
        for (var i = 0; i < syncresult.Data.Count; i++)
        {
            produktList.Add(new Produkte
            {
                DatabaseId = syncresult.Data[i],
                Gekauft = true,
                IsSynced = true
            });
        }

        // set none synced items
        var setFalseSendList = needSync.Where(x => string.IsNullOrWhiteSpace(x.DatabaseId));
        // Products still lacking a DatabaseId are passed along unchanged, together with the
        // server-confirmed purchases.
        await Service<IProduktAccess>().UpdatePurchase(produktList.Concat(setFalseSendList));

        // The stamp is written only after the update call returns, so an exception earlier leaves
        // the old stamp and the throttle does not block a retry.
        await Service<ISettingsFunc>().SetSetting(x => x.LastPurchaseSync, DateTime.UtcNow);
        return true;
    }

    /// <inheritdoc/>
    public virtual async Task<bool> SyncScore(Thema thema, ProgressCalculator progressCallback = null, bool force = false, bool autoSync = false)
    {
        // The purchase check runs before the connection check, so a topic that is not bought gets
        // NoFullVersionException even when offline.
        if (!await Service<IAccountFunc>().IsThemaBought(thema))
        {
            throw new NoFullVersionException();
        }

        // internet test
        if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NotAvailable)
        {
            throw new NoInternetException();
        }

        if (autoSync)
        {
            var availableResult = await Service<IApiAccess>().IsAutoSyncAvailable();
            if (availableResult.Data)
            {
                // When autoSync is true and the server answers true, the method returns false
                // without touching scores or the sync stamp.
                return false;
            }
        }

        var syncScoreTime = Context.GetApplicationInfo(x => x.SyncScoreTime);

        // The per-topic stamp is used both for the throttle and as the point in time sent to the
        // server with the upload.
        var lastSync = await Service<ISettingsFunc>().GetSetting(x => x.LastScoreSync, thema);
        if (force == false)
        {
            if (DateTime.UtcNow.Subtract(lastSync).TotalMinutes <= syncScoreTime)
            {
                throw new SyncTimeException(syncScoreTime);
            }
        }

        var generalAccess = Service<IGeneralAccess>();
        var scoresAccess = Service<IScoresAccess>();

        var lernsystemFunc = Service<ILernsystemFunc>();

        // Progress runs from 0 to 70 while uploading and recalculating, and the database write
        // fills 70 to 100 through a sub-progress.
        progressCallback?.Report(0, "SyncScore_Description");

        // filter score items for upload
        progressCallback?.AddProgressOverTime(70, 20);

        // get toUpload scores
        var selectedLernalgorithmus = Lernalgorithmus.SM2Algorythmus;
        // Only scores for the SM2 algorithm are uploaded and recalculated; the same algorithm
        // value selects the FrageScore rows below.
        var toUpdateScoreList = await scoresAccess.GetNonSyncScores(thema, selectedLernalgorithmus);

        var response = await Service<IApiAccess>().SyncScoresAsync(thema.obj_id, toUpdateScoreList, lastSync);

        // mark scores as synced
        for (var i = 0; i < toUpdateScoreList.Count; i++)
        {
            // Each uploaded score is flagged and written back one by one right after the upload,
            // before the server response is stored.
            toUpdateScoreList[i].SyncedFlag = 1;
            await generalAccess.ReplaceOrUpdate<Score>(toUpdateScoreList[i]);
        }

        var frageScoreUpdateList = new List<FrageScore>();
        // One pass per distinct question id in the response. For example, three entries for
        // question A and one for B give two passes, and A's pass receives all three entries as
        // newFrageScoreList.
        foreach (var frageId in response.Data.DistinctBy(x => x.frage_id).Select(x => x.frage_id))
        {
            // get frage_score
            var frageScore = await generalAccess.GetObjectWhere<FrageScore>(x => x.frage_id == frageId && x.Lernalgorithmus == selectedLernalgorithmus);
            if (frageScore == null)
            {
                // A question without a stored FrageScore starts from score 0, no correct answers
                // in a row and a follow-up date of DateTime.MinValue in Unix seconds.
                frageScore = new FrageScore
                {
                    frage_id = frageId,
                    Score = 0,
                    CorrectInRow = 0,
                    Lernalgorithmus = selectedLernalgorithmus,
                    FollowUpDate = DateTime.MinValue.ToUnixTimeSeconds()
                };
            }

            // get new scores
            var newFrageScoreList = response.Data.Where(x => x.frage_id == frageId);

            // calculate new score
            var lastScores = await scoresAccess.GetLastFrageScore(frageId, selectedLernalgorithmus, 3);

            // The algorithm object combines the current FrageScore, the new server entries and the
            // last three stored scores for the question into the updated FrageScore.
            var plainLernalgorythmus = lernsystemFunc.GetPlainLernalgorythmus(selectedLernalgorithmus);

            frageScore = plainLernalgorythmus.CalculateNewFrageScore(frageScore, newFrageScoreList, lastScores);
            frageScoreUpdateList.Add(frageScore);
        }

        progressCallback?.Report(70, null);
        // Server score rows and recalculated FrageScore objects are written in one call as a mixed
        // object list, with no deletions.
        var result = await generalAccess.UpdateFromWebserver(response.Data.Cast<object>().Concat(frageScoreUpdateList).ToList(), null, progressCallback?.CreateSubProgress(70, 30));
        if (!result)
        {
            throw new Exception("Fragenkatalog insert not complete");
        }

        // The stamp is stored per topic and only after the write reported success.
        await Service<ISettingsFunc>().SetSetting(x => x.LastScoreSync, DateTime.UtcNow, thema);

        progressCallback?.Report(100, null);
        return true;
    }

    /// <inheritdoc/>
    public virtual async Task<Dictionary<string, IEnumerable<string>>> IsFragenkatalogUpdateAvailable(Thema thema)
    {
        // internet test
        if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NotAvailable)
        {
            throw new NoInternetException();
        }

        // update flag holen
        var flagResponse = await Service<IApiAccess>().GetChangeLogAsync(thema);

        // An empty change log yields an empty dictionary rather than null.
        if (flagResponse.Data.Count == 0)
        {
            return new Dictionary<string, IEnumerable<string>>();
        }

        // rueckgabewert
        var typeDict = flagResponse.Data
                       .ToLookup(x => x.ObjType)
                       .ToDictionary(group => group.Key,
                           group => group.Select(x => x.ObjId));

        // The result maps each object type to its changed ids, whatever the change type. For
        // example, entries (Frage,1), (Bild,7), (Frage,2) give Frage → [1,2] and Bild → [7].
        return typeDict;
    }

    /// <inheritdoc/>
    public virtual async Task<bool> SyncFragenkatalog(Thema thema, ProgressCalculator progressCallback = null, bool force = false)
    {
        // internet test
        if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NotAvailable)
        {
            throw new NoInternetException();
        }

        var syncFragenkatalogTime = Context.GetApplicationInfo(x => x.SyncFragenkatalogTime);

        var lastSync = await Service<ISettingsFunc>().GetSetting(x => x.LastFragenkatalogSync, thema);
        if (force == false)
        {
            if (DateTime.UtcNow.Subtract(lastSync).TotalMinutes <= syncFragenkatalogTime)
            {
                throw new SyncTimeException(syncFragenkatalogTime);
            }
        }

        progressCallback?.Report(0, "SyncFragenkatalog_Description");

        // The same change log call as in IsFragenkatalogUpdateAvailable; entries carry an object
        // type, an id and a change type.
        var response = await Service<IApiAccess>().GetChangeLogAsync(thema);

        if (response.Data.Count == 0)
        {
            progressCallback?.Report(100);
            // With no changes, neither LastFragenkatalogSync nor thema.LastUpdate is updated.
            return true;
        }

        // hole flags
        progressCallback?.Report(10);

        // convert to obj
        var changeObjList = new List<object>();
        var deleteDictionary = new Dictionary<Type, IEnumerable<string>>();
        var apiAccess = Service<IApiAccess>();
        var converter = Service<IObjectConverter>();

        // Entries are grouped by the type string from the server; the Key is converted to a local
        // Type for the delete dictionary and sent back unchanged when fetching objects.
        var changesGrouped = response.Data.SplitListByEquality(x => x.ObjType);
        foreach (var changeList in changesGrouped)
        {
            // need afterwards
            var objType = converter.ConvertToType(changeList.Key);

            // get ids and save update and delete
            var deleteFlaggedIds = changeList.Value.Where(x => x.ChangeType == WebUpdateType.Deleted).Select(x => x.ObjId);

            if (deleteDictionary.TryGetValue(objType, out var deleteData))
            {
                deleteData = deleteData.Concat(deleteFlaggedIds);
            }
            else
            {
                deleteDictionary.Add(objType, deleteFlaggedIds);
            }

            // update items
            var updateItems = changeList.Value.Where(x => x.ChangeType == WebUpdateType.New || x.ChangeType == WebUpdateType.Updated).Select(x => x.ObjId).ToList();

            // Bild and Datei objects are fetched one per request, all other types in requests of
            // up to 100 ids.
            var groupSize = objType.Name switch
            {
                "Bild" => 1,
                "Datei" => 1,
                _ => 100
            };

            for (var startIndex = 0; startIndex < updateItems.Count; startIndex += groupSize)
            {
                // Batch example: 250 ids with group size 100 give startIndex 0, 100, 200 and
                // endIndex 100, 200, 250, so requests carry 100, 100 and 50 ids.
                var endIndex = Math.Min(startIndex + groupSize, updateItems.Count);

                var resultFlagItems = await apiAccess.GetObjects(thema.obj_id, updateItems.Slice(startIndex, endIndex - startIndex), changeList.Key);

                changeObjList.AddRange(resultFlagItems.Data);

                // Fetching fills progress 10 to 60. For example, 40 fetched objects out of 100
                // change entries give 40 * 100 / 100 * 0.5 + 10 = 30. Deleted entries count in the
                // total but are never fetched, so with 20 deletions out of 100 the value stops at
                // 50.
                progressCallback?.Report((double)Convert.ToInt32(((changeObjList.Count * 100.0) / response.Data.Count * 0.5) + 10.0));
            }
        }

        // Reported again after the loop so a value is sent even when no type had update items.
        progressCallback?.Report((double)Convert.ToInt32(((changeObjList.Count * 100.0) / response.Data.Count * 0.5) + 10.0));

        // The thema itself is written back together with the changed objects, with the new
        // LastUpdate, so the next change log starts after this sync. LastUpdate is stored as an
        // invariant-culture text stamp so its format does not depend on the device language.
        thema.LastUpdate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        changeObjList.Add(thema);

        // Changed objects, the topic and the per-type delete ids are written in one call, which
        // fills progress 60 to 100.
        var result = await Service<IGeneralAccess>().UpdateFromWebserver(changeObjList, deleteDictionary, progressCallback?.CreateSubProgress(60, 40));
        if (!result)
        {
            throw new Exception("Fragenkatalog insert not complete");
        }

        await Service<ISettingsFunc>().SetSetting(x => x.LastFragenkatalogSync, DateTime.UtcNow, thema);

        progressCallback?.Report(100);
        return true;
    }

    /// <inheritdoc/>
    public virtual async Task<bool> SyncGemerkteFragen(Thema thema, bool force = false)
    {
        // The whole body is wrapped so that a closed-socket failure anywhere in it can be replaced
        // by a clearer message.
        try
        {
            // internet test
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.NotAvailable)
            {
                throw new NoInternetException();
            }

            var settingsFunc = Service<ISettingsFunc>();
            var syncGemerkteFragenTime = Context.GetApplicationInfo(x => x.SyncGemerkteFragenTime);

            var lastSync = await settingsFunc.GetSetting(x => x.LastGemerkteFragenSync, thema);
            if (force == false)
            {
                if (DateTime.UtcNow.Subtract(lastSync).TotalMinutes <= syncGemerkteFragenTime)
                {
                    throw new SyncTimeException(syncGemerkteFragenTime);
                }
            }

            var lastReset = await settingsFunc.GetSetting(x => x.LastGemerkteFragenResetDate, thema);

            // Local marks saved since the last sync are selected by comparing against the stamp in
            // Unix seconds.
            var gemerkteFragenList = await Service<IGemerkteFragenAccess>().GetGemerkteFragen(thema, lastSync.ToUnixTimeSeconds());

            var response = await Service<IApiAccess>().SyncGemerkteFragen(thema.obj_id, gemerkteFragenList, lastReset);

            // reset marks
            if (lastReset.CompareTo(response.Data.LastResetDate) < 0)
            {
                // A reset date from the server later than the local one (CompareTo below 0) resets
                // the local marks to the server's date before the server marks are applied.
                await Service<IAccountFunc>().ResetGemerkteFragen(thema, response.Data.LastResetDate);
            }

            // request saveTime differnt? mark is newer!
            foreach (var gemerkteFrage in response.Data.Marks)
            {
                // Local and server marks are paired by frage_id, taking the first local match.
                // When both SaveTime values are equal, the server value stays.
                var sourceObjekt = gemerkteFragenList.FirstOrDefault(x => x.frage_id == gemerkteFrage.frage_id);
                // When the local mark was saved later than the server copy, the local IsGemerkt
                // value is taken over before storing.
                if (sourceObjekt != null && sourceObjekt.SaveTime > gemerkteFrage.SaveTime)
                {
                    gemerkteFrage.IsGemerkt = sourceObjekt.IsGemerkt;
                }
            }

            // The server's mark list is stored with any local overrides applied, without deletions
            // or progress reporting.
            var result = await Service<IGeneralAccess>().UpdateFromWebserver(response.Data.Marks, null);
            if (!result)
            {
                throw new Exception("GemerkteFragen insert not complete");
            }

            await settingsFunc.SetSetting(x => x.LastGemerkteFragenSync, DateTime.UtcNow, thema);
            return true;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Socket closed"))
            {
                // The new exception carries only the new message; the original exception is not
                // attached. All other exceptions are rethrown unchanged.
                throw new Exception("Too many marked questions to synchronize");
            }
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task AppStartSync(Thema thema)
    {
        // Only NoInternetException is caught here, so whichever step first finds no connection
        // ends the whole start-up sync silently.
        try
        {
            // sync purchases
            try
            {
                // Called through the service lookup rather than this, so the registered
                // ISynchronisationFunc implementation handles the purchase sync.
                await Service<ISynchronisationFunc>().SyncPurchase();
            }
            catch (SyncTimeException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (LernplatformApiException ex)
            {
                // A topic that is not accessible is tolerated; any other API status stops the
                // start-up sync and reaches the caller.
                if (ex.Status != ApiStatus.ThemaNotAccessible)
                {
                    throw;
                }
            }

            if (thema == null)
            {
                // Purchases are synced even when no topic is selected; everything after this needs
                // a topic.
                return;
            }

            // do network stuff only if allowed
            var isMobileNetworkSyncAllowed = await Service<ISettingsFunc>().GetSetting(x => x.DatatransferMobile);
            var internetStatus = Service<IConnectionFunc>().IsInternetAvailable();
            // Network-heavy steps run only with WiFi or when mobile data is allowed. For example,
            // with the setting false and a mobile connection, the method returns here.
            if (!isMobileNetworkSyncAllowed && internetStatus != InternetType.WiFiAvailable)
            {
                return;
            }

            // sync frageKatalog
            var isSyncFageKatalogAllowed = await Service<ISettingsFunc>().GetSetting(x => x.AutomatischesFragenUpdate);
            if (isSyncFageKatalogAllowed)
            {
                try
                {
                    await this.SyncFragenkatalog(thema);
                }
                catch (SyncTimeException)
                {
                }
                catch (TimeoutException)
                {
                }
                catch (LernplatformApiException ex)
                {
                    // The catalogue sync additionally tolerates ItemNotFound, besides
                    // ThemaNotAccessible.
                    if (ex.Status != ApiStatus.ItemNotFound && ex.Status != ApiStatus.ThemaNotAccessible)
                    {
                        throw;
                    }
                }
            }

            // sync gemerkte fragen
            try
            {
                // Marked questions are synced on every start, without a setting check.
                await this.SyncGemerkteFragen(thema);
            }
            catch (SyncTimeException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (LernplatformApiException ex)
            {
                if (ex.Status != ApiStatus.ThemaNotAccessible)
                {
                    throw;
                }
            }

            // sync fragen score
            var isAutoSyncScoreAllowed = await Service<ISettingsFunc>().GetSetting(x => x.AutoSyncScore);
            if (isAutoSyncScoreAllowed)
            {
                try
                {
                    const bool force = false;
                    const bool autoSync = false;
                    // Not forced, so the throttle applies; autoSync false skips the server's
                    // auto-sync check inside SyncScore.
                    await this.SyncScore(thema, null, force, autoSync);
                }
                catch (SyncTimeException)
                {
                    return;
                }
                catch (TimeoutException)
                {
                    return;
                }
                catch (LernplatformApiException ex)
                {
                    if (ex.Status != ApiStatus.ThemaNotAccessible)
                    {
                        throw;
                    }

                    return;
                }
            }
        }
        catch (NoInternetException)
        {
        }
    }

    /// <inheritdoc/>
    public void AutoScoreSync(Thema thema) =>
        Task.Run(async () =>
        {
            // The Task from Task.Run is discarded and the method returns at once, so every failure
            // must be handled inside. Expected network and throttle errors are ignored, and other
            // errors go to Context.ReportException.
            try
            {
                if (thema == null)
                {
                    return;
                }

                // do network stuff only if allowed
                var isMobileNetworkSyncAllowed = await Service<ISettingsFunc>().GetSetting(x => x.DatatransferMobile);
                var internetStatus = Service<IConnectionFunc>().IsInternetAvailable();
                if (!isMobileNetworkSyncAllowed && internetStatus != InternetType.WiFiAvailable)
                {
                    return;
                }

                // sync only bought themas
                if (await Service<IAccountFunc>().IsThemaBought(thema))
                {
                    // check with server for force sync
                    var response = await Service<IApiAccess>().IsAutoSyncAvailable();
                    // Data is overwritten with true right after the call, so the check below
                    // depends only on the AutoScoreSync setting. The request still runs, and its
                    // failures are caught below.
                    response.Data = true;

                    var isNecessary = await Service<ISettingsFunc>().GetSetting(x => x.AutoSyncScore);
                    if (isNecessary && response.Data)
                    {
                        const bool force = false;
                        const bool autoSync = false;
                        // autoSync false means SyncScore does not ask the server again and never
                        // returns false for that reason.
                        await this.SyncScore(thema, null, force, autoSync);
                    }
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (SyncTimeException)
            {
            }
            catch (NoInternetException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (LernplatformApiException ex)
            {
                // ThemaNotAccessible is ignored silently; other API statuses are reported rather
                // than rethrown.
                if (ex.Status != ApiStatus.ThemaNotAccessible)
                {
                    await Context.ReportException(ex);
                }
            }
            catch (Exception ex)
            {
                await Context.ReportException(ex);
            }
        });

    /// <inheritdoc/>
    public async Task LogoutSync(Thema thema)
    {
        // Every step runs even when an earlier one failed. Only the last caught exception is
        // rethrown; for example, if both purchase and score sync fail, the score error is thrown.
        Exception syncException = null;
        try
        {
            // Forced, so the throttle cannot skip the final purchase upload at logout.
            await Service<ISynchronisationFunc>().SyncPurchase(true);
        }
        catch (Exception ex)
        {
            syncException = ex;
        }

        if (thema == null)
        {
            if (syncException != null)
            {
                // Rethrowing the stored exception object with throw replaces its stack trace with
                // this location.
                throw syncException;
            }

            return;
        }

        try
        {
            await this.SyncGemerkteFragen(thema, true);
        }
        catch (Exception ex)
        {
            syncException = ex;
        }

        try
        {
            const bool force = true;
            const bool autoSync = false;
            // Forced as well, so scores are uploaded at logout regardless of the last score sync
            // time.
            await this.SyncScore(thema, null, force, autoSync);
        }
        catch (Exception ex)
        {
            syncException = ex;
        }

        if (syncException != null)
        {
            throw syncException;
        }
    }
}
