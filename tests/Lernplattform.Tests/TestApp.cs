using Lernplattform.Core;
using Lernplattform.Host;
using Lernplattform.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lernplattform.Tests;

/// <summary>
/// The registry (Helper) and the database connection are process-wide and set once, so all tests
/// share one app, built as the phone stand-in builds it (MauiProgram.CreateMauiApp under the
/// Host's device setup), with its data in a temp folder and the web service stand-in in this
/// process on a free port.
/// </summary>
public static class TestApp
{
    private static readonly Lazy<(string Folder, WebService Server, Phone Phone, string StartScreen)> app = new(() =>
    {
        var path = Path.Combine(Path.GetTempPath(), "lernplattform-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        var server = WebService.StartAsync().GetAwaiter().GetResult();
        Geraet.Output = null;
        var phone = Phone.Start(path, server.WebApiUrl).GetAwaiter().GetResult();
        Geraet.Ui.Idle(1500).GetAwaiter().GetResult();
        return (path, server, phone, Geraet.Ui.Invoke(() => Task.FromResult(phone.Screen.Render())).GetAwaiter().GetResult());
    });

    public static string Folder => app.Value.Folder;
    public static WebService Server => app.Value.Server;
    public static Phone Phone => app.Value.Phone;

    /// <summary>What the screen showed once the app had started.</summary>
    public static string StartScreen => app.Value.StartScreen;

    /// <summary>The screen as the Host prints it.</summary>
    public static string Screen() => Geraet.Ui.Invoke(() => Task.FromResult(Phone.Screen.Render())).GetAwaiter().GetResult();

    public static T Service<T>()
    {
        _ = app.Value;
        return Helper.Context.GetService<T>();
    }
}
