/*
 * Loads learning content (areas, topics, legal texts and news) for the app, and downloads and
 * imports a whole topic. The read methods share one cache-first flow: read the local SQLite table,
 * check connectivity, and, when the cache is empty or older than the configured age, fetch from
 * the web API, upsert the rows and store a new request timestamp. When offline, or when the cache
 * is fresh, they return the cached rows, and they throw NoInternetException only when offline with
 * nothing cached. DownloadThema runs download, decompress and import in that order, and the static
 * downloadLock, shared by every instance, lets only one download per topic id run at a time.
 */
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    /// <summary>
    /// Each collaborator is resolved through Service&lt;T&gt;() at the point of use rather than
    /// held in fields.
    /// </summary>
    public class ContentFunc : BasisFunc, IContentFunc
    {
        /// <summary>
        /// The progress callback is split into three slices that add up to 100: 0 to 65 for the
        /// download, 65 to 70 for decompression and 70 to 100 for the import.
        /// </summary>
        public async virtual Task DownloadThema(string themaId, ProgressCalculator progressCallback, CancellationToken cancellationToken)
        {
            // This check runs before any file or lock is touched, so an offline call leaves no
            // trace.
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.Keine)
                throw new NoInternetException();

            string cashePath = Helper.Context.GetApplicationInfo<string>(x => x.CashePath);
            if (string.IsNullOrWhiteSpace(cashePath))
                throw new Exception("No CashePath is set in ApplicationInfo");

            // All three working files are keyed by the topic id inside the cache directory; for
            // example, id "abc" gives abc.zip, abc.info and abc.import.
            string saveToFilePath = Path.Combine(cashePath, $"{themaId}.zip");
            string infoFilePath = Path.Combine(cashePath, $"{themaId}.info");
            string extractionFilePath = Path.Combine(cashePath, $"{themaId}.import");

            // The check and the add sit outside the try, so a rejected second call never reaches
            // the finally and cannot remove the lock entry held by the running call.
            if (downloadLock.Contains(themaId))
                throw new Exception("Thema is already downloading");

            downloadLock.Add(themaId);

            try
            {
                // The tuple maps to the fields below: Item1 is the download path, Item2 the file
                // size and Item3 the server creation date.
                ApiResponse<(string, long, DateTime)> result = await Service<IApiAccess>().GetDatabaseFileInfo(themaId, true);

                FileDownloadInfo downloadInfo = new FileDownloadInfo
                {
                    Filename = themaId,
                    DownloadPath = result.Data.Item1,
                    SaveToFilePath = saveToFilePath,
                    FileSize = result.Data.Item2,
                    WebServerCreationDate = result.Data.Item3,
                };

                // A resume is attempted only when the .info file, the partial file, the download
                // path, the size and the server date all match the previous attempt; any read or
                // parse error is reported and the download starts fresh.
                bool tryContinue = false;
                try
                {
                    if (File.Exists(infoFilePath))
                    {
                        FileDownloadInfo oldFileInfo = JsonSerializer.Deserialize<FileDownloadInfo>(await File.ReadAllTextAsync(infoFilePath, cancellationToken));
                        tryContinue = File.Exists(downloadInfo.SaveToFilePath)
                            && oldFileInfo.DownloadPath == downloadInfo.DownloadPath
                            && oldFileInfo.FileSize == downloadInfo.FileSize
                            && oldFileInfo.WebServerCreationDate == downloadInfo.WebServerCreationDate;
                    }
                }
                catch (Exception e)
                {
                    await Helper.Context.ReportException(e);
                }
                // The metadata is written before downloading, so an interrupted transfer leaves
                // what the next call needs for the resume comparison.
                await File.WriteAllTextAsync(infoFilePath, JsonSerializer.Serialize(downloadInfo), cancellationToken);

                await Service<IApiClient>().DownloadFileWithProgress(downloadInfo.DownloadPath,
                                         downloadInfo.SaveToFilePath,
                                         downloadInfo.FileSize,
                                         tryContinue,
                                         progressCallback?.CreateSubProgress(0, 65),
                                         cancellationToken);

                // File.OpenWrite does not truncate an existing file, so a leftover .import from an
                // earlier run would keep its old trailing bytes unless it is deleted first.
                if (File.Exists(extractionFilePath))
                    File.Delete(extractionFilePath);

                ProgressCalculator unzipPercent = progressCallback?.CreateSubProgress(65, 5);
                unzipPercent?.Report(0, "FileDownload_Unzip");
                unzipPercent?.AddProgressOverTime(5, 10);
                // Despite the .zip name, the downloaded file is read as a single GZip stream and
                // written out as one decompressed file.
                using (Stream sourceStream = File.OpenRead(saveToFilePath))
                {
                    using(GZipStream extraction = new GZipStream(sourceStream, CompressionMode.Decompress))
                    {
                        using (Stream targetStream = File.OpenWrite(extractionFilePath))
                        {
                            await extraction.CopyToAsync(targetStream, cancellationToken);
                        }
                    }
                }
                unzipPercent?.Report(100);


                // The import reads the decompressed file; only after it succeeds are the download
                // and its metadata deleted, so the next call starts from scratch.
                await Service<IGeneralAccess>().ImportFromFile(extractionFilePath, themaId, progressCallback?.CreateSubProgress(70, 30), cancellationToken);

                File.Delete(saveToFilePath);
                File.Delete(infoFilePath);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (Exception e)
            {
                // This exception type name, or this exact message, is turned into a
                // TaskCanceledException, so callers handle it as a cancellation and the partial
                // files are kept.
                if (e.GetType().Name == "NetworkOnMainThreadException" || e.Message == "Exception_WasThrown, Java.Lang.RuntimeException")
                {
                    throw new TaskCanceledException();
                }
                // Any other failure discards the partial download and its metadata, so no later
                // call resumes from it.
                File.Delete(saveToFilePath);
                File.Delete(infoFilePath);
                throw;
            }
            finally
            {
                // import file is definitely no longer needed
                if (File.Exists(extractionFilePath))
                    File.Delete(extractionFilePath);

                // The lock entry is released on every path once this call has taken it, including
                // success, cancellation and rethrown errors.
                downloadLock.Remove(themaId);
            }
        }

        /// <summary>
        /// The account's topic and group selection is cleared before the topic's data is deleted.
        /// </summary>
        public async Task DeleteThema(Thema thema, bool removeScore = false, bool removeMarkedQuestions = false, ProgressCalculator progressCalculator = null)
        {
            await Service<IAccountFunc>().UnsetThemaAndGruppenKz();

            await Service<IThemaAccess>().DeleteThema(thema, removeScore, removeMarkedQuestions, progressCalculator);
        }

        /// <summary>
        /// Returns each area paired with its icon image, or null when no image matches Icon_id,
        /// sorted by Bezeichnung.
        /// </summary>
        public async virtual Task<Dictionary<Gebiet, Bild>> GetGebiete()
        {
            Dictionary<Gebiet, Bild> result = new Dictionary<Gebiet, Bild>();

            List<Gebiet> gebiete = new List<Gebiet>();
            try
            {
                // If the read fails, gebiete stays empty, which forces a web refresh whenever a
                // connection is available.
                gebiete  = await Service<IGeneralAccess>().GetTable<Gebiet>();
            }
            catch (SQLiteException e)
            {
                await Helper.Context.ReportException(e);
            }

            if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.Keine)
            {
                double refreshContentAfterDays = Helper.Context.GetApplicationInfo<double>(x => x.RefreshContentAfterDays);

                DateTime lastRequested = await Service<ISettingsFunc>().GetSetting<DateTime>(x => x.GebietLastRequested);
                // The age comparison is strict; for example, with RefreshContentAfterDays = 7, a
                // request 8 days old refreshes, while one exactly 7 days old does not.
                if (!gebiete.Any() || (DateTime.UtcNow - lastRequested).TotalDays > refreshContentAfterDays)
                {
                    // The response holds both Gebiet and Bild objects in one list, and the images
                    // are picked out by type.
                    ApiResponse<List<object>> listResult = await Service<IApiAccess>().GetGebiete();

                    IEnumerable<Bild> bilder = listResult.Data.OfType<Bild>();

                    List<string>? testGebietIds = Helper.Context.GetApplicationInfo<List<string>>(x => x.TestGebietList);

                    for(int i = 0; i < listResult.Data.Count; i++)
                    {
                        object obj = listResult.Data[i];
                        if (obj is Gebiet gebiet)
                        {
                            // In debug mode, areas listed in TestGebietList are given a fixed icon
                            // id, and the list entry is reassigned so that UpdateFromWebserver
                            // stores the changed area.
                            if (Helper.Context.GetApplicationInfo<bool>(x => x.DebugMode))
                            {
                                if (testGebietIds != null && testGebietIds.Any(x => x == gebiet.obj_id))
                                {
                                    gebiet.Icon_id = "3a91aba2-86b8-40d8-86c9-70af35c7a2f5";
                                    listResult.Data[i] = gebiet;
                                }
                            }

                            // Dictionary.Add throws if the response holds the same area twice
                            // under Gebiet's equality.
                            result.Add(gebiet, bilder.FirstOrDefault(x => x.obj_id == gebiet.Icon_id));
                        }
                    }

                    try
                    {
                        // The timestamp is written only if the upsert succeeds; a storage error is
                        // reported, but the fresh result is still returned.
                        await Service<IGeneralAccess>().UpdateFromWebserver(listResult.Data);
                        await Service<ISettingsFunc>().SetSetting<DateTime>(x => x.GebietLastRequested, DateTime.UtcNow);
                    }
                    catch (SQLiteException e)
                    {
                        await Helper.Context.ReportException(e);
                    }

                    return result.OrderBy(x => x.Key.Bezeichnung).ToDictionary(x => x.Key, x => x.Value);
                }
            }

            // Reached either offline or when the cached areas are not yet stale, and images then
            // come from local storage.
            if(gebiete.Count > 0) // if there are gebiete that means we are offline
            {
                List<Bild> bilder = await Service<IBildAccess>().GetGebietBilder();
                for (int i = 0; i < gebiete.Count; i++)
                {
                    result.Add(gebiete[i], bilder.FirstOrDefault(x => x.obj_id == gebiete[i].Icon_id));
                }

                return result.OrderBy(x => x.Key.Bezeichnung).ToDictionary(x => x.Key, x => x.Value);
            }

            // Only reachable when offline with an empty cache or a failed read, because an online
            // call with an empty cache always takes the refresh branch.
            throw new NoInternetException();
        }

        /// <summary>
        /// Rebuilds the subscription flags for the container from the server and returns the
        /// subscribed topics fetched.
        /// </summary>
        public async Task<List<Thema>> DownloadSubscribedThemen(string containerId)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.Keine)
            {
                throw new NoInternetException();
            }

            List<Thema> ret = new List<Thema>();

            ApiResponse<List<string>> result = await Service<IApiAccess>().GetContainerThemenFromUsr(containerId);

            // The reset runs before any topic is fetched, so topics missing from this response
            // stay unsubscribed, and so do all of them if a later call throws.
            await Service<IThemaAccess>().ResetSubscribedThemen();

            for(int i = 0; i < result.Data.Count; i++)
            {
                string usrId = result.Data[i];

                ApiResponse<List<object>> themaResult = await Service<IApiAccess>().GetObjects(usrId, new List<string>() { usrId }, nameof(Thema));

                // The null-conditional guards only a null response or null Data; an empty Data
                // list makes First() throw.
                Thema thema = themaResult?.Data?.First() as Thema;
                if (thema != null)
                {
                    thema.IsSubscribed = true;
                    ret.Add(thema);
                }
            }

            await Service<IGeneralAccess>().UpdateFromWebserver(ret);
            // IsSubscribed is no web column, so the upsert keeps the old flag of a known thema.
            for (int i = 0; i < ret.Count; i++)
                await Service<IThemaAccess>().SetThemaSubscribed(ret[i].obj_id);

            return ret;
        }

        /// <summary>
        /// Same cache-first flow as GetGebiete, optionally filtered to one area, with the result
        /// sorted by Bezeichnung.
        /// </summary>
        public async virtual Task<IOrderedEnumerable<Thema>> GetThemen(string gebietId = null)
        {
            List<Thema> lastThemen = new List<Thema>();
            try
            {
                if(string.IsNullOrWhiteSpace(gebietId))
                    lastThemen = await Service<IGeneralAccess>().GetTable<Thema>();
                else
                    lastThemen = await Service<IGeneralAccess>().GetTableWhere<Thema>(x => x.Gebiet_id == gebietId);
            }
            catch (SQLiteException e)
            {
                await Helper.Context.ReportException(e);
            }

            if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.Keine)
            {
                double refreshContentAfterDays = Helper.Context.GetApplicationInfo<double>(x => x.RefreshContentAfterDays);

                // The timestamp is stored per area through a Thema carrying only Gebiet_id; a null
                // or blank id uses "None", so the unfiltered list has its own refresh clock.
                DateTime lastRequested = await Service<ISettingsFunc>().GetSetting<DateTime>(x => x.ThemenLastRequested, new Thema { Gebiet_id = string.IsNullOrWhiteSpace(gebietId) ? "None" : gebietId });

                if (lastThemen.Count == 0 || (DateTime.UtcNow - lastRequested).TotalDays > refreshContentAfterDays)
                {
                    // The container id is required only when a refresh is actually needed.
                    string containerId = Helper.Context.GetApplicationInfo<string>(x => x.ContainerId);
                    if (string.IsNullOrWhiteSpace(containerId))
                        throw new Exception("No ContainerId is set in ApplicationInfo");

                    ApiResponse<List<Thema>> result = await Service<IApiAccess>().GetThemen(containerId, gebietId);
                    
                    // In debug mode, extra topics from TestThemaList whose GebietId equals the
                    // requested id are fetched one by one and appended, so they are both stored
                    // and returned.
                    if (Helper.Context.GetApplicationInfo<bool>(x => x.DebugMode))
                    {
                        // for testing multiple thema ids
                        List<(string GebietId, string ThemaId)> testThemaIds = Helper.Context.GetApplicationInfo<List<(string GebietId, string ThemaId)>>(x => x.TestThemaList)?.Where(x => x.GebietId == gebietId).ToList();
                        for (int i = 0; testThemaIds != null && i < testThemaIds.Count; i++)
                        {
                            ApiResponse<List<object>> themaResult = await Service<IApiAccess>().GetObjects(testThemaIds[i].ThemaId, new List<string>() { testThemaIds[i].ThemaId }, nameof(Thema));

                            Thema thema = themaResult?.Data?.First() as Thema;
                            if (thema != null)
                                result.Data.Add(thema);
                        }
                    }

                    try
                    {
                        if (result != null)
                            await Service<IGeneralAccess>().UpdateFromWebserver(result.Data);

                        await Service<ISettingsFunc>().SetSetting<DateTime>(x => x.ThemenLastRequested, DateTime.UtcNow, new Thema { Gebiet_id = string.IsNullOrWhiteSpace(gebietId) ? "None" : gebietId });
                    }
                    catch (SQLiteException e)
                    {
                        await Helper.Context.ReportException(e);
                    }

                    // A null response falls through to the cached topics, or to
                    // NoInternetException when none are cached.
                    if (result != null)
                        return result.Data.OrderBy(x => x.Bezeichnung);
                }
            }

            if(lastThemen.Count > 0) // if there are themen that means we are offline
                return lastThemen.OrderBy(x => x.Bezeichnung);

            throw new NoInternetException();
        }

        /// <summary>
        /// These counting and lookup overloads pass straight through to IFrageAccess, with no
        /// caching or connectivity check.
        /// </summary>
        public virtual Task<int> GetFrageAnzahl(Thema thema)
        {
            return Service<IFrageAccess>().GetFrageAnzahl(thema);
        }

        public virtual Task<int> GetFrageAnzahl(Kapitel kapitel)
        {
            return Service<IFrageAccess>().GetFrageAnzahl(kapitel);
        }

        public virtual Task<int> GetFrageAnzahl(Unterkapitel unterkapitel)
        {
            return Service<IFrageAccess>().GetFrageAnzahl(unterkapitel);
        }

        public virtual Task<List<Frage>> GetFrageNoKapitel(Thema thema)
        {
            return Service<IFrageAccess>().GetFrageNoKapitel(thema);
        }

        /// <summary>
        /// Unlike the other readers, any exception from the local read is caught and reported,
        /// while errors from the web upsert below propagate to the caller.
        /// </summary>
        public async virtual Task<List<Legal>> GetLegal()
        {
            List<Legal> result = new List<Legal>();
            try
            {
                result = await Service<IGeneralAccess>().GetTable<Legal>();
            }
            catch (Exception e)
            {
                await Helper.Context.ReportException(e);
            }

            if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.Keine)
            {
                IBbCodeConverter converter = Service<IBbCodeConverter>();
                double refreshContentAfterDays = Helper.Context.GetApplicationInfo<double>(x => x.RefreshContentAfterDays);
                // A missing Mandant is sent as an empty string.
                string mandant = Helper.Context.GetApplicationInfo<string>(x => x.Mandant) ?? string.Empty;
                
                DateTime lastRequested = await Service<ISettingsFunc>().GetSetting<DateTime>(x => x.LegalLastRequested);
                if (result.Count == 0 || (DateTime.UtcNow - lastRequested).TotalDays > refreshContentAfterDays)
                {
                    ApiResponse<List<Legal>> response = await Service<IApiAccess>().GetLegals(mandant);
                    for (int i = 0; i < response.Data.Count; i++)
                    {
                        Legal legal = response.Data[i];
                        // Each text is converted from BBCode one at a time, and the converted text
                        // is what gets stored and returned.
                        string converted = await converter.ConvertBBCodeToText(response.Data[i].Text);
                        legal.Text = converted;
                    }
                    result = response.Data;

                    await Service<IGeneralAccess>().UpdateFromWebserver(response.Data);
                    await Service<ISettingsFunc>().SetSetting<DateTime>(x => x.LegalLastRequested, DateTime.UtcNow);

                    return result;
                }

                // Online but with a fresh cache, the stored texts are returned without contacting
                // the server.
                return result;
            }

            if(result.Count > 0) // if there are legal texts that means we are offline
                return result;

            throw new NoInternetException();
        }

        /// <summary>
        /// Static, so the set of running topic ids is shared by every ContentFunc instance; entries
        /// are added and removed only by DownloadThema.
        /// </summary>
        static List<string> downloadLock = new List<string>();

        /// <summary>
        /// Returns the news to display now, either general news or news for the given topic, and
        /// marks the returned items as shown.
        /// </summary>
        public async Task<List<News>> GetNewNews(Thema thema = null)
        {
            List<News> newsList = new List<News>();

            // get newslist from db 
            try
            {
                // Old news is removed from the database before the rest is loaded, so the
                // filtering below never sees it.
                await Service<INewsAccess>().RemoveOldNews();
                newsList = await Service<INewsAccess>().GetNews();
            }
            catch (SQLiteException e)
            {
                await Helper.Context.ReportException(e);
            }

            // try to get news from webserver
            if (Service<IConnectionFunc>().IsInternetAvailable() != InternetType.Keine)
            {
                double refreshNewsAfterMinutes = Helper.Context.GetApplicationInfo<double>(x => x.RefreshNewsAfterMinutes);
                DateTime lastRequested = await Service<ISettingsFunc>().GetSetting<DateTime>(x => x.NewsLastRequested, thema);
                // Refresh is time-based only, without an empty-cache condition; for example, with
                // RefreshNewsAfterMinutes = 30, a request 45 minutes old fetches again.
                if ((DateTime.UtcNow - lastRequested).TotalMinutes > refreshNewsAfterMinutes)
                {
                    ApiResponse<List<News>> result = await Service<IApiAccess>().GetNews();
                    for (int i = 0; i < result.Data.Count; i++)
                    {
                        // Web entries are appended to the cached list, and the whole list is
                        // filtered below.
                        newsList.Add(result.Data[i]);
                    }

                    try
                    {
                        await Service<IGeneralAccess>().UpdateFromWebserver(result.Data);
                        await Service<ISettingsFunc>().SetSetting<DateTime>(x => x.NewsLastRequested, DateTime.UtcNow);
                    }
                    catch (SQLiteException e)
                    {
                        await Helper.Context.ReportException(e);
                    }
                }
            }

            // check for display constraints
            List<News> showNewsList = new List<News>();
            for (int i = 0; i < newsList.Count; i++)
            {
                News news = newsList[i];
                // With a topic, news that excludes it is skipped, and so is news targeting other
                // topics; without a topic, only news with an empty ThemaId passes.
                if (thema != null)
                {
                    if (news.ExcludedThemaId.Contains(thema.obj_id))
                        continue;
                    // ThemaId is tested with Contains, so one value can name several topics; for
                    // example, "t1" passes for topic t1 and is skipped for topic t2.
                    if (!string.IsNullOrEmpty(news.ThemaId) && !news.ThemaId.Contains(thema.obj_id))
                        continue;
                }
                else
                {
                    if (!string.IsNullOrEmpty(news.ThemaId))
                        continue;
                }
                // The window is inclusive: news is shown only when ShowFrom <= now <= ShowTill in
                // UTC.
                if (DateTime.UtcNow.CompareTo(news.ShowFrom) < 0 || DateTime.UtcNow.CompareTo(news.ShowTill) > 0)
                    continue;
                

                news.AlreadyShowed = true;
                showNewsList.Add(news);
            }

            // Only the items that passed the filters are marked AlreadyShowed and written back;
            // all other rows keep their stored state.
            await Service<INewsAccess>().UpdateNews(showNewsList);
            return showNewsList;
        }
    }
}
