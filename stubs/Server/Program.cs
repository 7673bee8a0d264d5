// Stand-in for the platform's web service: `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data DIR]`.
var app = Lernplattform.Server.WebService.Create(args);
app.Start();
Console.WriteLine("Webdienst: " + string.Join(", ", app.Urls.Select(x => x + Lernplattform.Server.WebService.Pfad)));
app.WaitForShutdown();
