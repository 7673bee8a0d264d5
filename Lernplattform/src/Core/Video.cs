/*
 * Maps a Video row for sqlite-net: Name, Width and Height, ids for its Vorschaubild, Endebild and
 * Datei, and the Frage, Antwort or Theorie it belongs to.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Video
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Bemerkung { get; set; } = string.Empty;
        /// <summary>
        /// Each id property maps to a lower-case column through Column and stays an empty string
        /// when unset.
        /// </summary>
        [Column("vorschaubild_id")]
        public string Vorschaubild_id { get; set; } = string.Empty;
        [Column("endebild_id")]
        public string Endebild_id { get; set; } = string.Empty;
        [Column("datei_id")]
        public string Datei_id { get; set; } = string.Empty;
        [Column("frage_id")]
        public string Frage_id { get; set; } = string.Empty;
        [Column("antwort_id")]
        public string Antwort_id { get; set; } = string.Empty;
        public int Width { get; set; }
        public int Height { get; set; }
        [Column("theorie_id")]
        public string Theorie_id {get;set;} = string.Empty; 
    }
}
