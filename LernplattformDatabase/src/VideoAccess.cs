/*
 * Looks up a Video by file name prefix and by an owning Frage, Antwort or theorie id.
 */
using System;
using Lernplattform.Core;

namespace Lernplattform.Database;

public class VideoAccess : DatabaseClient, IVideoAccess
{
    public async Task<Video> GetVideo(string filename, string obj_id)
    {
        // LIKE with a trailing % makes this a prefix match, so "intro" also matches "intro2.mp4";
        // the first matching row is returned, or null if none matches.
        return await database.FindWithQueryAsync<Video>(
            /*language=sqlite */
            "SELECT * FROM Video WHERE Name LIKE ? AND (frage_id = ? OR antwort_id = ? OR theorie_id = ?) ",
            filename + "%", obj_id, obj_id, obj_id);
    }
}
