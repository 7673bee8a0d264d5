/*
 * Maps a sqlite-net row that stores a binary payload in Daten, along with its content type, file
 * name and string ids that attach it to a Frage, Antwort, group, Video, Thema or Theorie row.
 */
using SQLite;
using System;

namespace Lernplattform.Core
{
    public class Bild
    {
        public byte[] Daten { get; set; }
        /// <summary>
        /// The primary key defaults to an empty string, so two instances whose id is never set
        /// would share one key.
        /// </summary>
        [PrimaryKey, NotNull] public string obj_id { get; set; } = string.Empty;
        public string Bemerkung { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public string Filename { get; set; } = string.Empty;
        [Column("frage_id")]
        public string Frage_id { get; set; } = string.Empty;
        [Column("antwort_id")]
        public string Antwort_id { get; set; } = string.Empty;
        /// <summary>
        /// Column attributes bind these properties to differently named columns, for example
        /// GroupId for Group_id.
        /// </summary>
        [Column("GroupId")]
        public string Group_id { get; set; } = string.Empty;
        [Column("video_id")]
        public string Video_id { get; set; } = string.Empty;
        [Column("thema_id")]
        public string Thema_id { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        [Column("theorie_id")]
        public string Theorie_id {get;set;} = string.Empty; 
    }
}
