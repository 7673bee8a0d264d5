using SQLite;

namespace Lernplattform.Database
{
    /// <summary>
    /// One row per saved daily value; nothing in this class keeps the dates unique.
    /// </summary>
    [Table("Tageswerte")]
    public class Tageswert
    {
        /// <summary>
        /// DB identity
        /// </summary>
        [PrimaryKey, NotNull, AutoIncrement, Unique, Column("id")]
        public int id { get; set; }

        /// <summary>
        /// date-to-long
        /// </summary>
        [NotNull, Column("savetime")]
        public long Savetime { get; set; }

        [NotNull, Column("correct")]
        public int Correct { get; set; }

        /// <summary>
        /// The column is named "false"; SQLite-net quotes it in SQL, but hand-written queries must
        /// quote it too.
        /// </summary>
        [NotNull, Column("false")]
        public int False { get; set; }

        [NotNull, Column("score")]
        public double Score { get; set; }

        /// <summary>
        /// is Lernalgo used in (for) this entry first time today
        /// </summary>
        [Ignore]
        public bool IsNew { get; set; } = false;
    }

}
