/*
 * Declares async reads of Bild entries, one of them looked up by file name and owner id.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IBildAccess
{
    Task<List<Bild>> GetGebietBilder();
    Task<Bild> GetImage(string filename, string obj_id);
}
