/*
 * SQLite row for a subject area: its key, display name and the id of its icon.
 */
using SQLite;

namespace Lernplattform.Database
{
    public  class Gebiet
    {
        [PrimaryKey, NotNull]
        public string obj_id { get; set; } = string.Empty;

        public string Bezeichnung { get; set; } = string.Empty;

        public string Icon_id { get; set; } = string.Empty;
    }
}
