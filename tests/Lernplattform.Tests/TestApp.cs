using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lernplattform.Tests;

/// <summary>
/// The registry (Helper) and the database connection are process-wide and set once, so all tests
/// share one app built here, with its database in a temp folder.
/// </summary>
public static class TestApp
{
    private static readonly Lazy<string> folder = new(() =>
    {
        var path = Path.Combine(Path.GetTempPath(), "lernplattform-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        var builder = new HelperBuilder<HelperData>();
        // same order as the app's MauiProgram
        new CoreBuilder(builder).AddServices();
        new APIBuilder(builder).AddServices();
        new DatabaseBuilder(builder).AddServices();
        new LogicBuilder(builder).AddServices().AddResources();
        builder.SetApplicationInfo(x => x.DatabasePath, Path.Combine(path, "main.db"));
        builder.SetApplicationInfo(x => x.CashePath, path);
        // the platform's web service: the stand-in in this process, on a free port
        var server = WebService.StartAsync().GetAwaiter().GetResult();
        builder.SetApplicationInfo(x => x.WebApiUrl, server.WebApiUrl);
        builder.SetApplicationInfo(x => x.Version, "13.1.27");
        builder.SetApplicationInfo(x => x.ContainerId, "00000000-0000-0000-0000-000000000000");
        // the phone's network state (006's ConnectionFunc reads MAUI Connectivity)
        builder.AddService<IConnectionFunc, Online>();
        builder.Build();
        return path;
    });

    public static string Folder => folder.Value;

    private class Online : IConnectionFunc
    {
        public InternetType IsInternetAvailable() => InternetType.Wifi;
    }

    public static T Service<T>()
    {
        _ = Folder;
        return Helper.Context.GetService<T>();
    }
}
