// Stand-in for the phone's start: what Android's MainApplication and the MAUI platform do to bring
// the app's window up (MauiProgram.CreateMauiApp, the window, its page events).
using System.Reflection;
using System.Text.RegularExpressions;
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

    private long letzterBefehl;

    /// <summary>
    /// One command of the Host (show, tap, type, enter, back, js, html), done as the screen would, then
    /// waits until the app is idle. Returns what the Host prints: a note if the command found
    /// nothing, and the screen (for html the page's HTML).
    /// </summary>
    public async Task<string> Execute(string line)
    {
        var parts = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
        var command = parts.Groups[1].Value;
        var rest = parts.Groups[2].Value;
        string? answer = null;
        // A person's next touch comes a moment after the screen changed (the app drops a navigation
        // within 1000 ms of the last one).
        var warten = 1100 - (Environment.TickCount64 - letzterBefehl);
        if (command is "tap" or "back" && warten > 0) await Task.Delay((int)warten);
        await Geraet.Ui.Invoke(() =>
        {
            switch (command)
            {
                case "show":
                    break;
                case "tap":
                    if (!Screen.Tap(rest)) answer = "Nicht gefunden: " + rest;
                    break;
                case "type":
                    var typed = Regex.Match(rest, @"^(""[^""]*""|\S+)\s*(.*)$");
                    if (!Screen.Type(typed.Groups[1].Value.Trim('"'), typed.Groups[2].Value)) answer = "Keine Eingabe: " + typed.Groups[1].Value;
                    break;
                case "enter":
                    if (!Screen.Enter(rest.Trim('"'))) answer = "Keine Eingabe: " + rest;
                    break;
                case "back":
                    if (!Screen.Back()) answer = "Zurück ohne Wirkung";
                    break;
                case "js":
                    var js = Regex.Match(rest, @"^(\S+)\s+(\S+)\s*(.*)$");
                    if (!Screen.Js(js.Groups[1].Value, js.Groups[2].Value, js.Groups[3].Value)) answer = "Keine Frage-Ansicht";
                    break;
                case "html":
                    break;
                default:
                    answer = "Befehle: show, tap TEXT, type NAME TEXT, enter NAME, back, js CONTEXT ID DATA, html, quit";
                    break;
            }
        });
        await Geraet.Ui.Idle();
        // A person touches a question page only once it shows its question.
        for (var i = 0; i < 150 && await Geraet.Ui.Invoke(() => Task.FromResult(Screen.LaedtFrage())); i++)
            await Geraet.Ui.Idle(100);
        letzterBefehl = Environment.TickCount64;
        // the page shows what the app put into it once it is idle
        if (command == "html") return await Geraet.Ui.Invoke(() => Task.FromResult(Screen.Html() ?? "Keine Frage-Ansicht"));
        var screen = await Geraet.Ui.Invoke(() => Task.FromResult(Screen.Render()));
        return answer is null ? screen : answer + Environment.NewLine + screen;
    }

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
            // The platform's navigation reports each finished page change (NavigatedFrom / NavigatedTo) to the pages.
            var navigationen = new HashSet<NavigationPage>();
            void Melden(Element element)
            {
                if (element is not NavigationPage navigation || !navigationen.Add(navigation)) return;
                var vorher = navigation.CurrentPage;
                navigation.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName != nameof(NavigationPage.CurrentPage) || navigation.CurrentPage == vorher) return;
                    var von = vorher;
                    var art = navigation.Navigation.NavigationStack.Contains(von) ? NavigationType.Push : NavigationType.Pop;
                    vorher = navigation.CurrentPage;
                    navigation.Dispatcher.Dispatch(() => typeof(NavigationPage).GetMethod("SendNavigated", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(navigation, [von, art]));
                };
            }
            window.DescendantAdded += (_, e) => Melden(e.Element);
            foreach (var element in ((IVisualTreeElement)window).GetVisualTreeDescendants().OfType<Element>()) Melden(element);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return Task.FromResult(new Phone { MauiApp = mauiApp, Window = window, Screen = new Screen(window) });
        });
    }
}
