/*
 * Maps one Frage row for sqlite-net: its Fragentext, Nr, Punkte, multiple-choice flags and
 * Hinweis, plus the Thema, Kapitel, Unterkapitel, Theorie and Org ids that place it.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Frage
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public bool IsMultipleChoice { get; set; }
        public string ErfasstAm { get; set; } = string.Empty;
        public string ErfasstVon { get; set; } = string.Empty;
        public int Nr { get; set; }
        [Column("punkte")]
        public int Punkte { get; set; }
        public bool IsGrundstoff { get; set; }
        public bool IsMultipleChoiceExt { get; set; }
        public int MultipleChoiceExtAnz { get; set; }
        public string Fragentext { get; set; } = string.Empty;
        /// <summary>
        /// The placement ids are plain string columns with no foreign-key attribute, and each
        /// Column attribute keeps the table's lower-case column name.
        /// </summary>
        [Column("thema_id")]
        public string Thema_id { get; set; } = string.Empty;
        [Column("kapitel_id")]
        public string Kapitel_id { get; set; } = string.Empty;
        [Column("unterkapitel_id")]
        public string Unterkapitel_id { get; set; } = string.Empty;
        [Column("hinweis")]
        public string Hinweis { get; set; } = string.Empty;
        [Column("OrgId")]
        public string Org_id { get; set; } = string.Empty;
        /// <summary>
        /// FragenTyp is an enum, which sqlite-net stores by its integer value by default.
        /// </summary>
        public FragenTyp Fragentyp { get; set; }
        [Column("theorie_id")]
        public string Theorie_id {get;set;} = string.Empty; 
        public int FrageAktualisiertAm {get; set;}
    }
}
