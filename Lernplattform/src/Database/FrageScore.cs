/*
 * Per-question learning state row, plus a statistics shape mapped to the same FrageScore table for
 * count queries.
 */
using Lernplattform.Core;
using SQLite;

namespace Lernplattform.Database
{
    [Table(nameof(FrageScore))]
    public class FrageScore
    {
        /// <summary>
        /// One row per question, since frage_id is both the key and unique.
        /// </summary>
        [PrimaryKey, NotNull, Unique]
        public string frage_id { get; set; } = string.Empty;

        /// <summary>
        /// Kept as a long; how the time is encoded is decided by the code that writes it.
        /// </summary>
        [Column("followUpDate")]
        public long FollowUpDate { get; set; }

        [Column("score")]
        public double Score { get; set; }

        [Column("correctInRow")]
        public int CorrectInRow { get; set; }

        /// <summary>
        /// Without a Column attribute, the column takes the property name.
        /// </summary>
        public Lernalgorithmus Lernalgorithmus { get; set; }

    }

    /// <summary>
    /// for Statistik questions to lern
    /// </summary>
    [Table(nameof(FrageScore))]
    public class FrageScore_Statistik
    {
        public int FragenCount_Richtig { get; set; } = 0;

        public int FragenCount_TeilweiseRichtig { get; set; } = 0;

        public int FragenCount_Falsch { get; set; } = 0;
    }
}
