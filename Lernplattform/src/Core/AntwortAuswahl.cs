/*
 * SQLite row holding one selectable answer text, keyed by obj_id and linked to an answer through
 * the antwort_id column.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class AntwortAuswahl
    {
        [PrimaryKey, NotNull]
        public string obj_id { get; set; } = string.Empty;

        /// <summary>
        /// The stored column is antwort_id, so raw queries must use that name.
        /// </summary>
        [Column("antwort_id")]
        public string Antwort_id { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public int Nr { get; set; }

        /// <summary>
        /// 1 math 3 mögl AW; 2 math 4 mögl AW
        /// </summary>
        public int AntwortSet { get; set; }

        [Column("hinweis")]
        public string Hinweis { get; set; } = string.Empty;
    }
}
