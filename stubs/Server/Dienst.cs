// Stand-in for the platform's web service: the 21 web methods, accounts, tokens, purchases and learning state.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Lernplattform.Server;

class Konto
{
    public string Name = "", Email = "", Passwort = "";
    public bool Newsletter;
    public HashSet<string> Kaeufe = [], Themen = [];
    public Dictionary<string, Lernstand> Lernstaende = [];
}

class Lernstand
{
    public DateTime ResetDatum = DateTime.MinValue;
    public Dictionary<string, Merk> Gemerkt = [];
    public List<Wertung> Scores = [];
}

record Merk(bool IsGemerkt, long SaveTime);
record Wertung(string FrageId, long SaveTime, double Score);

class Zustand
{
    public Dictionary<string, Konto> Konten = [];
    public Dictionary<string, string> Tokens = [];
    public List<string> Mails = [], Protokolle = [];
}

class Fehler(string text) : Exception(text);

/// <summary>
/// Führt die Webmethoden aus. Der Zustand liegt im Speicher und, mit Datenordner, in zustand.json.
/// </summary>
class Dienst
{
    const string Datumsformat = "yyyy-MM-dd HH:mm:ss";
    static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    readonly string? datei;
    readonly Zustand zustand = new();
    public Katalog Katalog { get; }

    public Dienst(Katalog katalog, string? datenordner)
    {
        Katalog = katalog;
        if (string.IsNullOrEmpty(datenordner))
            return;
        Directory.CreateDirectory(datenordner);
        datei = Path.Combine(datenordner, "zustand.json");
        if (File.Exists(datei))
            zustand = JsonSerializer.Deserialize<Zustand>(File.ReadAllText(datei), Json)!;
    }

    /// <summary>
    /// Antwortet mit string, bool oder einer Zeilenliste; Fehler werfen Fehler("Text").
    /// </summary>
    public object Aufruf(string methode, Func<string, string> p, string host)
    {
        lock (zustand)
        {
            var ergebnis = methode switch
            {
                "AT_RegisterUser" => Registrieren(Text(p("sLoginName")).Trim(), p("sEmail").Trim(), p("sPwd"), p("sNewsletter") == "1"),
                "AT_AppLogin" => Anmelden(Text(p("sUsr")).Trim(), p("sPwd")),
                "AT_PasswortVergessen" => PasswortVergessen(Text(p("sUserOrEmail")).Trim()),
                "AT_ProtokollEmail" => Protokoll(Text(p("sTitle")), Text(p("sBody"))),
                "AT_GetLegals" => Katalog.Rechtstexte,
                _ when methode.StartsWith("UT_") => Benutzeraufruf(methode, p, host),
                _ => throw new Fehler("Unbekannte Methode " + methode)
            };
            if (datei != null)
                File.WriteAllText(datei, JsonSerializer.Serialize(zustand, Json));
            return ergebnis;
        }
    }

    object Benutzeraufruf(string methode, Func<string, string> p, string host)
    {
        var token = p("sUT");
        if (string.IsNullOrWhiteSpace(token))
            throw new Fehler("UT fehlt!");
        if (!zustand.Tokens.TryGetValue(token, out var schluessel))
            throw new Fehler("Benutzer nicht vorhanden!");
        var konto = zustand.Konten[schluessel];
        var themen = Katalog.Daten.Themen;
        switch (methode)
        {
            case "UT_PasswortAendern":
                PasswortPruefen(konto, p("sPwdOld"));
                konto.Passwort = p("sPwdNew");
                return true;
            case "UT_SetEmail":
                PasswortPruefen(konto, p("sPwd"));
                EmailFrei(p("sEmail").Trim(), konto);
                konto.Email = p("sEmail").Trim();
                return true;
            case "UT_GetEmail":
                return konto.Email;
            case "UT_DeleteUser":
                zustand.Konten.Remove(schluessel);
                foreach (var alt in zustand.Tokens.Where(x => x.Value == schluessel).ToList())
                    zustand.Tokens.Remove(alt.Key);
                Console.WriteLine($"[Webdienst] Konto {konto.Name} gelöscht");
                return true;
            case "UT_IsAutoSync2":
                return false;
            case "UT_GetObjects":
                return p("sObjIds").Split('|').Select(id => Katalog.Objekte.GetValueOrDefault((p("sObjType"), id))).OfType<string>().ToList();
            case "UT_SyncPurchases":
                // Nur gemeldete Käufe von Themen, die im Store verkauft werden; kostenlose brauchen keinen.
                foreach (var id in p("sThemenIds").Split('|'))
                    if (Katalog.FindeThema(id) is { Kostenlos: false })
                        konto.Kaeufe.Add(id);
                konto.Themen.UnionWith(konto.Kaeufe);
                return string.Join("|", konto.Kaeufe);
            case "UT_SyncGemerkteFragen":
                return Merkliste(StandVon(konto, p("sThemaId")), Datum(p("sLastDelDate")), p("sGemerktArr"));
            case "UT_SyncScoresUTC":
                if (Katalog.FindeThema(p("sThemaId")) is { Kostenlos: false } && !konto.Kaeufe.Contains(p("sThemaId")))
                    throw new Fehler("Lernstandsynchronisation nur in der Vollversion.");
                return Scores(StandVon(konto, p("sThemaId")), Unix(Datum(p("sLastDate"))), p("sScoreArr"));
            case "UT_GetGebiete":
                return Katalog.Gebiete;
            case "UT_GetNews":
                return Katalog.News;
            case "UT_GetDBPath":
                var thema = Katalog.FindeThema(p("sThemaId")) ?? throw new Fehler("Thema nicht gefunden.");
                konto.Themen.Add(thema.Id);
                return $"{host}/ws/katalog/{thema.Id}.zip|{Katalog.Dateien[thema.Id].Length}|{Katalog.Daten.Stand}";
            case "UT_GetContainerThemenFromUsr":
                return themen.Where(x => p("sContainerId") == Katalog.Daten.Container && konto.Themen.Contains(x.Id)).Select(x => x.Id).ToList();
            case "UT_GetContainerThemenFull":
            case "UT_GetContainerGebietThemenFull":
                return themen.Where(x => p("sContainerId") == Katalog.Daten.Container && (methode == "UT_GetContainerThemenFull" || x.Gebiet == p("sGebietId")))
                    .Select(x => Katalog.Objekte[("Thema", x.Id)]).ToList();
            case "UT_GetChangeLogUTC":
                var seit = Datum(p("sLastDateUTC"));
                return Katalog.Daten.Aenderungen
                    .Where(x => Datum(x.Datum) > seit && (x.Typ == "Thema" ? x.Id : Katalog.Objekte.GetValueOrDefault(("Frage", x.Id))?.Split('|')[2]) == p("sThemaId"))
                    .Select(x => $"{x.Typ}|{x.Art}|{x.Id}|{x.Datum}").ToList();
            default:
                throw new Fehler("Unbekannte Methode " + methode);
        }
    }

    bool Registrieren(string name, string email, string passwort, bool newsletter)
    {
        if (name.Length == 0 || email.Length == 0 || passwort.Length == 0)
            throw new Fehler("Benutzername, E-Mail-Adresse und Passwort sind nötig.");
        if (zustand.Konten.ContainsKey(name.ToLowerInvariant()))
            throw new Fehler("Der Benutzername ist bereits vergeben.");
        EmailFrei(email, null);
        zustand.Konten[name.ToLowerInvariant()] = new Konto { Name = name, Email = email, Passwort = passwort, Newsletter = newsletter };
        Console.WriteLine($"[Webdienst] Konto {name} <{email}> angelegt");
        return true;
    }

    string Anmelden(string benutzer, string passwort)
    {
        var konto = Suchen(benutzer);
        if (konto == null || konto.Passwort != passwort)
            throw new Fehler("Benutzername oder Passwort ist falsch.");
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        zustand.Tokens[token] = konto.Name.ToLowerInvariant();
        return token;
    }

    bool PasswortVergessen(string benutzerOderEmail)
    {
        var konto = Suchen(benutzerOderEmail) ?? throw new Fehler("Zu diesem Namen oder dieser E-Mail-Adresse gibt es kein Konto.");
        var neu = RandomNumberGenerator.GetString("abcdefghkmnpqrstuvwxyz23456789", 10);
        konto.Passwort = Katalog.B(neu);
        var mail = $"An: {konto.Email}\nBetreff: Ihr neues Passwort\nHallo {konto.Name}, Ihr neues Passwort lautet: {neu}";
        zustand.Mails.Add(mail);
        Console.WriteLine("[Webdienst] E-Mail würde gesendet:\n" + mail);
        return true;
    }

    bool Protokoll(string titel, string text)
    {
        zustand.Protokolle.Add(titel + "\n" + text);
        Console.WriteLine($"[Webdienst] Fehlerbericht: {titel}\n{text}");
        return true;
    }

    /// <summary>
    /// Ein neueres Löschdatum des Geräts gilt; je Frage gewinnt die neuere Markierung. Antwort: Löschdatum, dann alle Markierungen.
    /// </summary>
    static List<string> Merkliste(Lernstand stand, DateTime geraetReset, string zeilen)
    {
        if (geraetReset > stand.ResetDatum)
        {
            stand.ResetDatum = geraetReset;
            foreach (var alt in stand.Gemerkt.Where(x => x.Value.SaveTime < Unix(geraetReset)).ToList())
                stand.Gemerkt.Remove(alt.Key);
        }
        foreach (var f in Felder(zeilen))
            if (bool.TryParse(f[1], out var gemerkt) && long.TryParse(f[2], out var zeit) && zeit >= Unix(stand.ResetDatum)
                && (!stand.Gemerkt.TryGetValue(f[0], out var alt) || alt.SaveTime <= zeit))
                stand.Gemerkt[f[0]] = new Merk(gemerkt, zeit);
        return [stand.ResetDatum.ToString(Datumsformat, CultureInfo.InvariantCulture),
            .. stand.Gemerkt.Select(x => $"{x.Key}|{x.Value.IsGemerkt}|{x.Value.SaveTime}")];
    }

    /// <summary>
    /// Speichert die neuen Wertungen und gibt die seit der letzten Synchronisation hinzugekommenen zurück,
    /// ohne die eben gesendeten: Zeilen frage_id|zeit|score|zeit|score…
    /// </summary>
    static List<string> Scores(Lernstand stand, long seit, string zeilen)
    {
        var neu = Felder(zeilen).Select(f => new Wertung(f[0], long.Parse(f[1]), double.Parse(f[2].Replace(',', '.'), CultureInfo.InvariantCulture))).ToList();
        stand.Scores.AddRange(neu.Where(x => !stand.Scores.Any(s => s.FrageId == x.FrageId && s.SaveTime == x.SaveTime)));
        return stand.Scores.Where(x => x.SaveTime > seit && !neu.Any(n => n.FrageId == x.FrageId && n.SaveTime == x.SaveTime))
            .GroupBy(x => x.FrageId)
            .Select(g => g.Key + string.Concat(g.OrderBy(x => x.SaveTime).Select(x => $"|{x.SaveTime}|{x.Score}"))).ToList();
    }

    Konto? Suchen(string benutzerOderEmail) => zustand.Konten.Values.FirstOrDefault(x =>
        x.Name.Equals(benutzerOderEmail, StringComparison.OrdinalIgnoreCase) || x.Email.Equals(benutzerOderEmail, StringComparison.OrdinalIgnoreCase));

    void EmailFrei(string email, Konto? eigenes)
    {
        if (email.Length == 0 || zustand.Konten.Values.Any(x => x != eigenes && x.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
            throw new Fehler("Die E-Mail-Adresse ist bereits vergeben.");
    }

    static void PasswortPruefen(Konto konto, string passwort)
    {
        if (konto.Passwort != passwort)
            throw new Fehler("Das Passwort ist falsch.");
    }

    Lernstand StandVon(Konto konto, string themaId)
    {
        if (Katalog.FindeThema(themaId) == null)
            throw new Fehler("Thema nicht gefunden.");
        konto.Themen.Add(themaId);
        return konto.Lernstaende.TryGetValue(themaId, out var stand) ? stand : konto.Lernstaende[themaId] = new Lernstand();
    }

    static IEnumerable<string[]> Felder(string zeilen) =>
        zeilen.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => x.Split('|')).Where(x => x.Length >= 3);

    static string Text(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    static DateTime Datum(string text) =>
        DateTime.TryParseExact(text, [Datumsformat, "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var datum) ? datum : DateTime.MinValue;

    static long Unix(DateTime datum) => new DateTimeOffset(DateTime.SpecifyKind(datum, DateTimeKind.Utc)).ToUnixTimeSeconds();
}
