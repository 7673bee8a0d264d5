/*
 * Returns the first Datei whose filename starts with filename and whose question, answer or theory
 * id is obj_id.
 */
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database;

public class DateiAccess :DatabaseClient,IDateiAccess
{
    public async Task<Datei> GetDatei(string filename, string obj_id)
    {
        return await database.FindWithQueryAsync<Datei>("SELECT * FROM Datei WHERE Filename LIKE ? AND (frage_id = ? OR antwort_id = ? OR theorie_id = ?) ", filename + "%", obj_id, obj_id, obj_id);
    }
}
