/*
 * Reads and writes Score rows with raw SQLite and filters each read by Lernalgorithmus.
 * Thema-level reads reach the Thema through a join on Frage.
 */
using System;
using Lernplattform.Core;

namespace Lernplattform.Database;

public class ScoresAccess : DatabaseClient, IScoresAccess
{
    public virtual async Task InsertScoreList(IEnumerable<Score> scores)
    {
        _ = await database.InsertAllAsync(scores);
    }

    /// <summary>
    /// Rows come newest first by savetime, capped at limit; for example, limit 3 on a Frage with
    /// five scores returns its three latest.
    /// </summary>
    public virtual async Task<List<Score>> GetLastFrageScore(string frageId, Lernalgorithmus lernalgorithmus, int limit)
    {
        return await database.QueryAsync<Score>(
            /*language=sqlite */
            "SELECT * FROM Scores WHERE Scores.frage_id = ? AND Scores.Lernalgorithmus = ? " +
            "ORDER BY Scores.savetime DESC LIMIT ?", frageId, lernalgorithmus, limit);
    }

    /// <summary>
    /// Only rows with SyncedFlag 0 are returned; the arguments follow the placeholder order, with
    /// Lernalgorithmus before thema_id.
    /// </summary>
    public virtual async Task<List<Score>> GetNonSyncScores(Thema thema, Lernalgorithmus lernalgorithmus)
    {
        return await database.QueryAsync<Score>(
            /*language=sqlite */
            "SELECT * FROM Scores INNER JOIN Frage ON Frage.obj_id = Scores.frage_id " +
            "WHERE Scores.SyncedFlag = 0 " +
            "AND Scores.Lernalgorithmus = ? AND Frage.thema_id = ? ",
            lernalgorithmus, thema.obj_id);
    }

    /// <summary>
    /// Uses the same join without the SyncedFlag filter, so both synced and unsynced rows are
    /// returned; here thema_id is the first placeholder.
    /// </summary>
    public virtual async Task<List<Score>> GetScores(Thema thema, Lernalgorithmus lernalgorithmus)
    {
        return await database.QueryAsync<Score>(
            /*language=sqlite */
            "SELECT * FROM Scores INNER JOIN Frage ON Frage.obj_id = Scores.frage_id " +
            "WHERE Frage.thema_id = ? AND Scores.Lernalgorithmus = ? ",
            thema.obj_id, lernalgorithmus);
    }
}
