/*
 * Reads Bild rows through the inherited shared connection, either the area icons via
 * Gebiet.icon_id or the first image whose filename starts with the given name and that belongs to
 * obj_id.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using SQLite;

namespace Lernplattform.Database;

public class BildAccess : DatabaseClient , IBildAccess
{
    public async virtual Task<List<Bild>> GetGebietBilder()
    {
        return await database.QueryAsync<Bild>($"SELECT Bild.* FROM Bild INNER JOIN Gebiet ON Bild.obj_id = Gebiet.icon_id");
    }
    public async Task<Bild> GetImage(string filename,string obj_id)
    {
        return await database.FindWithQueryAsync<Bild>($"SELECT * FROM Bild WHERE Filename LIKE ? AND (frage_id = ? OR antwort_id = ? OR theorie_id = ?) ", filename + "%", obj_id, obj_id, obj_id);
    }
}
