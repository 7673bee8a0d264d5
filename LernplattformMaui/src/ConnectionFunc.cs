/*
 * Classifies the device's current network access for the app's logic layer, using the MAUI
 * Connectivity API. Constrained internet and cellular-only internet both count as HotSpot, Wi-Fi
 * internet counts as Wifi, and every other state counts as None.
 */
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui;

public class ConnectionFunc : IConnectionFunc
{
    public InternetType IsInternetAvailable()
    {
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.ConstrainedInternet) return InternetType.HotSpot;
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            // Wi-Fi is checked before cellular, so a device with both profiles reports Wifi;
            // internet access over any other profile, such as Ethernet alone, falls through to
            // None.
            if (Microsoft.Maui.Networking.Connectivity.Current.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi)) return InternetType.Wifi;
            if (Microsoft.Maui.Networking.Connectivity.Current.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.Cellular)) return InternetType.HotSpot;
        }

        return InternetType.None;
    }
}
