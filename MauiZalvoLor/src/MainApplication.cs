/*
 * Android application entry point that delegates building the MAUI app to
 * MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Runtime;

namespace Maui.ZalvoLor;

[Application]
public class MainApplication : MauiApplication
{
	/// <summary>
	/// The Android runtime uses this constructor to wrap the native application handle.
	/// </summary>
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}
		protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
