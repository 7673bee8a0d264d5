/*
 * Declares one async Video lookup by file name and owner id.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IVideoAccess
{
    Task<Video> GetVideo(string filename, string obj_id);
}
