/*
 * Maps a news row for sqlite-net keyed by the int Nr, holding text, title, link, optional image
 * bytes, a ShowFrom to ShowTill window and Thema filters.
 */
using SQLite;
using System;

namespace Lernplattform.Core
{
    public class News
    {
        [PrimaryKey]
        public int Nr { get; set; }
        public DateTime Datum { get; set; }
        public byte[] Image { get; set; }
        public string Text { get; set; } = string.Empty;
        public string Link { get; set; } = string.Empty;
        public string Titeltext { get; set; } = string.Empty;
        public string ThemaId { get; set; } = string.Empty;
        public string ExcludedThemaId { get; set; } = string.Empty;
        public DateTime ShowFrom { get; set; }
        public DateTime ShowTill { get; set; }
        /// <summary>
        /// AlreadyShowed is the only News property marked NoWebUpdate.
        /// </summary>
        [NoWebUpdate] 
        public bool AlreadyShowed { get; set; }
    }
}
