// Stand-in for the platform's web service: its content, built from the seed catalogue Katalog.json.
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Lernplattform.Server;

record Seed(string Container, string Stand, List<Gebiet> Gebiete, List<Thema> Themen, List<Aenderung> Aenderungen, List<News> News, List<Rechtstext> Rechtstexte);
record Gebiet(string Id, string Name);
record Thema(string Id, string Gebiet, string Name, string Beschreibung, string Copyright, string Email, bool Kostenlos, string InAppId, Pruefung? Pruefung, List<Kapitel> Kapitel);
record Pruefung(int Dauer, int Fragen, int Korrekt, int Prozent, string Text);
record Kapitel(string Id, string Name, bool Probe, List<Kapitel>? Unterkapitel, List<Frage>? Fragen);
record Frage(string Id, string Typ, string Text, string? Hinweis, string? Bild, List<Antwort> Antworten);
record Antwort(string Text, bool Richtig, int Zuordnung, string? Bild, List<List<string>>? Auswahl);
record Aenderung(string Typ, string Art, string Id, string Datum, string? Text);
record News(int Nr, string Datum, string Titel, string Text, string Link, string Von, string Bis);
record Rechtstext(string Id, string Name, string Datum, string Text);

/// <summary>
/// Zeilen im Format des Clients (Typ|Feld|…, Textfelder Base64) und die Katalogdateien je Thema.
/// </summary>
class Katalog
{
    // Index = FragenTyp-Nummer des Clients.
    static readonly string[] Typen = ["", "MultipleChoice", "Freitext", "Input", "Select", "Zuordnung", "", "", "", "", "",
        "ImageSwipe", "AnswerVariation", "ImageSelection", "MultiImageSelection", "TextSequenz", "SwipePool", "SwipePoolLetters"];

    // Ein Pixel PNG für alle Bilder.
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGMwaLgAAAJkAYHZ8Z5+AAAAAElFTkSuQmCC";

    public Seed Daten { get; }
    /// <summary>Aktueller Stand je Typ und Id, für UT_GetObjects.</summary>
    public Dictionary<(string Typ, string Id), string> Objekte { get; } = [];
    /// <summary>Gzip der Importzeilen je Thema, Stand der Datei (ohne spätere Änderungen).</summary>
    public Dictionary<string, byte[]> Dateien { get; } = [];
    public List<string> Gebiete { get; } = [];
    public List<string> News { get; }
    public List<string> Rechtstexte { get; }

    public Katalog()
    {
        using var stream = typeof(Katalog).Assembly.GetManifestResourceStream("Katalog.json")!;
        Daten = JsonSerializer.Deserialize<Seed>(stream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        foreach (var gebiet in Daten.Gebiete)
        {
            Gebiete.Add(Z("Gebiet", gebiet.Id, B(gebiet.Name), gebiet.Id + "-icon"));
            Gebiete.Add(Z("Bild", gebiet.Id + "-icon", "", "", "", "image/png", "gebiet.png", "", "", Png));
        }
        foreach (var thema in Daten.Themen)
        {
            foreach (var (typ, id, zeile) in Zeilen(thema, true))
                Objekte[(typ, id)] = zeile;
            using var ziel = new MemoryStream();
            using (var gzip = new GZipStream(ziel, CompressionLevel.Optimal))
                gzip.Write(Encoding.UTF8.GetBytes(string.Concat(Zeilen(thema, false).Select(x => x.Zeile + "\n"))));
            Dateien[thema.Id] = ziel.ToArray();
        }
        News = Daten.News.Select(x => Z(x.Nr, x.Datum, B(x.Text), B(x.Link), B(x.Titel), Png, "-", "-", x.Von, x.Bis, "", "")).ToList();
        Rechtstexte = Daten.Rechtstexte.Select(x => Z("Legal", x.Id, x.Name, x.Datum, B(x.Text))).ToList();
    }

    public Thema? FindeThema(string id) => Daten.Themen.FirstOrDefault(x => x.Id == id);

    /// <summary>
    /// Alle Zeilen eines Themas; aktuell = mit den Änderungen des Änderungsprotokolls.
    /// </summary>
    IEnumerable<(string Typ, string Id, string Zeile)> Zeilen(Thema t, bool aktuell)
    {
        var p = t.Pruefung;
        // Die aktuelle Themenzeile trägt das Datum ihrer letzten Änderung, wo es nach dem Stand liegt; die Datei behält den Stand.
        var fragenIds = t.Kapitel.SelectMany(k => (k.Fragen ?? []).Concat((k.Unterkapitel ?? []).SelectMany(u => u.Fragen ?? []))).Select(f => f.Id).ToHashSet();
        var stand = aktuell ? Daten.Aenderungen.Where(x => x.Typ == "Thema" ? x.Id == t.Id : fragenIds.Contains(x.Id)).Select(x => x.Datum).Append(Daten.Stand).Max()! : Daten.Stand;
        yield return ("Thema", t.Id, Z("Thema", t.Id, B(t.Name), B(t.Beschreibung), B(t.Name), B(t.Beschreibung), B(t.Copyright), B(t.Email),
            p != null, p?.Dauer ?? 0, false, p?.Fragen ?? 0, p?.Korrekt ?? 0, p?.Prozent ?? 0, B(p?.Text ?? ""), B(t.InAppId),
            stand, B(""), t.Gebiet, "", t.Kostenlos, 0, 0, "", "", "", "", "", "", Png));
        var nr = 0;
        for (var k = 0; k < t.Kapitel.Count; k++)
        {
            var kapitel = t.Kapitel[k];
            var unterkapitel = kapitel.Unterkapitel ?? [];
            var fragen = (kapitel.Fragen ?? []).Select(x => (Frage: x, Uk: ""))
                .Concat(unterkapitel.SelectMany(u => (u.Fragen ?? []).Select(x => (Frage: x, Uk: u.Id)))).ToList();
            yield return ("Kapitel", kapitel.Id, Z("Kapitel", kapitel.Id, k + 1, B(kapitel.Name), unterkapitel.Count > 0, p != null,
                fragen.Count, 0, kapitel.Probe, false, true, ""));
            for (var u = 0; u < unterkapitel.Count; u++)
                yield return ("Unterkapitel", unterkapitel[u].Id, Z("Unterkapitel", unterkapitel[u].Id, kapitel.Id, u + 1, B(unterkapitel[u].Name), unterkapitel[u].Probe));
            foreach (var (f, uk) in fragen)
            {
                nr++;
                var text = (aktuell ? Daten.Aenderungen.LastOrDefault(x => x.Typ == "Frage" && x.Art == "E" && x.Id == f.Id)?.Text : null) ?? f.Text;
                var typ = Array.IndexOf(Typen, f.Typ);
                yield return ("Frage", f.Id, Z("Frage", f.Id, t.Id, kapitel.Id, uk, nr, B(text), "", "", "", B(f.Hinweis ?? ""), "", "",
                    typ == 1, 1, false, false, B(nr.ToString()), 0, typ));
                if (f.Bild != null)
                    yield return ("Bild", f.Id + "-bild", Z("Bild", f.Id + "-bild", f.Id, "", "", "image/png", f.Bild, "", "", Png));
                for (var a = 0; a < f.Antworten.Count; a++)
                {
                    var antwort = f.Antworten[a];
                    var id = $"{f.Id}-{a + 1}";
                    yield return ("Antwort", id, Z("Antwort", id, f.Id, a + 1, B(antwort.Text), "",
                        antwort.Zuordnung > 0 ? B(antwort.Zuordnung.ToString()) : "", antwort.Richtig, B("")));
                    if (antwort.Bild != null)
                        yield return ("Bild", id + "-bild", Z("Bild", id + "-bild", f.Id, id, "", "image/png", antwort.Bild, "", "", Png));
                    var auswahl = antwort.Auswahl ?? [];
                    for (var s = 0; s < auswahl.Count; s++)
                        for (var n = 0; n < auswahl[s].Count; n++)
                            yield return ("AntwortAuswahl", $"{id}-{s + 1}-{n + 1}", Z("AntwortAuswahl", $"{id}-{s + 1}-{n + 1}", id, s + 1, n + 1, B(auswahl[s][n]), B("")));
                }
            }
        }
    }

    static string Z(params object[] felder) => string.Join("|", felder);

    public static string B(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
}
