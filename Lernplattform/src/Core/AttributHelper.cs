/*
 * Defines a memberless marker attribute and a property attribute recording a setting type and two
 * flags.
 */
namespace Lernplattform.Core;

public class NoWebUpdateAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property)]
public class SettingInfoAttribute : Attribute
{
    /// <summary>
    /// Both flags default to false, so only the setting type must be given.
    /// </summary>
    public SettingInfoAttribute(SettingType settingsType, bool deleteOnLogout = false,bool syncSetting=false)
    {
         SettingsType = settingsType;
        DeleteOnLogout = deleteOnLogout;
        IsSyncSetting = syncSetting;
    }

    public SettingType SettingsType { get; }
    
    public bool DeleteOnLogout { get; set; }

    public bool IsSyncSetting { get; set; }
}
