/*
 * Legacy key-value setting row, optionally scoped by gebiet_id and thema_id, kept only for
 * migration; the Obsolete attribute flags each use and points to ISettingAccess.
 */
using SQLite;

namespace Lernplattform.Database
{
    /// <summary>
    /// only to upgrade from Xamarin to Maui
    /// </summary>
    [Obsolete($"{nameof(DbSetting)} is only to upgrade from Xamarin to Maui. For Maui settings use the ISettingAccess Service")]

    public class DbSetting
    {
        [PrimaryKey, NotNull]
        public string obj_id { get; set; } = string.Empty;
        public string gebiet_id { get; set; } = string.Empty;
        public string thema_id { get; set; } = string.Empty;

        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;


        /// <summary>
        /// The parameterless constructor lets the SQLite library create instances when it reads
        /// rows.
        /// </summary>
        public DbSetting()
        {

        }
    }




}
