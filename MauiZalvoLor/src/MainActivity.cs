/*
 * Declares the Android launcher activity that starts the MAUI app under the splash theme; its
 * behaviour all comes from MauiAppCompatActivity.
 */
using Android.App;
using Android.Content.PM;
using Microsoft.Maui;

namespace Maui.ZalvoLor;

/// <summary>
/// Android does not recreate the activity for the listed changes, such as rotation or a dark-mode
/// switch.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
