using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui;
using Lernplattform.Maui.Views;

namespace Lernplattform.Tests;

/// <summary>
/// The practice exam (J18) through the exam page and the question page, answers sent as the page's
/// script sends them.
/// </summary>
public class PruefungTests
{
    private const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";     // exam: 15 minutes, 10 questions, 70 %
    private const string Verkauft = "b35312ed-2477-4545-aed2-b7613386a131"; // no exam

    // the running exam: PruefungPage hands the app's learning system to the question page
    private static ILernenAlgo Pruefung => ((LernsystemFunc)TestApp.Service<ILernsystemFunc>()).LernenAlgo!;

    // NavigationFunc drops a navigation within a second of the last; Execute returns only after
    // 400 ms without work on the UI thread.
    private static Task NaechsteNavigation() => Task.Delay(700);

    private static async Task<string> PruefungsseiteZeigen(string themaId)
    {
        await TestApp.Anmelden();
        await TestApp.ThemaWaehlen(themaId);
        // the menu doesn't open the page it shows once more
        if (TestApp.Phone.Screen.CurrentPage is PruefungPage) await TestApp.Zeige<LernenPage, LernenViewModel>();
        await TestApp.Zeige<PruefungPage, PruefungViewModel>();
        await NaechsteNavigation();
        return (await TestApp.Execute("show")).ReplaceLineEndings("\n");
    }

    private static async Task<string> PruefungStarten()
    {
        Assert.Contains("Anzahl Fragen\n10\nBestanden ab\n7\n", await PruefungsseiteZeigen(Frei));
        await TestApp.Execute("tap Prüfung starten");
        await Task.Delay(500); // the question page loads its first question
        return await TestApp.Execute("show");
    }

    // Multiple choice and answer variation get the right answer, every other type a wrong one
    // in its own message form (the seed's last answer of an image or pool question is a wrong one).
    private static async Task<string> Eingabe(Frage frage)
    {
        var antworten = await TestApp.Service<IAntwortAccess>().GetAntworten(frage.obj_id);
        return frage.Fragentyp switch
        {
            FragenTyp.MultipleChoice or FragenTyp.AnswerVariation => string.Concat(antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id + ";")),
            FragenTyp.ImageSelection or FragenTyp.MultiImageSelection => "true|" + antworten[^1].obj_id,
            FragenTyp.SwipePool => "add:" + antworten[^1].obj_id,
            FragenTyp.TextSequenz => string.Join(";", antworten.Select(a => a.obj_id).Reverse()),
            FragenTyp.ImageSwipe => antworten[0].obj_id + "#0#1",
            FragenTyp.SwipePoolLetters => "add:X",
            _ => "0♠a♠b♦", // Input, Select, Zuordnung
        };
    }

    [Fact]
    public async Task Pruefung_AlleFragenBeantwortet_ZeigtAuswertungUndKapiteltabelle()
    {
        var screen = await PruefungStarten();
        Assert.Contains("0 von 10", screen);
        Assert.Contains("00:14:", screen); // the countdown of the topic's 15 minutes
        var frageHtml = Geraet.Log.Last(l => l.Contains("changeDivContent(\"#frage\""));
        Assert.Contains("fragemarkieren()", frageHtml); // the star
        Assert.DoesNotContain("resolve()", frageHtml);  // no resolution in an exam
        var fragen = Pruefung.GetFragenListe().Select(x => x.Frage).ToList();
        Assert.Equal(10, fragen.Count);
        Assert.DoesNotContain(fragen, f => f.Fragentyp == FragenTyp.Freitext);

        // star-mark the first question and answer it: saved, not resolved
        var erste = Pruefung.GetCurrentFrage();
        await TestApp.Execute($"js frageMarkierenAction {erste.Frage.obj_id} ");
        Assert.Contains("1 von 10", await TestApp.Execute($"js saveUserInputAction {erste.Frage.obj_id} {await Eingabe(erste.Frage)}"));
        Assert.False(erste.IsAnswered);

        await TestApp.Execute("tap von 10");
        await NaechsteNavigation();
        var uebersicht = (FrageListePruefungViewModel)TestApp.Phone.Screen.CurrentPage.BindingContext;
        Assert.Equal(10, uebersicht.FrageList.Count);
        var markiert = Assert.Single(uebersicht.FrageList, f => f.IsMarked);
        Assert.Equal((erste.Frage.obj_id, FrageLernstatus.HasUserInput), (markiert.FrageId, markiert.Status));

        // back to another question
        var andere = uebersicht.FrageList[^1];
        Assert.Contains("== FragePage ==", await TestApp.Execute("tap " + andere.Text));
        Assert.Equal(andere.FrageId, Pruefung.GetCurrentFrage().Frage.obj_id);

        // the other answers but the last go to the handler of the page's messages at once
        var seite = (FrageViewModel)TestApp.Phone.Screen.CurrentPage.BindingContext;
        var uebrige = fragen.Where(f => f.obj_id != erste.Frage.obj_id).ToList();
        await TestApp.OnUi(async () =>
        {
            foreach (var frage in uebrige.SkipLast(1))
                await seite.ReciveJavascript(("saveUserInputAction", frage.obj_id, await Eingabe(frage)));
        });
        await NaechsteNavigation(); // the finish prompt is one too
        screen = await TestApp.Execute($"js saveUserInputAction {uebrige[^1].obj_id} {await Eingabe(uebrige[^1])}");
        Assert.Contains("10 von 10", screen);
        Assert.Contains("Du hast alle Fragen beantwortet.", screen);

        var richtig = fragen.Count(f => f.Fragentyp is FragenTyp.MultipleChoice or FragenTyp.AnswerVariation);
        await NaechsteNavigation();
        screen = (await TestApp.Execute("tap OK")).ReplaceLineEndings("\n");
        Assert.Contains($"Nicht bestanden\nAnzahl Fragen\n10\nBestanden ab\n7\nRichtige Antworten\n{richtig}\n", screen);

        // not graded per chapter: one row for the topic
        await NaechsteNavigation();
        screen = (await TestApp.Execute("tap Kapitelauswertung")).ReplaceLineEndings("\n");
        Assert.Contains($"Verkehrsregeln Grundwissen\n  Anzahl Fragen\n  10\n  Bestanden ab\n  7\n  Richtig beantwortet\n  {richtig}\n", screen);
    }

    [Fact]
    public async Task Pruefung_ZurueckBeendetSieNachRueckfrage_UnbeantworteteZaehlenFalsch()
    {
        await PruefungStarten();
        Assert.Contains("Möchtest du die Prüfung trotzdem beenden?", await TestApp.Execute("back"));
        await NaechsteNavigation();
        var screen = (await TestApp.Execute("tap OK")).ReplaceLineEndings("\n");
        Assert.Contains("Nicht bestanden\nAnzahl Fragen\n10\nBestanden ab\n7\nRichtige Antworten\n0\n", screen);

        // the review: a tapped question opens on the question page, next and previous move through the exam's questions
        await NaechsteNavigation();
        await TestApp.Execute("tap Fragen anzeigen");
        await NaechsteNavigation();
        var uebersicht = (FrageListePruefungViewModel)TestApp.Phone.Screen.CurrentPage.BindingContext;
        var fragen = uebersicht.FrageList.Select(f => f.FrageId).ToList();
        await TestApp.Execute("tap " + uebersicht.FrageList[^1].Text);
        await Task.Delay(1500); // the exam page opens the question once the navigation block has passed
        Assert.Contains($"value='{fragen[^1]}'", await TestApp.Execute("html"));
        await TestApp.Execute($"js nextFrageAction {fragen[^1]}");
        var naechste = (await TestApp.Execute("html")).Split("id='FrageId' value='")[1][..36];
        Assert.Contains(naechste, fragen.SkipLast(1));
        await TestApp.Execute($"js previousFrageAction {naechste}");
        Assert.Contains($"value='{fragen[^1]}'", await TestApp.Execute("html"));
    }

    [Fact]
    public async Task Pruefung_ThemaOhneAktivePruefung_StartetKeine()
    {
        await PruefungsseiteZeigen(Verkauft);
        var screen = await TestApp.Execute("tap Prüfung starten");
        Assert.Contains("Für dieses Thema gibt es keine Prüfung.", screen);
        Assert.Contains("== PruefungPage ==", screen);
        await TestApp.Execute("tap OK");
    }
}
