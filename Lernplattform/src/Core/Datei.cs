/*
 * Maps a sqlite-net row holding a binary payload in Daten, with its content type, file name and
 * the Frage, Antwort or Theorie id it is attached to.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Datei
    {
        public byte[] Daten { get; set; }
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public string Bemerkung { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public string Filename { get; set; } = string.Empty;
        /// <summary>
        /// Column attributes bind the three id properties to lower-case column names.
        /// </summary>
        [Column("frage_id")]
        public string Frage_id { get; set; } = string.Empty;
        [Column("antwort_id")]
        public string Antwort_id { get; set; } = string.Empty;
        [Column("theorie_id")]
        public string Theorie_id {get;set;} = string.Empty; 
    }
}
