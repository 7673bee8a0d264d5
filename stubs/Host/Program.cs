// Stand-in for the phone: starts the server stand-in (unless --server URL is given), brings the app
// up through MauiProgram.CreateMauiApp and reads screen commands, one a line, from standard input.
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
    if (line.Trim() == "") continue;
    if (line.Trim() == "quit") break;
    Console.WriteLine(await phone.Execute(line));
}

if (serverApp is not null) await serverApp.StopAsync();
return;

async Task Print() => Console.Write(await Geraet.Ui.Invoke(() => Task.FromResult(phone.Screen.Render())));
