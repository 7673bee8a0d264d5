/*
 * Wraps a shared SQLite connection from DatabaseClient in small data-access classes for questions,
 * scores, bookmarks, chapters, news and purchased products; each method is a single query or a
 * short transaction. GeneralAccess is where data enters the database: ImportFromFile loads
 * pipe-separated lines through an IObjectConverter, and UpdateFromWebserver applies server changes
 * and deletions. Both run inside one transaction, so an exception or cancellation rolls back
 * everything written so far. When a question or one of its answers, answer choices, images or
 * files changes, SetFrageAktualisiert stamps the owning question's FrageAktualisiertAm, which
 * GetAktualisierteFragen later reads to list recently changed questions.
 */
using System.Linq.Expressions;
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database
{
    public class FrageAccess : DatabaseClient, IFrageAccess
    {

    #region GetFrage
        public async Task<Frage?> GetFrage(string frageId)
        {
            // Returns null when no question has this obj_id.
            return await DatabaseClient.database.Table<Frage>().Where(x => x.obj_id == frageId).FirstOrDefaultAsync();
        }
    #endregion

    #region GetFrageAnzahl
        public virtual async Task<int> GetFrageAnzahl(Thema thema)
        {
            return await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Frage WHERE Frage.thema_id = ?", thema.obj_id);
        }

        public virtual async Task<int> GetFrageAnzahl(Kapitel kapitel)
        {
            return await database.Table<Frage>().Where(x => x.Kapitel_id == kapitel.obj_id).CountAsync();
        }

        public virtual async Task<int> GetFrageAnzahl(Unterkapitel unterkapitel)
        {
            return await database.Table<Frage>().Where(x => x.Unterkapitel_id == unterkapitel.obj_id).CountAsync();
        }
    #endregion

    #region GetFrage Query
        /// <summary>
        /// Only questions whose kapitel_id is the empty string match; a NULL kapitel_id would not
        /// satisfy this comparison.
        /// </summary>
        public virtual async Task<List<Frage>> GetFrageNoKapitel(Thema thema)
        {
            return await database.QueryAsync<Frage>("SELECT * FROM Frage WHERE Frage.kapitel_id = '' AND Frage.thema_id = ?", thema.obj_id);
        }

        public async Task<List<Frage>> GetAllFragen()
        {
            return await database.QueryAsync<Frage>("SELECT Frage.* FROM Frage");
        }

        public async Task<List<Frage>> GetFragen(Thema thema)
        {
            return await database.QueryAsync<Frage>("SELECT Frage.* FROM Frage WHERE Frage.thema_id = ?", thema.obj_id);
        }        

        public async Task<List<Frage>> GetFragen(Kapitel kapitel)
        {
            return await database.QueryAsync<Frage>("SELECT * FROM Frage WHERE Frage.kapitel_id = ?", kapitel.obj_id);
        }

        public async Task<List<Frage>> GetFragen(Unterkapitel unterkapitel)
        {
            return await database.QueryAsync<Frage>("SELECT Frage.* FROM Frage WHERE Frage.unterkapitel_id = ?", unterkapitel.obj_id);
        }        

        public async Task<List<Frage>> GetGemerkteFragen(Thema thema)
        {
            return await database.QueryAsync<Frage>(@"SELECT Frage.* FROM Frage INNER JOIN GemerkteFrage ON GemerkteFrage.frage_id = Frage.obj_id WHERE GemerkteFrage.isgemerkt = true AND Frage.thema_id = ?", thema.obj_id);
        }

        /// <summary>
        /// The subquery groups Scores by question and takes MAX(savetime); SQLite then fills the
        /// other selected columns from the row holding that maximum, so scores.score is the latest
        /// attempt's score for this algorithm. A question is returned when that latest score is 0
        /// and it also has a FrageScore row, most recent attempt first.
        /// </summary>
        public async Task<List<Frage>> GetWrongAnswerdFragen(Thema thema, Lernalgorithmus lernalgorithmus)
        {
            return await database.QueryAsync<Frage>(@"SELECT Frage.* FROM Frage INNER JOIN FrageScore ON FrageScore.frage_id = Frage.obj_id INNER JOIN (SELECT Scores.*, Max(savetime) as max FROM Scores WHERE Lernalgorithmus = ? GROUP BY frage_id) as scores ON scores.frage_id = Frage.obj_id AND scores.score = 0 WHERE Frage.thema_id = ? ORDER BY scores.max DESC ", lernalgorithmus, thema.obj_id);
        }        
    
        /// <summary>
        /// FrageAktualisiertAm is set by SetFrageAktualisiert during UpdateFromWebserver; questions
        /// still at 0 are left out, and the newest change comes first.
        /// </summary>
        public async Task<List<Frage>> GetAktualisierteFragen(Thema thema)
        {
            return await database.QueryAsync<Frage>(@"SELECT Frage.*, MAX(Frage.FrageAktualisiertAm) as max FROM Frage WHERE Frage.thema_id = ? AND Frage.FrageAktualisiertAm > 0 GROUP BY Frage.obj_id ORDER BY max DESC ", thema.obj_id);
        }        
    #endregion

    #region Update
        /// <summary>
        /// Returns the bookmark state after the toggle, so the caller can update its view without
        /// reading the row again.
        /// </summary>
        public async Task<bool> ToggleFrageMerken(Frage frage)
        {
            var gemerkteFrage = await database.Table<GemerkteFrage>().FirstOrDefaultAsync(a => a.frage_id == frage.obj_id);
            // An existing bookmark is flipped and its SaveTime refreshed, so a bookmark that is
            // removed and set again counts as newly saved for GetGemerkteFragen and
            // DeleteGemerkteFragen.
            if (gemerkteFrage != null)
            {
                gemerkteFrage.IsGemerkt = !gemerkteFrage.IsGemerkt;
                gemerkteFrage.SaveTime = DateTime.UtcNow.ToUnixTimeSeconds();
            }
            // A missing row means the question was never bookmarked, so the first toggle always
            // creates it as bookmarked.
            if (gemerkteFrage == null)
            {
                gemerkteFrage = new()
                {
                    frage_id = frage.obj_id,
                    IsGemerkt = true,
                    SaveTime = DateTime.UtcNow.ToUnixTimeSeconds()
                };
            }
            await database.UpsertAsync(gemerkteFrage);
            return gemerkteFrage.IsGemerkt;
        }

        public async Task<bool> IsFrageGemerkt(string frageId)
        {
            var gemerkteFrage = await database.Table<GemerkteFrage>().FirstOrDefaultAsync(a => a.frage_id == frageId);
        // A question with no GemerkteFrage row counts as not bookmarked.
        return gemerkteFrage?.IsGemerkt ?? false;
        }
    #endregion

    #region AnzahlFragenPruefungOnly
        /// <summary>
        /// The theme is matched through the chapter's thema_id, not the question's, and only
        /// chapters with both IsPruefungOnly and IsPruefung equal to 1 are counted.
        /// </summary>
        public async Task<int> AnzahlFragenPruefungOnly(string themaId)
        {
            return await database.ExecuteScalarAsync<int>(@"SELECT COUNT(*) FROM Frage f INNER JOIN Kapitel k ON f.kapitel_id = k.obj_id WHERE k.thema_id = ? AND k.IsPruefungOnly = 1 AND k.IsPruefung = 1", themaId);
        }
    #endregion
    
    }

    /// <summary>
    /// Reads per-algorithm question scores, either for one question or summed and listed over a
    /// theme, chapter or sub-chapter through a join on Frage.
    /// </summary>
    internal class FrageScoreAccess : DatabaseClient, IFrageScoreAccess
    {
    #region GetFrageScore
        /// <summary>
        /// Finds at most one score row for this question and algorithm, or null if there is none.
        /// </summary>
        public async Task<FrageScore?> GetFrageScore(string frageId, Lernalgorithmus lernalgorithmus)
        {
            return await database.FindWithQueryAsync<FrageScore>(@"SELECT FrageScore.* FROM FrageScore WHERE FrageScore.frage_id = ? AND FrageScore.Lernalgorithmus = ?", frageId, lernalgorithmus);
        }

        public async Task<List<FrageScore>?> GetFrageScore(Thema thema, Lernalgorithmus lernalgorithmus)
        {
            return await database.QueryAsync<FrageScore>(@"SELECT FrageScore.* FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.thema_id = ? AND FrageScore.Lernalgorithmus = ?", thema.obj_id, lernalgorithmus);
        }
        
        public async Task<List<FrageScore>?> GetFrageScore(Kapitel kapitel, Lernalgorithmus lernalgorithmus)
        {
            return await database.QueryAsync<FrageScore>(@"SELECT FrageScore.* FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.kapitel_id = ? AND FrageScore.Lernalgorithmus = ?", kapitel.obj_id ,lernalgorithmus);
        }

        public async Task<List<FrageScore>?> GetFrageScore(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus)
        {
            return await database.QueryAsync<FrageScore>(@"SELECT FrageScore.* FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.unterkapitel_id = ? AND FrageScore.Lernalgorithmus = ?", unterkapitel.obj_id, lernalgorithmus);
        }
        
        public async Task<double> GetScoreSum(Kapitel kapitel,Lernalgorithmus lernalgorithmus)
        {
            return await database.ExecuteScalarAsync<double>(@"SELECT SUM(FrageScore.Score) FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.kapitel_id = ? AND FrageScore.Lernalgorithmus = ?", kapitel.obj_id , lernalgorithmus);
        }

        public async Task<double> GetScoreSum(Unterkapitel unterkapitel, Lernalgorithmus lernalgorithmus)
        {
            return await database.ExecuteScalarAsync<double>(@"SELECT SUM(FrageScore.Score) FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.unterkapitel_id = ? AND FrageScore.Lernalgorithmus = ?", unterkapitel.obj_id , lernalgorithmus);
        }
        
        /// <summary>
        /// Counterpart of GetFrageNoKapitel: sums scores only for questions with an empty
        /// kapitel_id in this theme.
        /// </summary>
        public async Task<double> GetScoreSumNoKapitel(Thema thema, Lernalgorithmus lernalgorithmus)
        {
            return await database.ExecuteScalarAsync<double>(@"SELECT SUM(FrageScore.Score) FROM FrageScore INNER JOIN Frage ON Frage.obj_id = FrageScore.frage_id WHERE Frage.kapitel_id = '' AND Frage.thema_id = ? AND FrageScore.Lernalgorithmus = ?", thema.obj_id, lernalgorithmus);
        }
    #endregion

    }

    public class GemerkteFragenAccess : DatabaseClient, IGemerkteFragenAccess
    {
    #region GetGemerkteFragen
        /// <summary>
        /// The lower bound is inclusive, so a bookmark saved exactly at saveTime is returned.
        /// </summary>
        public virtual async Task<List<GemerkteFrage>> GetGemerkteFragen(Thema thema, long saveTime)
        {
            return await database.QueryAsync<GemerkteFrage>("SELECT * FROM GemerkteFrage INNER JOIN Frage ON Frage.obj_id = GemerkteFrage.frage_id WHERE Frage.thema_id = ? AND GemerkteFrage.savetime >= ?", thema.obj_id, saveTime);
        }
    #endregion

    #region Delete
        /// <summary>
        /// Deletes this theme's bookmarks saved strictly before lastReset; one saved exactly at
        /// lastReset is kept. The cutoff is compared in Unix seconds, the same form that
        /// ToggleFrageMerken writes into SaveTime.
        /// </summary>
        public virtual async Task DeleteGemerkteFragen(Thema thema, DateTime lastReset)
        {
            await database.ExecuteWithLogAsync("DELETE FROM GemerkteFrage WHERE GemerkteFrage.frage_id in (SELECT obj_id FROM Frage WHERE Frage.thema_id = ?) AND GemerkteFrage.SaveTime < ?", thema.obj_id, lastReset.ToUnixTimeSeconds());
        }
    #endregion

    }

    public class GeneralAccess : DatabaseClient, IGeneralAccess
    {

    #region Get
        public virtual async Task<List<T>> GetTable<T>() where T : new()
        {
            return await database.Table<T>().ToListAsync();
        }  

        public virtual async Task<List<T>> QueryAsync<T>(string sql) where T : new()
        {
            return await database.QueryAsync<T>(sql);
        }

        public virtual async Task<int> ExecuteAsync(string sql, params object[] args)
        {
            return await database.ExecuteAsync(sql, args);
        }
        
        public virtual async Task<List<T>> GetTableWhere<T>(Expression<Func<T, bool>> predExpr) where T : new()
        {
            return await database.Table<T>().Where(predExpr).ToListAsync();
        }

        public virtual async Task<T?> GetObjectWhere<T>(Expression<Func<T, bool>> predExpr) where T : new()
        {
            return await database.Table<T>().Where(predExpr).FirstOrDefaultAsync();
        }
    #endregion

    #region Create

        /// <summary>
        /// The generic T does not pick the table: the insert goes by the runtime type of obj.
        /// </summary>
        public virtual async Task<int> Insert<T>(object obj) where T : new()
        {
            return await database.InsertAsync(obj);
        }
    #endregion

    #region Update

        /// <summary>
        /// Replaces an existing row with the same primary key, otherwise inserts; the table again
        /// follows obj's runtime type.
        /// </summary>
        public virtual async Task<int> ReplaceOrUpdate<T>(object obj) where T : new()
        {
            return await database.InsertOrReplaceAsync(obj);
        }
    #endregion

    #region Delete

        public virtual async Task<int> ClearTable<T>() where T : new()
        {
            return await database.DeleteAllAsync<T>();
        }
    #endregion
        
    #region Import / Update

        /// <summary>
        /// Each line of the file is split on '|' and turned into records by the converter, which
        /// are upserted at once; all lines share one transaction, so cancelling or any failure
        /// discards the whole import, including the IsDownloaded flag.
        /// </summary>
        public virtual async Task ImportFromFile(string filePath, string themaId, ProgressCalculator? progressCallback,  CancellationToken cancellationToken, bool setDownloaded = true)
        {
            progressCallback?.Report(0, "FileDownload_Import");
            var converter = Helper.Context.GetService<IObjectConverter>()!;

            // The file size is the denominator for progress. An empty file never enters the loop,
            // so the division never runs with zero.
            var fileSize = new FileInfo(filePath).Length;
            long importedBytes = 0;

            await database.RunInTransactionAsync(conn => 
            {
                   
                using var reader = new StreamReader(filePath, System.Text.Encoding.UTF8);
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Waited for here, so every line runs inside the transaction.
                    var records = converter.ConvertToObject(themaId, line.Split('|')).GetAwaiter().GetResult();

                    conn.UpsertAll(records);
                    // Only the line's own bytes are counted, not its line break, so progress can
                    // end slightly below 100 (for example 980 of 1000 bytes gives 98); the final
                    // Report(100) closes that gap.
                    importedBytes += System.Text.Encoding.UTF8.GetByteCount(line);
                    progressCallback?.Report(importedBytes * 100 / fileSize, null);
                }

                // Callers can pass setDownloaded as false to import data without marking the theme
                // as downloaded.
                if (setDownloaded)
                    conn.ExecuteWithLog("UPDATE Thema SET IsDownloaded = ? WHERE Thema.obj_id = ?", true, themaId);

                progressCallback?.Report(100, null);
            });

        }        

        /// <summary>
        /// Changes are upserted first, then deletions are applied type by type, all in one
        /// transaction. The method returns true whenever no exception escapes.
        /// </summary>
        public virtual async Task<bool> UpdateFromWebserver(IEnumerable<object> changeList, Dictionary<Type, IEnumerable<string>>? deleteDictionary = null, ProgressCalculator? progressCallback = null)
        {
            // Progress counts one step per changed object and one per deletion type, not per
            // deleted id. With 3 changes and 1 type to delete, objectCount is 4 and reports go 25,
            // 50, 75, 100. When both inputs are empty, neither loop runs, so the zero divisor is
            // never used.
            int objectCount = changeList.Count() + (deleteDictionary?.Count ?? 0);
            int count = 0;
            await database.RunInTransactionAsync(conn =>
            {
                for (int i = 0; i < changeList.Count(); i++)
                {
                    var element = changeList.ElementAt(i);

                    conn.Upsert(element);
                    // The stamp runs after the upsert so that the lookup queries in
                    // SetFrageAktualisiert can already see the new row, for example a new
                    // Antwort's frage_id.
                    SetFrageAktualisiert(conn, element.GetType().Name, DateTime.UtcNow.ToUnixTimeSeconds(), null, element);
                    progressCallback?.Report((++count * 100 / objectCount), null);
                }
                
                if (deleteDictionary == null)
                    return;

                foreach (var (key, value) in deleteDictionary)
                {
                    // The mapping is built once per type and lets conn.Delete remove rows by
                    // primary key without knowing the type at compile time.
                    TableMapping map = new TableMapping(key);
                    for (int i = 0; i < value.Count(); i++)
                    {
                        var item = value.ElementAt(i);
                        
                        //delete frage vom user
                        if(key == typeof(Frage))
                        {
                            // For a question, its answers, scores, images, files and videos are
                            // removed before the question row itself, and the question is not
                            // stamped as updated because it is going away.
                            conn.ExecuteWithLog("DELETE FROM Antwort WHERE Antwort.frage_id = ?", item);
                            conn.ExecuteWithLog("DELETE FROM FrageScore WHERE FrageScore.frage_id = ?", item);
                            conn.ExecuteWithLog("DELETE FROM Scores WHERE Scores.frage_id = ?", item);
                            conn.ExecuteWithLog("DELETE FROM Bild WHERE Bild.frage_id = ?", item);
                            conn.ExecuteWithLog("DELETE FROM Datei WHERE Datei.frage_id = ?", item);
                            conn.ExecuteWithLog("DELETE FROM Video WHERE Video.frage_id = ?", item);
                        }
                        else
                        // The owning question is looked up through the row, so it is stamped
                        // before the row is deleted.
                        SetFrageAktualisiert(conn, key.Name, DateTime.UtcNow.ToUnixTimeSeconds(), item);
                        conn.Delete(item, map);
                        
                    }
                    // This report is outside the inner loop, so it advances once per type however
                    // many ids that type holds.
                    progressCallback?.Report((++count * 100 / objectCount), null);
                }
            });

            return true;
        }
        
        /// <summary>
        /// Finds the question that owns a changed row and writes date into its FrageAktualisiertAm.
        /// The row's id comes from obj when obj has the matching type, otherwise from id, otherwise
        /// the empty string. Type names not listed in the switch are ignored.
        /// </summary>
        protected static void SetFrageAktualisiert(SQLiteConnection con, string typeName, long date, string? id = null ,object? obj = null)
        {
            switch (typeName)
            {                 
                case "Frage":
                    con.ExecuteWithLog("UPDATE Frage SET FrageAktualisiertAm = ? WHERE obj_id = ?", date, (obj as Frage)?.obj_id ?? id ?? string.Empty);
                    break;                                                                                                                                                                                               
                case "Antwort":           
                    con.ExecuteWithLog("UPDATE Frage SET FrageAktualisiertAm = ? WHERE Frage.obj_id = (SELECT a.frage_id FROM Antwort a WHERE a.obj_id = ?)", date, (obj as Antwort)?.obj_id ?? id ?? string.Empty);
                    break;

                case "AntwortAuswahl":
                    con.ExecuteWithLog("UPDATE Frage SET FrageAktualisiertAm = ? WHERE Frage.obj_id = (SELECT a.frage_id FROM Antwort a INNER JOIN AntwortAuswahl aa ON a.obj_id = aa.antwort_id WHERE aa.obj_id = ?)", date, (obj as AntwortAuswahl)?.obj_id ?? id ?? string.Empty);
                    break;

                case "Bild":
                    // An image can belong to a question directly, through an answer, or through a
                    // video; COALESCE takes the first of these links that is not null.
                    con.ExecuteWithLog("UPDATE Frage SET FrageAktualisiertAm = ? WHERE Frage.obj_id = (SELECT COALESCE(b.frage_id, a.frage_id, v.frage_id) FROM Bild b LEFT JOIN Antwort a ON a.obj_id = b.antwort_id LEFT JOIN Video v ON v.obj_id = b.video_id WHERE b.obj_id = ?)", date, (obj as Bild)?.obj_id ?? id ?? string.Empty);
                    break;
                
                case "Datei":
                    // A file counts only when it is tied to a question or an answer; otherwise the
                    // subquery finds no row and no question is stamped.
                    con.ExecuteWithLog("UPDATE Frage SET FrageAktualisiertAm = ? WHERE Frage.obj_id = (SELECT COALESCE(d.frage_id, a.frage_id) FROM Datei d LEFT JOIN Antwort a ON a.obj_id = d.antwort_id WHERE (d.frage_id IS NOT NULL OR d.antwort_id IS NOT NULL) AND d.obj_id = ?)", date, (obj as Datei)?.obj_id ?? id ?? string.Empty);
                    break;
            }
        }
    #endregion

    }
    public class KapitelAccess : DatabaseClient, IKapitelAccess
    {
    #region GetKapitel

        public async Task<List<Kapitel>> GetKapitel(Thema thema)
        {
            // Only active chapters that are not exam-only are listed for the theme.
            return await database.QueryAsync<Kapitel>("SELECT * FROM Kapitel WHERE Kapitel.IsAktiv = ? AND Kapitel.IsPruefungOnly = ? AND Kapitel.thema_id = ?", true, false, thema.obj_id);
        }

        public virtual async Task<List<Unterkapitel>> GetUnterkapitelFromKapitel(string themaId)
        {
            // Sub-chapters are filtered through their parent chapter, so those under an inactive
            // chapter are left out.
            return await database.QueryAsync<Unterkapitel>("SELECT Unterkapitel.* FROM Unterkapitel INNER JOIN Kapitel ON Kapitel.obj_id = Unterkapitel.kapitel_id WHERE Kapitel.thema_id = ? AND Kapitel.isAktiv = 1", themaId);
        }
        
        public async Task<List<Kapitel>> GetKapitelListPruefung(string themaId)
        {
            // Exam chapters of the theme that are active, ordered by their Nr.
            return await database.Table<Kapitel>().Where(a =>a.Thema_id == themaId && a.IsAktiv && a.IsPruefung == 1).OrderBy(a => a.Nr).ToListAsync();
        }
    #endregion

    }
    public class NewsAccess : DatabaseClient, INewsAccess
    {
    #region RemoveOldNews
        public Task<int> RemoveOldNews()
        {
            // A ShowTill of 0 marks news without an end date, which is never removed; other
            // entries go once ShowTill is more than a day in the past.
            return database.ExecuteWithLogAsync("DELETE FROM News WHERE News.ShowTill < ? AND News.ShowTill != 0", DateTime.UtcNow.AddDays(-1));
        }
    #endregion

    #region GetNews
        public Task<List<News>> GetNews()
        {
            // News is unread while AlreadyShowed is NULL.
            return database.QueryAsync<News>("SELECT * FROM News WHERE AlreadyShowed IS NULL");
        }
    #endregion

    #region UpdateNews
        public Task UpdateNews(List<News> newsList)
        {
            // Runs the updates in one transaction, so all rows in newsList are written together.
            return database.UpdateAllAsync(newsList, true);
        }
    #endregion
    }
    public class ProduktAccess : DatabaseClient, IProduktAccess
    {

    #region UpdatePurchase
        /// <summary>
        /// The product table is fully replaced inside one transaction; if the insert fails, the
        /// delete is rolled back and the old rows stay.
        /// </summary>
        public virtual async Task<bool> UpdatePurchase(IEnumerable<Produkte> produktes)
        {
            await database.RunInTransactionAsync(con =>
            {
                con.DeleteAll<Produkte>();
                con.InsertAll(produktes);
            });

            return true;
        }
    #endregion

    #region IsThemaBought
        public virtual async Task<bool> IsThemaBought(Thema thema, string storeKey)
        {
            // A product matches the theme either by its DatabaseId or by its store key, and the
            // theme counts as bought when any matching product has Gekauft set.
            var list = await database.QueryAsync<Produkte>("SELECT * FROM Produkte WHERE DatabaseId = ? OR StoreKey = ?", thema.obj_id, storeKey);
            return list?.Any(x => x.Gekauft) ?? false;
        } 
    #endregion

    }
}
