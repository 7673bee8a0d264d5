/*
 * Maps a Kapitel row for sqlite-net, with its numbering, Thema_id, flags, InAppId and Pruefung
 * settings.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Kapitel
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public bool IsMitUnterkapiteln { get; set; }
        public bool IsProbekapitel { get; set; }
        public int Nr { get; set; }
        public string Bemerkung { get; set; } = string.Empty;
        public string Bezeichnung { get; set; } = string.Empty;
        [Column("thema_id")]
        public string Thema_id { get; set; } = string.Empty;
        public string InAppId { get; set; } = string.Empty;
        /// <summary>
        /// IsPruefung is stored as an int, unlike the bool IsPruefungOnly. PruefungAnzFragen and
        /// PruefungKorrekt share their names with Thema columns.
        /// </summary>
        public int IsPruefung { get; set; }
        public int PruefungAnzFragen { get; set; }
        public int PruefungKorrekt { get; set; }
        public bool IsPruefungOnly { get; set; }
        public bool IsAktiv {get;set;}
    }
}
