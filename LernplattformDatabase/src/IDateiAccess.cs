/*
 * Declares one async lookup of a Datei by file name and owner id.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IDateiAccess
{
    Task<Datei> GetDatei(string filename, string obj_id);
}
