/*
 * Reads answers and their choice options through the shared connection inherited from
 * DatabaseClient.
 */
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database;

public class AntwortAccess : DatabaseClient, IAntwortAccess
{
    public async Task<List<Antwort>> GetFragenAntworten(Thema thema)
    {
        // All answers to all questions of the topic, matched through Frage.thema_id, in no set
        // order.
        return await database.QueryAsync<Antwort>("SELECT Antwort.* FROM Antwort INNER JOIN Frage ON Frage.obj_id = Antwort.frage_id WHERE Frage.thema_id = ?", thema.obj_id);
    }
    public async Task<List<Antwort>> GetAntworten(string frageId)
    {
        return await database.Table<Antwort>().Where(a => a.frage_id == frageId).OrderBy(a => a.Nr).ToListAsync();
    }

    public async Task<List<AntwortAuswahl>> GetAntwortAuswahl(string antwortId)
    {
        // ORDER BY RANDOM() shuffles the options anew on each call.
        return await database.QueryAsync<AntwortAuswahl>($"SELECT * FROM AntwortAuswahl WHERE antwort_id = ? ORDER BY RANDOM()", antwortId);
    }
}
