/*
 * Maps an Unterkapitel row for sqlite-net that is tied to its Kapitel through Kapitel_id, which is
 * stored in column kapitel_id.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Unterkapitel
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public bool IsProbekapitel { get; set; }
        public int Nr { get; set; }
        public string Bemerkung { get; set; } = string.Empty;
        public string Bezeichnung { get; set; } = string.Empty;
        [Column("kapitel_id")]
        public string Kapitel_id { get; set; } = string.Empty;
    }
}
