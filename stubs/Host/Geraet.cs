// Stand-in for the phone: what Android's MainApplication and the MAUI platform give the app (one UI
// thread, the Essentials' device answers). Email, browser, launcher, share, speech and vibration
// print what the device would do.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Lernplattform.Host;

public static class Geraet
{
    public static string DataFolder { get; private set; } = "";
    public static UiThread Ui { get; } = new();
    /// <summary>What the device was asked to do (mails, links, speech, vibration), newest last.</summary>
    public static ConcurrentQueue<string> Log { get; } = new();
    public static TextWriter? Output { get; set; } = Console.Out;

    internal static void Report(string text)
    {
        Log.Enqueue(text);
        Output?.WriteLine("[Gerät] " + text);
    }

    public static void Setup(string dataFolder)
    {
        DataFolder = dataFolder;
        Directory.CreateDirectory(Path.Combine(dataFolder, "data"));
        Directory.CreateDirectory(Path.Combine(dataFolder, "cache"));
        DispatcherProvider.SetCurrent(new UiDispatcherProvider());
        SetCurrent(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        SetCurrent(typeof(FileSystem), "SetCurrent", new PhoneFileSystem());
        SetCurrent(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
        SetCurrent(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        SetCurrent(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
        SetCurrent(typeof(Email), "SetDefault", new PhoneEmail());
        SetCurrent(typeof(Browser), "SetDefault", new PhoneBrowser());
        SetCurrent(typeof(Launcher), "SetDefault", new PhoneLauncher());
        SetCurrent(typeof(TextToSpeech), "SetDefault", new PhoneSpeech());
        SetCurrent(typeof(Vibration), "SetDefault", new PhoneVibration());
        SetCurrent(typeof(Share), "SetDefault", new PhoneShare());
        SetCurrent(typeof(Screenshot), "SetDefault", new PhoneScreenshot());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => Ui.IsUiThread), (Action<Action>)(a => Ui.Post(a))]);
    }

    // The platform sets these through internal setters; the device stand-in reaches them the same way.
    private static void SetCurrent(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [implementation]);

    private class PhoneAppInfo : IAppInfo
    {
        public string PackageName => "de.lernplattform.app";
        public string Name => "Lernplattform";
        public string VersionString => "13.1.27";
        public Version Version => new(13, 1, 27);
        public string BuildString => "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Report("Einstellungen des Geräts geöffnet");
    }

    private class PhoneFileSystem : IFileSystem
    {
        public string CacheDirectory => Path.Combine(DataFolder, "cache");
        public string AppDataDirectory => Path.Combine(DataFolder, "data");
        /// <summary>
        /// Every file name throws FileNotFoundException here, and AppPackageFileExistsAsync below
        /// always answers false, unlike MAUI, which opens and finds the files packaged with the
        /// app.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    private class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => "Host";
        public string Manufacturer => "Lernplattform";
        public string Name => "Host";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    private class PhoneDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        /// <summary>
        /// Handlers added here are dropped and never raised, unlike MAUI, which raises this event
        /// when the display turns or changes; the display info above never changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    private class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// Handlers added here are dropped and never raised, unlike MAUI, which raises this event
        /// when the network changes; this stub always reports Internet over WiFi.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    private class PhoneEmail : IEmail
    {
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage? message)
        {
            Report($"E-Mail an {string.Join(",", message?.To ?? [])}: {message?.Subject} ({message?.Attachments?.Count ?? 0} Anhänge)");
            return Task.CompletedTask;
        }
    }

    private class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Report("Browser öffnet " + uri);
            return Task.FromResult(true);
        }
    }

    private class PhoneLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Report("Öffnet " + uri); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) { Report("Öffnet Datei " + request.File?.FullPath); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    private class PhoneSpeech : ITextToSpeech
    {
        /// <summary>
        /// This stub lists no locales, unlike MAUI, which gives the device's text-to-speech
        /// locales; SpeakAsync below completes at once, whereas MAUI's task completes when speaking
        /// ends.
        /// </summary>
        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>([]);
        public Task SpeakAsync(string text, SpeechOptions? options = null, CancellationToken cancelToken = default)
        {
            Report("Spricht: " + text);
            return Task.CompletedTask;
        }
    }

    private class PhoneVibration : IVibration
    {
        public bool IsSupported => true;
        public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public void Vibrate(TimeSpan duration) => Report($"Vibriert {duration.TotalMilliseconds} ms");
        /// <summary>
        /// Cancel does nothing here, unlike MAUI, which stops a running vibration; Vibrate above
        /// only reports, so nothing is left running.
        /// </summary>
        public void Cancel() { }
    }

    private class PhoneShare : IShare
    {
        public Task RequestAsync(ShareTextRequest request) { Report("Teilt " + request.Text); return Task.CompletedTask; }
        public Task RequestAsync(ShareFileRequest request) { Report("Teilt Datei " + request.File?.FullPath); return Task.CompletedTask; }
        public Task RequestAsync(ShareMultipleFilesRequest request) { Report($"Teilt {request.Files?.Count} Dateien"); return Task.CompletedTask; }
    }

    // The host has no screen, so there is nothing to capture.
    private class PhoneScreenshot : IScreenshot
    {
        public bool IsCaptureSupported => false;
        public Task<IScreenshotResult> CaptureAsync() => throw new FeatureNotSupportedException("Kein Bildschirm");
    }
}

/// <summary>The app's one UI thread: a queue worked off by a dedicated thread.</summary>
public class UiThread
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;
    private int busy;
    private long lastWork = Environment.TickCount64;

    public UiThread()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == thread;

    public void Post(Action action)
    {
        Interlocked.Exchange(ref lastWork, Environment.TickCount64);
        queue.Add(action);
    }

    public Task<T> Invoke<T>(Func<Task<T>> func)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async () =>
        {
            try { done.SetResult(await func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    public Task Invoke(Func<Task> func) => Invoke(async () => { await func(); return true; });
    public Task Invoke(Action action) => Invoke(() => { action(); return Task.CompletedTask; });

    /// <summary>Waits until the UI thread has had nothing to do for the given quiet time.</summary>
    public async Task Idle(int quietMs = 400, int maxMs = 15000)
    {
        var start = Environment.TickCount64;
        while (Environment.TickCount64 - start < maxMs)
        {
            await Task.Delay(50);
            if (queue.Count == 0 && Volatile.Read(ref busy) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMs)
                return;
        }
    }

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new UiContext(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Volatile.Write(ref busy, 1);
            try { action(); }
            catch (Exception ex) { Geraet.Report("Unbehandelte Ausnahme im UI-Thread: " + ex); }
            finally
            {
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Volatile.Write(ref busy, 0);
            }
        }
    }

    private class UiContext(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ui.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object? state)
        {
            if (ui.IsUiThread) d(state);
            else ui.Invoke(() => d(state)).Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}

internal class UiDispatcherProvider : IDispatcherProvider
{
    private readonly UiDispatcher dispatcher = new();
    public IDispatcher GetForCurrentThread() => dispatcher;
}

internal class UiDispatcher : IDispatcher
{
    public bool IsDispatchRequired => !Geraet.Ui.IsUiThread;
    public bool Dispatch(Action action) { Geraet.Ui.Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Geraet.Ui.Post(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    private class UiTimer(UiDispatcher dispatcher) : IDispatcherTimer
    {
        private int generation;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler? Tick;

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            Schedule(++generation);
        }

        public void Stop()
        {
            IsRunning = false;
            generation++;
        }

        private void Schedule(int gen) => dispatcher.DispatchDelayed(Interval, () =>
        {
            if (!IsRunning || gen != generation) return;
            Tick?.Invoke(this, EventArgs.Empty);
            if (IsRepeating && IsRunning && gen == generation) Schedule(gen);
            else IsRunning = false;
        });
    }
}
