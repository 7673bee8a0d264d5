/*
 * Three SQLite row types for an exam result: a header with totals and a pass flag, per-chapter
 * items, and per-question answers, both child types pointing back to the header through
 * pruefungauswertung_id.
 */
using SQLite;
using System.Collections.Generic;

namespace Lernplattform.Database
{
    public class PruefungAuswertung
    {
        /// <summary>
        /// Auto-incremented by SQLite, so the value is assigned on insert and is the one the child
        /// rows store in pruefungauswertung_id.
        /// </summary>
        [PrimaryKey, NotNull, AutoIncrement, Unique]
        public int obj_id { get; set; }

        public string thema_id { get; set; } = string.Empty;

        public int AnzahlFragen { get; set; }
        public int BestandenBei { get; set; }
        public int AnzahlFragenRichtig { get; set; }
        public bool Bestanden { get; set; }

        [NotNull]
        public long SaveTime { get; set; }

        /// <summary>
        /// Ignore keeps both lists out of the table, so loading a header leaves them empty; they
        /// must be filled from and saved to the child tables separately.
        /// </summary>
        [Ignore]
        public List<PruefungAuswertungItem> Auswertung { get; set; } = new List<PruefungAuswertungItem>();

        [Ignore]
        public List<PruefungAuswertungAntwort> Antworten { get; set; } = new List<PruefungAuswertungAntwort>();

        public PruefungAuswertung()
        {
            Auswertung = new List<PruefungAuswertungItem>();
            Antworten = new List<PruefungAuswertungAntwort>();
        }

    }


    /// <summary>
    /// One chapter's result within an exam, holding its own question count, pass threshold and
    /// correct count.
    /// </summary>
    public class PruefungAuswertungItem
    {
        [PrimaryKey, NotNull, AutoIncrement, Unique]
        public int obj_id { get; set; }

        [NotNull]
        public int pruefungauswertung_id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int KapitelNr { get; set; }

        public int AnzahlFragen { get; set; }
        public int BestandenBei { get; set; }
        public int RichtigBeantwortet { get; set; }
        public bool Bestanden { get; set; }
    }


    /// <summary>
    /// One answered question within an exam, with its position and the parameters needed to restore
    /// the answer.
    /// </summary>
    public class PruefungAuswertungAntwort
    {
        [PrimaryKey, NotNull, AutoIncrement, Unique]
        public int obj_id { get; set; }

        [NotNull]
        public int pruefungauswertung_id { get; set; }

        [NotNull]
        public string frage_id { get; set; } = string.Empty;

        public int Nr { get; set; }

        public string ResolveParams { get; set; } = string.Empty;
    }


}
