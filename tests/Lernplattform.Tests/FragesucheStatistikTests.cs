using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Tests;

/// <summary>Search, the wrong / bookmarked / updated lists, statistics and the question list (J19-J25).</summary>
public class FragesucheStatistikTests
{
    private const string ThemaId = "e323a3f9-7370-4d28-ba72-7a734392d838";
    private const string Korb = "5b817d17-f7ff-4d6e-aba8-8d563214a333";
    private const string Stoppschild = "99d96d51-df09-4033-b5a6-4cc5a6dee277";
    private const string Zeichen = "6599a68c-c772-44bb-9699-edcaf3a642d6";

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

    private static T Finde<T>(Microsoft.Maui.Controls.Element element) where T : class =>
        element as T ?? Screen.Children(element).Select(Finde<T>).FirstOrDefault(x => x is not null)!;

    private static async Task<string> Suche(string text)
    {
        // typing and the Enter key as the Host's "type" and "enter" do, waiting once
        await TestApp.OnUi(() => Task.FromResult(TestApp.Phone.Screen.Type("Suchbegriff", text) && TestApp.Phone.Screen.Enter("Suchbegriff")));
        return TestApp.Screen();
    }

    [Fact]
    public async Task Suche_JederPraefixUndFreitext_FindetSeineFragen_VersteckteWorteOeffnenSeiten()
    {
        await Nutzer();
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();

        var nummer = await Suche("nr:13");
        Assert.Contains("Bringen Sie die Schritte", nummer);
        Assert.DoesNotContain("Wer hat an einer Kreuzung", nummer);
        // a number alone is searched as "org:", the id, which is the number where the id is blank
        var id = await Suche("3");
        Assert.Contains("Wie heißt das achteckige rote Verkehrszeichen", id);
        Assert.DoesNotContain("3 = gelb und weiß", id);
        Assert.Contains("Ampelphasen", await Suche("f:Ampel"));
        // free text before a prefix: both filter
        var beide = await Suche("Vorfahrt t:MultipleChoice");
        Assert.Contains("Wer hat an einer Kreuzung", beide);
        Assert.Contains("Was bedeutet dieses Zeichen", beide);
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

        // the hidden words open the support and the debug page
        await Task.Delay(1100);
        Assert.Contains("== SupportPage", await Suche(" support_page "));
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("== DebugPage", await Suche("dev_page"));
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

        // an emptied search field takes the found questions' "Lernen" with them
        await Task.Delay(1100);
        await TestApp.Execute("back");
        Assert.DoesNotContain("\nLernen\n", (await TestApp.Execute("type Suchbegriff ")).ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task FalscheUndGemerkteFragen_ListenUndLernen_MerklisteZuruecksetzen()
    {
        var thema = await Nutzer((Korb, false, 0), (Stoppschild, true, 0));
        await TestApp.OnUi(async () =>
        {
            await TestApp.Service<IFrageAccess>().ToggleFrageMerken(await TestApp.Service<IFrageAccess>().GetFrage(Stoppschild));
            // the catalogue update since the catalogue file's date marks the question that the change log edits
            thema.LastUpdate = "2025-03-01 08:00:00";
            await TestApp.Service<ISynchronisationFunc>().SyncFragenkatalog(thema, null, true);
        });

        var seite = await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        Assert.Contains("Falsche Fragen (1)", seite);
        Assert.Contains("Gemerkte Fragen (1)", seite);
        Assert.Contains("Aktualisierte Fragen (1)", seite);
        Assert.Contains("Wer hat an einer Kreuzung", await TestApp.Execute("tap Aktualisierte Fragen (1)"));
        Assert.Contains("Ziehen Sie alle Verbotszeichen in den Korb.", await TestApp.Execute("tap Falsche Fragen (1)"));
        // the three sections learn their lists alike
        Assert.Contains("Falsche Fragen\n", (await TestApp.Execute("tap Lernen (Falsche")).ReplaceLineEndings("\n"));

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

        // a question bookmarked after the reset shows in the open section
        await TestApp.Execute("tap Lernen (Falsche");
        await TestApp.Execute($"js frageMerkenAction {Korb}");
        Assert.Matches(@"Gemerkte Fragen \(1\)\s+▲\s+\d+\s+Ziehen Sie alle Verbotszeichen", await TestApp.Execute("back"));
    }

    [Fact]
    public async Task Statistik_NachBekanntenAntworten_KreisUndBalkenMitBlaettern()
    {
        // wrong today, right once today (score 0.5), right on three days ending 10 days ago (score 1)
        await Nutzer((Korb, false, 0), (Stoppschild, true, 0), (Zeichen, true, 12), (Zeichen, true, 11), (Zeichen, true, 10));
        await TestApp.Zeige<StatistikPage, StatistikViewModel>();
        var vm = ViewModel<StatistikViewModel>();

        Assert.Equal(13, vm.KreisDiaItem.CountFragen);
        Assert.Equal((1, 1, 1), (vm.KreisDiaItem.Score_Statistik.FragenCount_Richtig, vm.KreisDiaItem.Score_Statistik.FragenCount_TeilweiseRichtig, vm.KreisDiaItem.Score_Statistik.FragenCount_Falsch));
        var page = Screen.ShownPage(TestApp.Phone.Window.Page);
        var kreis = Leinwand.Zeichne(Finde<KreisDiagrammView>(page).Drawable).Where(x => x.Name == "FillPath").Select(x => (PathF)x.Args[0]!).ToList();
        // each answered share is 1/13 of the circle, clockwise from the top; the rest is not learned
        Assert.Equal([90f, 62.3f, 34.6f, 6.9f], kreis.Select(x => (float)Math.Round(x.GetArcAngle(0), 1)));
        Assert.Equal([62.3f, 34.6f, 6.9f, -270f], kreis.Select(x => (float)Math.Round(x.GetArcAngle(1), 1)));

        // the last seven days: today 1 right, 1 wrong, progress 100/13 * (1 + 0.5) = 12
        Assert.Equal(7, vm.Tageswerte.Count);
        Assert.Equal((1, 1.0, 12), (vm.Tageswerte[6].Correct, (double)vm.Tageswerte[6].False, (int)vm.Tageswerte[6].Score));
        var balken = Leinwand.Zeichne(Finde<BalkenDiagrammView>(page).Drawable);
        // axis 10 questions = 500 px, so each answer is a 50 px bar; the progress axis 25 = 500 px
        Assert.Equal([-50f, -50f], balken.Where(x => x.Name == "FillRectangle").Select(x => (float)x.Args[3]!).Where(x => x != 0));
        // today's progress dot (a circle of radius 4) at 12 of 25
        Assert.Equal(515 - 12 * 20f - 4, (float)balken.Last(x => x.Name == "FillEllipse").Args[1]!);

        Assert.True(vm.LeftButtonVisible);
        Assert.False(vm.RightButtonVisible);
        await TestApp.Execute("tap ◀");
        var zurueck = await TestApp.Execute("tap ◀");
        // the oldest window starts at the first day with answers
        Assert.Equal(DateTime.UtcNow.Date.AddDays(-12).ToUnixTimeSeconds(), vm.Tageswerte[0].Savetime);
        Assert.Equal((1, 0.0), (vm.Tageswerte[0].Correct, (double)vm.Tageswerte[0].False));
        Assert.DoesNotContain("◀", zurueck);
        Assert.Contains("▶", zurueck);
        await TestApp.Execute("tap ▶");
        Assert.Equal(DateTime.UtcNow.Date.AddDays(-4).ToUnixTimeSeconds(), vm.Tageswerte[6].Savetime);
    }

    [Fact]
    public async Task FragenListe_ZeigtStatusJeFrage_PopupMitLetztenVersuchen()
    {
        await Nutzer((Zeichen, false, 2), (Zeichen, true, 1), (Zeichen, false, 0), (Stoppschild, true, 2), (Stoppschild, true, 1), (Stoppschild, true, 0), (Korb, false, 0));
        await TestApp.Zeige<StatistikPage, StatistikViewModel>();
        await TestApp.Execute("tap Kreisdiagramm");
        var liste = (await TestApp.Execute("tap Ausführliche Statistik")).ReplaceLineEndings("\n");
        Assert.Contains("Was bedeutet dieses Zeichen?\n  NeedsRepeated", liste);
        Assert.Contains("Wie heißt das achteckige rote Verkehrszeichen? Setzen Sie das Wort aus Buchstaben zusammen.\n  Correct", liste);
        Assert.Contains("Ziehen Sie alle Verbotszeichen in den Korb.\n  Wrong", liste);
        Assert.Contains("Tippen Sie die Ampelphasen in ihrer Reihenfolge an, beginnend mit Rot.\n  New", liste);

        await Task.Delay(1100);
        var popup = await TestApp.Execute("tap Was bedeutet dieses Zeichen");
        Assert.Contains("Lernstand Frage 4", popup);
        // newest first
        Assert.Matches("- Falsch\\s+.*- Richtig\\s+.*- Falsch", popup);
        Assert.DoesNotContain("--- Popup ---", await TestApp.Execute("tap OK"));
    }
}
