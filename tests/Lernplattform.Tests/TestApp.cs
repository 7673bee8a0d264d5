using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;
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

    /// <summary>A Host command (tap, type, back, js, html, show) as the screen does it; returns the screen.</summary>
    public static Task<string> Execute(string line) => Phone.Execute(line);

    /// <summary>Runs on the app's UI thread and waits until the app is idle.</summary>
    public static async Task<T> OnUi<T>(Func<Task<T>> work)
    {
        _ = app.Value;
        var result = await Geraet.Ui.Invoke(work);
        await Geraet.Ui.Idle();
        return result;
    }

    public static Task OnUi(Func<Task> work) => OnUi(async () => { await work(); return true; });

    /// <summary>
    /// A new user of the server stand-in, registered and logged in through the app's account
    /// service; open popups are closed first. Returns the user name (password "geheim1").
    /// </summary>
    public static async Task<string> Anmelden()
    {
        var name = "nutzer" + Guid.NewGuid().ToString("N")[..8];
        await OnUi(async () =>
        {
            await Mopups.Services.MopupService.Instance.PopAllAsync(false);
            var account = Helper.Context.GetService<IAccountFunc>();
            if (!string.IsNullOrEmpty(await Helper.Context.GetService<ISettingsFunc>().GetSetting(x => x.UserToken)))
                await account.Logout(null, false);
            await account.Register(name, name + "@example.org", "geheim1", "geheim1", true, false);
            await account.Login(name, "geheim1");
        });
        return name;
    }

    /// <summary>Downloads a topic of the seed catalogue (if not yet there) and selects it, as the app does.</summary>
    public static Task<Thema> ThemaWaehlen(string themaId) => OnUi(async () =>
    {
        var thema = (await Helper.Context.GetService<IThemaAccess>().GetThemenList()).FirstOrDefault(t => t.obj_id == themaId);
        if (thema is null || !thema.IsDownloaded)
        {
            await Helper.Context.GetService<IContentFunc>().DownloadThema(themaId, null!, CancellationToken.None);
            thema = (await Helper.Context.GetService<IThemaAccess>().GetThemenList()).First(t => t.obj_id == themaId);
        }
        await Helper.Context.GetService<IAccountFunc>().SelectThemaAndGruppenKz(thema);
        return thema;
    });

    /// <summary>Opens a page as the menu does (new root page) and returns the screen.</summary>
    public static async Task<string> Zeige<TPage, TViewModel>(Dictionary<string, object>? parameters = null) where TPage : BasePage where TViewModel : BaseViewModel
    {
        // navigation within 1000 ms of the last is dropped by NavigationFunc
        await Task.Delay(1100);
        await OnUi(() => Helper.Context.GetService<INavigationFunc>().ChangeRootPage<TPage, TViewModel>(parameters));
        return await Execute("show");
    }
}
