// Stand-in for the phone's start: what Android's MainApplication and the MAUI platform do to bring
// the app's window up (MauiProgram.CreateMauiApp, the window, its page events).
using Lernplattform.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Lernplattform.Host;

public class Phone
{
    public required MauiApp MauiApp { get; init; }
    public required Window Window { get; init; }
    public required Screen Screen { get; init; }

    /// <summary>Builds the app through its composition root and opens its window on the UI thread.</summary>
    public static Task<Phone> Start(string dataFolder, string serverUrl)
    {
        Geraet.Setup(dataFolder);
        return Geraet.Ui.Invoke(() =>
        {
            var mauiApp = global::Maui.ZalvoLor.MauiProgram.CreateMauiApp();
            // The app's own address is a fixed setting; the phone stand-in points it at the server stand-in.
            Helper.Context.SetApplicationInfo(x => x.WebApiUrl, serverUrl);
            var application = mauiApp.Services.GetRequiredService<IApplication>();
            var window = (Window)application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return Task.FromResult(new Phone { MauiApp = mauiApp, Window = window, Screen = new Screen(window) });
        });
    }
}
