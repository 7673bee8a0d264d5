using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Views;

namespace Lernplattform.Tests;

/// <summary>Search, the wrong / bookmarked / updated lists, statistics and the question list (J19-J25).</summary>
public class FragesucheStatistikTests
{
    private const string ThemaId = "e323a3f9-7370-4d28-ba72-7a734392d838";
    private const string Kreuzung = "d06f77f1-af40-4c08-9fc0-18be489cf787";
    private const string Stoppschild = "99d96d51-df09-4033-b5a6-4cc5a6dee277";

    /// <summary>A new user with the free topic and the given answers, saved by the learning system as the question page does.</summary>
    private static async Task<Thema> Nutzer(params (string FrageId, bool Richtig, int TageZurueck)[] antworten)
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(ThemaId);
        await TestApp.OnUi(async () =>
        {
            foreach (var (frageId, richtig, tage) in antworten)
            {
                var lernsystem = TestApp.Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem();
                await lernsystem.AddFrageListe(thema, await TestApp.Service<IFrageAccess>().GetFragen(thema));
                var algo = lernsystem.CreateLernalgorythmus();
                await algo.SaveFrageAnswer((await algo.GoToFrage(frageId)).Frage, richtig, DateTime.UtcNow.AddDays(-tage));
            }
        });
        return thema;
    }

    private static T ViewModel<T>() => (T)Screen.ShownPage(TestApp.Phone.Window.Page).BindingContext;

    private static async Task<string> Suche(string text)
    {
        await TestApp.Execute("type Suchbegriff " + text);
        return await TestApp.Execute("enter Suchbegriff");
    }

    [Fact]
    public async Task Suche_JederPraefixUndFreitext_FindetSeineFragen()
    {
        await Nutzer();
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();

        Assert.Contains("Ergänzen Sie die zulässigen Höchstgeschwindigkeiten", await Suche("t:Input"));
        var nummer = await Suche("nr:13");
        Assert.Contains("Bringen Sie die Schritte", nummer);
        Assert.DoesNotContain("Wer hat an einer Kreuzung", nummer);
        // a number alone searches the id, which is the number where the id is blank
        Assert.Contains("Wie heißt das achteckige rote Verkehrszeichen", await Suche("3"));
        Assert.Contains("Welches Bild zeigt", await Suche("org:7"));
        Assert.Contains("Ampelphasen", await Suche("f:Ampel"));
        // "von rechts" stands in an answer only; prefixes combine
        var antwort = await Suche("a:von rechts t:MultipleChoice");
        Assert.Contains("Wer hat an einer Kreuzung", antwort);
        Assert.DoesNotContain("Was bedeutet dieses Zeichen", antwort);
        // free text looks in numbers, texts and answers, in any case
        Assert.Contains("Was bedeutet dieses Zeichen", await Suche("einbahnstraße"));

        var leer = await Suche("xyzxyz");
        Assert.Contains("Keine Treffer", leer);
        Assert.Contains("Zu deiner Suche wurde keine Frage gefunden.", leer);
        await TestApp.Execute("tap OK");
    }

    [Fact]
    public async Task Suche_TrefferAntippenUndAlleLernen_OeffnenDieFrageseite()
    {
        await Nutzer();
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        await Suche("Vorfahrt");
        var frage = await TestApp.Execute("tap Wer hat an einer Kreuzung");
        Assert.Contains("== FragePage ==", frage);
        Assert.Contains("Ausgewählte Frage", frage);
        await TestApp.Execute("show");
        Assert.Contains("Wer hat an einer Kreuzung", Geraet.Log.Last(x => x.Contains("changeDivContent")));

        await Task.Delay(1100);
        await TestApp.Execute("back");
        await Task.Delay(1100);
        Assert.Contains("Gesuchte Fragen", await TestApp.Execute("tap Lernen"));
    }

    [Fact]
    public async Task Suche_VersteckteWorte_OeffnenSupportUndDebugSeite()
    {
        await Nutzer();
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("== SupportPage", await Suche(" support_page "));
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("== DebugPage", await Suche("dev_page"));
    }

    [Fact]
    public async Task FalscheUndGemerkteFragen_ListenUndLernen_MerklisteZuruecksetzen()
    {
        var thema = await Nutzer((Kreuzung, false, 0), (Stoppschild, true, 0));
        await TestApp.OnUi(async () =>
        {
            await TestApp.Service<IFrageAccess>().ToggleFrageMerken(await TestApp.Service<IFrageAccess>().GetFrage(Stoppschild));
            // the catalogue update marks the question that the change log edits
            await TestApp.Service<ISynchronisationFunc>().SyncFragenkatalog(thema, null, true);
        });

        var seite = await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("Falsche Fragen (1)", seite);
        Assert.Contains("Gemerkte Fragen (1)", seite);
        Assert.Contains("Aktualisierte Fragen (1)", seite);
        var falsche = await TestApp.Execute("tap Falsche Fragen (1)");
        Assert.Contains("Wer hat an einer Kreuzung", falsche);
        Assert.Contains("Falsche Fragen\n", (await TestApp.Execute("tap Lernen")).ReplaceLineEndings("\n"));

        seite = await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("Wer hat an einer Kreuzung", await TestApp.Execute("tap Aktualisierte Fragen (1)"));
        await TestApp.OnUi(() => ViewModel<FragesuchePageViewModel>().UpdatedFragenLernenCommand.ExecuteAsync(null));
        Assert.Contains("Aktualisierte Fragen", await TestApp.Execute("show"));

        seite = await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("Wie heißt das achteckige", await TestApp.Execute("tap Gemerkte Fragen (1)"));
        Assert.Contains("Ausgewählte Frage", await TestApp.Execute("tap Wie heißt das achteckige"));
        await TestApp.Execute("show");
        Assert.Contains("Wie heißt das achteckige", Geraet.Log.Last(x => x.Contains("changeDivContent")));
        seite = await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        await TestApp.Execute("tap Gemerkte Fragen (1)");
        Assert.Contains("Möchtest du alle gemerkten Fragen zurücksetzen?", await TestApp.Execute("tap Zurücksetzen"));
        Assert.Contains("Gemerkte Fragen (0)", await TestApp.Execute("tap OK"));
        Assert.Empty(await TestApp.Service<IFrageAccess>().GetGemerkteFragen(thema));
        var reset = await TestApp.Service<ISettingsFunc>().GetSetting(x => x.LastGemerkteFragenResetDate, thema);
        Assert.InRange(reset, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
    }
}
