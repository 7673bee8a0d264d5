/*
 * Score values over time per question; frage_id and savetime together form one unique index, so a
 * question has at most one entry per timestamp.
 */
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database
{
    [Table("Scores")]
    public class Score
    {
        [Indexed(Name = "obj_id", Order = 1, Unique = true), Column("frage_id"), NotNull]
        public string frage_id { get; set; } = string.Empty;

        [Indexed(Name = "obj_id", Order = 2, Unique = true),Column("savetime"), NotNull]
        public long SaveTime { get; set; }

        [Column("score")]
        public double ScoreVal { get; set; } = 0;

        public int SyncedFlag { get; set; } = 0;

        /// <summary>
        /// Nullable, so entries may be stored without a learning algorithm.
        /// </summary>
        public Lernalgorithmus? Lernalgorithmus { get; set; }
    }
}
