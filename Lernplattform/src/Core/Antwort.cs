/*
 * SQLite row for one answer to a question, keyed by obj_id and tied to its question through
 * frage_id.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Antwort
    {
        [PrimaryKey, NotNull]
        public string obj_id { get; set; } = string.Empty;

        public string Antworttext { get; set; } = string.Empty;

        public bool IsKorrekt { get; set; }

        public string frage_id { get; set; } = string.Empty;

        public int Nr { get; set; }

        public int Zuordnung { get; set; }

        /// <summary>
        /// Maps to the column hinweis rather than to the property name.
        /// </summary>
        [Column("hinweis")]
        public string Hinweis { get; set; } = string.Empty;
    }
}
