/*
 * Snapshot of network, device, display and user state gathered into one object, with every string
 * and list starting empty instead of null.
 */
namespace Lernplattform.Core;

public class InfoHelper
{
    /// <summary>
    /// The network flags are independent booleans that stay false until set.
    /// </summary>
    public bool Internet { get; set; }
    public bool ConstrainedInternet { get; set; }

    public bool WifiEnabled { get; set; }
    public bool CellularEnabled { get; set; }

    /// <summary>
    /// Starts as an empty list so callers can add errors without a null check.
    /// </summary>
    public List<string> Errors { get; set; } = new List<string>();

    public ApplicationInfo AppInfo { get; set; } = new ApplicationInfo();

    public UserSettings UserSettings { get; set; } = new UserSettings();

    public string CurrentThema { get; set; } = string.Empty;

    public string Manufacturer { get; set; } = string.Empty;

    public string DeviceType { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;

    public string Idiom { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string Platform { get; set; } = string.Empty;

    public string OsVersion { get; set; } = string.Empty;

    /// <summary>
    /// Display values are kept as strings, so callers must parse them before doing any arithmetic.
    /// </summary>
    public string DisplayHeight { get; set; } = string.Empty;
    public string DisplayWidth { get; set; } = string.Empty;
    public string DisplayDensity { get; set; } = string.Empty;
    public string DisplayOrientation { get; set; } = string.Empty;
    public string DisplayRotation { get; set; } = string.Empty;
    public string DisplayRefreshRate { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty; entries keep the order in which callers append them.
    /// </summary>
    public List<string> NavigationHistory { get; set; } = new();

}
