/*
 * Describes one change to an object by timestamp, ObjType, ObjId and WebUpdateType. ObjType must
 * be set at initialization.
 */
using System;

namespace Lernplattform.Core
{
    public class ItemChange
    {
        public DateTime Zeitstempel;
        public required string ObjType { get; set; }
        public WebUpdateType ChangeType { get; set; }
        public string ObjId { get; set; } = string.Empty;

    }
}
