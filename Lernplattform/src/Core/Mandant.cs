/*
 * Maps a Mandant row for sqlite-net with Bezeichnung and Icon_id strings.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Mandant
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public string Bezeichnung { get; set; } = string.Empty;
        public string Icon_id { get; set; } = string.Empty;
    }
}
