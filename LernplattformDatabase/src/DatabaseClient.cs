/*
 * Keeps one static SQLite connection that the access classes derived from this type share, so
 * InitDatabase must run before they query. InitDatabase opens that connection with write-ahead
 * logging and creates the tables. GetDatabaseForUpdate opens a separate connection to the same
 * file on each call. Both throw when the configured database path is blank.
 */
using static Lernplattform.Core.Helper;
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database;

public class DatabaseClient
{
    /// <summary>
    /// Null until InitDatabase assigns it. Because it is static, all subclasses and instances see
    /// the same connection.
    /// </summary>
    protected static SQLiteAsyncConnection? database;
    public static SQLiteAsyncConnection GetDatabaseForUpdate()
    {
        var path = Context.GetApplicationInfo(x => x.DatabasePath);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new Exception("No DatabasePath is set in ApplicationInfo");
        }
        // This connection is neither stored nor schema-prepared, and each call yields a new
        // connection that the caller owns.
        return new SQLiteAsyncConnection(path);
    }
    public static async Task<SQLiteAsyncConnection> InitDatabase()
    {
        if (database != null)
        {
            return database;
        }

        var path = Context.GetApplicationInfo(x => x.DatabasePath);

        if (string.IsNullOrWhiteSpace(path))
        {
            throw new Exception("No DatabasePath is set in ApplicationInfo");
        }

        database = new SQLiteAsyncConnection(path);
        await database.EnableWriteAheadLoggingAsync();

        // sqlite-net's CreateTableAsync also adds missing columns to existing tables, so this list
        // brings older files up to the current schema.
        await database.CreateTableAsync<Thema>();
        await database.CreateTableAsync<Produkte>();
        await database.CreateTableAsync<Kapitel>();
        await database.CreateTableAsync<Gebiet>();
        await database.CreateTableAsync<Mandant>();
        await database.CreateTableAsync<Unterkapitel>();
        await database.CreateTableAsync<Antwort>();
        await database.CreateTableAsync<AntwortAuswahl>();
        await database.CreateTableAsync<Bild>();
        await database.CreateTableAsync<Datei>();
        await database.CreateTableAsync<Frage>();
        await database.CreateTableAsync<GemerkteFrage>();
        await database.CreateTableAsync<Video>();
        await database.CreateTableAsync<Legal>();
        await database.CreateTableAsync<Theorie>();
        await database.CreateTableAsync<TheorieKapitel>();
        await database.CreateTableAsync<TheorieUnterkapitel>();
        await database.CreateTableAsync<FrageScore>();
        await database.CreateTableAsync<Setting>();
        try
        {
            await database.CreateTableAsync<Score>();
        }
        catch
        {
            // If creating Score fails, rows sharing frage_id and savetime are cut down to the one
            // with the highest rowid, and creation is retried once. A second failure propagates to
            // the caller.
            await database.ExecuteAsync("DELETE FROM Scores WHERE rowid NOT IN (SELECT MAX(rowid) FROM Scores GROUP BY frage_id, savetime)");
            await database.CreateTableAsync<Score>();
        }
        await database.CreateTableAsync<Tageswert>();
        await database.CreateTableAsync<PruefungAuswertung>();
        await database.CreateTableAsync<PruefungAuswertungAntwort>();
        await database.CreateTableAsync<PruefungAuswertungItem>();
        await database.CreateTableAsync<News>();
        await database.CreateTableAsync<DbSetting>();
        return database;
    }
}
