/*
 * Maps a Thema row for sqlite-net, covering its descriptive texts, availability flags, Gebiet and
 * Mandant ids, InAppId, GruppenKz and Pruefung settings.
 */
using SQLite;

namespace Lernplattform.Core
{
    public class Thema
    {
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public float ProbeProzent { get; set; }
        /// <summary>
        /// PruefungAktiv and PruefungKapitelweise are stored as ints, not bools, next to the count
        /// and percentage columns.
        /// </summary>
        public int PruefungAktiv { get; set; }
        public int PruefungDauer { get; set; }
        public int PruefungKapitelweise { get; set; }
        public int PruefungAnzFragen { get; set; }
        public int PruefungKorrekt { get; set; }
        public int PruefungKorrektProz { get; set; }
        public string Beschreibung { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string Bezeichnung { get; set; } = string.Empty;
        public string Copyright { get; set; } = string.Empty;
        public string IPhoneTitel { get; set; } = string.Empty;
        public string IPhoneBeschreibung { get; set; } = string.Empty;
        public bool AppKostenlos { get; set; }
        public int WerbungIntervall { get; set; }
        public string ServiceEmail { get; set; } = string.Empty;
        /// <summary>
        /// Gebiet_id and Mandant_id have no Column attribute, so their column names match the
        /// property names.
        /// </summary>
        public string Gebiet_id { get; set; } = string.Empty;
        public string Mandant_id { get; set; } = string.Empty;
        public double PruefungAbLernstand {get;set;}
        public string PruefungBeschreibung {get;set;} = string.Empty;
        /// <summary>
        /// Four Thema properties are marked NoWebUpdate: SitemapDescription, BereitsMotiviert,
        /// IsDownloaded and IsSubscribed.
        /// </summary>
        [NoWebUpdate] 
        public string SitemapDescription {get;set;} = string.Empty;
        [NoWebUpdate] 
        public double BereitsMotiviert {get;set;}
        public string InAppId {get;set;} = string.Empty;
        public bool IsAvailable {get;set;}
        public string GruppenKz {get;set;} = string.Empty;
        [NoWebUpdate]
        public bool IsDownloaded {get;set;}
        /// <summary>
        /// LastUpdate is kept as a string rather than a date type.
        /// </summary>
        public string LastUpdate {get;set;} = string.Empty;
        [NoWebUpdate]
        public bool IsSubscribed {get;set;}
    }
}
