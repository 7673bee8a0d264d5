// Stand-in for the platform's web service: Kestrel on 127.0.0.1, one SOAP 1.1 endpoint and the catalogue files.
using System.Xml.Linq;

namespace Lernplattform.Server;

/// <summary>
/// Startet den Webdienst im eigenen Prozess (Host, Tests) oder über Program.cs.
/// </summary>
public sealed class WebService : IAsyncDisposable
{
    public const string Pfad = "/ws/service.asmx";
    static readonly XNamespace Ws = "http://www.learnservice.example/WS/";
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    readonly WebApplication app;

    /// <summary>z.B. http://127.0.0.1:41234</summary>
    public string BaseUrl { get; }

    /// <summary>Der Wert für ApplicationInfo.WebApiUrl.</summary>
    public string WebApiUrl => BaseUrl + Pfad;

    WebService(WebApplication app)
    {
        this.app = app;
        BaseUrl = app.Urls.First().TrimEnd('/');
    }

    /// <summary>
    /// Startet auf einem freien Port, wenn die URL Port 0 nennt. Ohne Datenordner bleibt der Zustand im Speicher.
    /// </summary>
    public static async Task<WebService> StartAsync(string url = "http://127.0.0.1:0", string? dataFolder = null)
    {
        var app = Create(["--urls", url], dataFolder);
        await app.StartAsync();
        return new WebService(app);
    }

    public Task StopAsync() => app.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    /// <summary>
    /// Baut die Anwendung; `--urls` wählt die Adresse (Standard http://127.0.0.1:5080), `--data DIR` den Datenordner.
    /// </summary>
    public static WebApplication Create(string[] args, string? dataFolder = null)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var dienst = new Dienst(new Katalog(), dataFolder ?? builder.Configuration["data"]);
        var app = builder.Build();

        app.MapPost(Pfad, async (HttpRequest request) =>
        {
            var methode = string.Empty;
            object wert;
            try
            {
                var aufruf = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync())
                    .Descendants(Soap + "Body").Elements().First();
                methode = aufruf.Name.LocalName;
                // sUT kann doppelt kommen (Wiederholungen des Clients); es gilt das erste.
                var werte = aufruf.Elements().GroupBy(x => x.Name.LocalName).ToDictionary(x => x.Key, x => x.First().Value);
                wert = dienst.Aufruf(methode, name => werte.GetValueOrDefault(name, string.Empty), $"{request.Scheme}://{request.Host}");
            }
            catch (Exception e)
            {
                wert = "Error: " + e.Message;
            }
            return Results.Text(Antwort(methode, wert), "text/xml; charset=utf-8");
        });

        // Katalogdatei (gzip), mit Range/206 für fortgesetzte Downloads.
        app.MapGet("/ws/katalog/{datei}", (string datei) =>
            dienst.Katalog.Dateien.TryGetValue(Path.GetFileNameWithoutExtension(datei), out var bytes)
                ? Results.File(bytes, "application/gzip", enableRangeProcessing: true)
                : Results.NotFound());
        return app;
    }

    /// <summary>
    /// SOAP-1.1-Antwort: Text, true/false oder eine Liste aus string-Elementen.
    /// </summary>
    static string Antwort(string methode, object wert) =>
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
            new XElement(Soap + "Body",
                new XElement(Ws + (methode + "Response"),
                    new XElement(Ws + (methode + "Result"), wert switch
                    {
                        bool b => b ? "true" : "false",
                        IEnumerable<string> zeilen => zeilen.Select(x => new XElement(Ws + "string", x)).ToList(),
                        _ => wert
                    }))))
        .ToString(SaveOptions.DisableFormatting);
}
