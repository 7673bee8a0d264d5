/*
 * Maps a sqlite-net row of a legal text with its Bezeichnung, and stores Aenderungsdatum as a
 * double.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Legal
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public string Bezeichnung { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public double Aenderungsdatum { get; set; }
    }
}
