// Stand-in for the phone: starts the server stand-in (unless --server URL is given), brings the app
// up through MauiProgram.CreateMauiApp and reads screen commands, one a line, from standard input.
using System.Text.RegularExpressions;
using Lernplattform.Host;

string? server = null;
var data = Path.Combine(Path.GetTempPath(), "lernplattform-host");
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--server") server = args[++i];
    else if (args[i] == "--data") data = args[++i];
}

Lernplattform.Server.WebService? serverApp = null;
if (server is null)
{
    serverApp = await Lernplattform.Server.WebService.StartAsync("http://127.0.0.1:0", Path.Combine(data, "server"));
    server = serverApp.BaseUrl;
}
var phone = await Phone.Start(data, server.TrimEnd('/') + Lernplattform.Server.WebService.Pfad);
await Geraet.Ui.Idle(1500);
await Print();

while (Console.ReadLine() is { } line)
{
    var parts = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
    var command = parts.Groups[1].Value;
    var rest = parts.Groups[2].Value;
    if (command == "") continue;
    if (command == "quit") break;
    string? answer = null;
    await Geraet.Ui.Invoke(async () =>
    {
        switch (command)
        {
            case "show":
                break;
            case "tap":
                if (!phone.Screen.Tap(rest)) answer = "Nicht gefunden: " + rest;
                break;
            case "type":
                var typed = Regex.Match(rest, @"^(""[^""]*""|\S+)\s*(.*)$");
                if (!phone.Screen.Type(typed.Groups[1].Value.Trim('"'), typed.Groups[2].Value)) answer = "Keine Eingabe: " + typed.Groups[1].Value;
                break;
            case "back":
                if (!phone.Screen.CurrentPage.SendBackButtonPressed()) answer = "Zurück ohne Wirkung";
                break;
            case "js":
                var js = Regex.Match(rest, @"^(\S+)\s+(\S+)\s*(.*)$");
                answer = phone.Screen.Js(js.Groups[1].Value, js.Groups[2].Value, js.Groups[3].Value) ? null : "Keine Frage-Ansicht";
                break;
            case "html":
                answer = phone.Screen.Html() ?? "Keine Frage-Ansicht";
                break;
            default:
                answer = "Befehle: show, tap TEXT, type NAME TEXT, back, js CONTEXT ID DATA, html, quit";
                break;
        }
        await Task.CompletedTask;
    });
    await Geraet.Ui.Idle();
    if (answer is not null) Console.WriteLine(answer);
    if (command != "html") await Print();
}

if (serverApp is not null) await serverApp.StopAsync();
return;

async Task Print() => Console.Write(await Geraet.Ui.Invoke(() => Task.FromResult(phone.Screen.Render())));
