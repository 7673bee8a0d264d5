/*
 * SQLite row telling whether a question is bookmarked, one row per question, with the save time as
 * a long.
 */
using SQLite;

namespace Lernplattform.Database
{
    public class GemerkteFrage
    {
        [PrimaryKey, NotNull, Unique]
        public string frage_id { get; set; } = string.Empty;

        [Column("isgemerkt")]
        public bool IsGemerkt { get; set; } = false;

        [Column("savetime")]
        public long SaveTime { get; set; }

    }
}
