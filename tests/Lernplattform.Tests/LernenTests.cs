/*
 * Tests learning a topic through the question page. Lernen logs in, selects the topic, sets the
 * learning mode and clears the learning state, then shows LernenPage. From there the tests tap
 * chapters, read the question's HTML with "html" and send the page script's messages with "js". An
 * answer is judged in two ways: by the resultButton class in the rendered HTML and by the score
 * the app stored for the question. Seeded FrageScore rows decide which question each mode must
 * pick. Many steps wait 1100 ms, because the app drops a navigation that follows the previous one
 * within 1000 ms.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Views;

namespace Lernplattform.Tests;

/// <summary>
/// Learning a topic of the web service stand-in through the app: chapters, the learning modes, the
/// question page's messages for every question type, bookmarks.
/// </summary>
public class LernenTests
{
    /// <summary>
    /// Topic whose chapters hold the question ids used throughout these tests.
    /// </summary>
    private const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";

    /// <summary>
    /// Each test starts here, so mode and learning state are reset per test; the topic is returned
    /// for settings that are stored per topic.
    /// </summary>
    private static async Task<Thema> Lernen(Lernalgorithmus modus)
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        // The mode is stored for this topic only, through the third argument.
        await TestApp.Service<ISettingsFunc>().SetSetting(x => x.Lernalgorithmus, modus, thema);
        // Clears earlier answers so the chapters start with all questions new, as the learning bar
        // checks expect.
        await TestApp.Service<IScoreFunc>().ResetLernstand(thema);
        await TestApp.Zeige<LernenPage, LernenViewModel>();
        await Task.Delay(1100); // the next navigation may follow
        return thema;
    }

    /// <summary>
    /// Returns the question page's current HTML.
    /// </summary>
    private static async Task<string> Frage() => await TestApp.Execute("html");

    /// <summary>
    /// Takes the 36 characters after the hidden FrageId input's value, the length of a hyphenated
    /// GUID. It throws if the page has no such input.
    /// </summary>
    private static string FrageId(string html) => html.Split("id='FrageId' value='")[1][..36];

    [Fact]
    public async Task KapitelLernen_OeffnetDieFragePage_MitLernleiste()
    {
        await Lernen(Lernalgorithmus.Talvora);
        await TestApp.Execute("tap Vorfahrt und Verkehrszeichen");
        // Opening the chapter and then choosing to learn it moves to the question page.
        var seite = await TestApp.Execute("tap Kapitel lernen");

        Assert.Contains("== FragePage ==", seite);
        Assert.Contains("Vorfahrt und Verkehrszeichen", seite);
        Assert.Contains("\n9\n(0)\n0\n", seite.ReplaceLineEndings("\n")); // learning bar: 9 new, 0 %, none due
        var html = await Frage();
        // The resolve button with class "lernen" is what learning mode renders; the exam page has
        // no resolve().
        Assert.Contains("<button class='resolveButton lernen' onclick=\"resolve();\">", html);
        // The chapter is found by its title, so the question on screen can be checked against that
        // chapter's question ids.
        var kapitel = await TestApp.Service<IGeneralAccess>().GetObjectWhere<Kapitel>(k => k.Bezeichnung == "Vorfahrt und Verkehrszeichen");
        Assert.Contains(FrageId(html), (await TestApp.Service<IFrageAccess>().GetFragen(kapitel)).Select(f => f.obj_id));
    }

    // Per question type: the messages the page's script sends (CustomJs.js) for a right and a wrong
    // answer; "{id}" is the question's obj_id, "|" separates messages, the last one resolves.
    public static TheoryData<string, string, string> Fragetypen => new()
    {
        { "d06f77f1-af40-4c08-9fc0-18be489cf787", "resolveAction {id}-1;", "resolveAction {id}-2;" },                              // MultipleChoice
        { "ab9ade6c-7a6c-4da2-ba4a-00cbda1a111d", "resolveAction true|Abwechselnd", "resolveAction false|Weiß nicht" },          // Freitext
        { "9c38fe05-db4e-4c70-9e2c-5653a8fb51e8", "resolveAction 0♠50♦1♠100♦", "resolveAction 0♠30♦1♠100♦" },                    // Input
        { "a749d575-9027-4d07-98fa-8f43755ba0ca", "resolveAction 1♠2♠2♦2♠1♠1♦", "resolveAction 1♠2♠1♦2♠1♠1♦" },                  // Select
        { "3dea898f-5d37-40c9-8c1a-1bc0c2173c4d", "resolveAction 1♠1♠1♦2♠2♠2♦3♠3♠3♦", "resolveAction 1♠1♠2♦2♠2♠1♦3♠3♠3♦" },      // Zuordnung
        { "34ed9b5e-beaa-4b32-8378-2262d274aa11", "saveUserInputAction {id}-1#0#0, saveUserInputAction {id}-2#1#1, resolveAction", "saveUserInputAction {id}-1#1#0, saveUserInputAction {id}-2#0#1, resolveAction" }, // ImageSwipe
        { "b1f26825-7e43-4790-ad53-a91eafb8ab2a", "resolveAction {id}-2;{id}-1;", "resolveAction {id}-1;{id}-3;" },                // AnswerVariation
        { "12fe69e9-93ef-454a-9bf0-c84fb461e0e9", "saveUserInputAction true|{id}-1, resolveAction", "saveUserInputAction true|{id}-3, resolveAction" }, // ImageSelection
        { "d06024bf-a653-49a2-9f91-ea5b2180d56d", "saveUserInputAction true|{id}-1, saveUserInputAction true|{id}-2, saveUserInputAction true|{id}-3, saveUserInputAction true|{id}-4, resolveAction",
            "saveUserInputAction true|{id}-2, saveUserInputAction true|{id}-1, saveUserInputAction true|{id}-3, saveUserInputAction true|{id}-4, resolveAction" }, // MultiImageSelection
        { "c7fe8763-2e8e-4899-8125-b5e68cfcc868", "resolveAction {id}-1;{id}-2;{id}-3;{id}-4", "resolveAction {id}-2;{id}-1;{id}-3;{id}-4" }, // TextSequenz
        { "5b817d17-f7ff-4d6e-aba8-8d563214a333", "saveUserInputAction add:{id}-1, saveUserInputAction add:{id}-2, resolveAction", "saveUserInputAction add:{id}-1, saveUserInputAction add:{id}-3, resolveAction" }, // SwipePool
        { "99d96d51-df09-4033-b5a6-4cc5a6dee277", "saveUserInputAction add:S, saveUserInputAction add:T, saveUserInputAction add:O, saveUserInputAction add:X, saveUserInputAction remove, saveUserInputAction add:P, saveUserInputAction add:P, resolveAction",
            "saveUserInputAction add:S, saveUserInputAction add:T, saveUserInputAction add:O, saveUserInputAction add:P, resolveAction" }, // SwipePoolLetters
    };

    /// <summary>
    /// Runs every question type in two passes, right answers first, then wrong ones, each pass in a
    /// freshly opened "Alles lernen" session.
    /// </summary>
    [Fact]
    public async Task JederFragetyp_RichtigeUndFalscheAntwort_GebenIhrenScore()
    {
        await Lernen(Lernalgorithmus.Talvora);
        foreach (var richtig in new[] { true, false })
        {
            // The second pass must wait out the navigation block left by the "back" that ended the
            // first.
            if (!richtig) await Task.Delay(1100);
            Assert.Contains("== FragePage ==", await TestApp.Execute("tap Alles lernen"));
            // the question on screen first, answered at once: one answered after others were opened is not scored (algo guard)
            var erste = ((LernsystemFunc)TestApp.Service<ILernsystemFunc>()).LernenAlgo!.GetCurrentFrage().Frage.obj_id;
            // Ordering by a bool puts false before true, so the row whose id matches the question
            // on screen comes first. OrderBy is stable, so the other rows keep their table order.
            foreach (var zeile in Fragetypen.OrderBy(z => (string)z[0] != erste))
            {
                var id = (string)zeile[0];
                // Splits at ", " into messages and replaces "{id}", then splits each message at
                // its first space into command and argument. For example, "saveUserInputAction
                // add:{id}-1, resolveAction" gives two pairs, the last one with no argument.
                var nachrichten = ((string)zeile[richtig ? 1 : 2]).Split(", ").Select(n => n.Replace("{id}", id).Split(' ', 2)).ToList();
                // the inputs one after the other as the script sends them, then the resolve message through the Host's js
                var seite = (FrageViewModel)TestApp.Phone.Screen.CurrentPage.BindingContext;
                await Geraet.Ui.Invoke(async () =>
                {
                    // Each tuple is (command, question id, argument), the shape of a script
                    // message.
                    foreach (var n in nachrichten.SkipLast(1)) await seite.ReciveJavascriptCommand.ExecuteAsync((n[0], id, n[1]));
                });
                // ElementAtOrDefault(1) is null when the resolve message has no argument, and
                // interpolation turns null into an empty string.
                await TestApp.Execute($"js resolveAction {id} {nachrichten[^1].ElementAtOrDefault(1)}");
                var html = await Geraet.Ui.Invoke(() => Task.FromResult(TestApp.Phone.Screen.Html()!));
                // The id as assertion message names the question type that failed.
                Assert.True(html.Contains($"resultButton {(richtig ? "true" : "false")}"), id);
                // SingleOrDefault turns a missing score into null, so the check below fails with
                // the id instead of throwing.
                var score = (await TestApp.Service<IScoresAccess>().GetLastFrageScore(id, Lernalgorithmus.Talvora, 1)).SingleOrDefault();
                // Right answers must score 1, wrong ones 0.
                Assert.True(score?.ScoreVal == (richtig ? 1 : 0), id);
            }
            // Leaves the question page so the next pass opens it anew.
            await TestApp.Execute("back");
        }
    }

    /// <summary>
    /// All three modes get the same seeded scores and must each open a different first question,
    /// given by its id prefix.
    /// </summary>
    [Theory]
    [InlineData(Lernalgorithmus.Talvora, "a749d575")]     // the due question first
    [InlineData(Lernalgorithmus.Schnell, "b1f26825")]     // the lowest score first
    [InlineData(Lernalgorithmus.Reihenfolge, "9c38fe05")] // by number, then the next one
    public async Task Lernmodus_WaehltDieNaechsteFrageNachSeinerRegel(Lernalgorithmus modus, string erste)
    {
        await Lernen(modus);
        // Follow-up dates are in seconds from now: -3600 is an hour overdue, and 86400 is a day
        // ahead.
        var jetzt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // chapter 2 in number order: Input, Select (due), AnswerVariation (lowest score), TextSequenz
        foreach (var (id, score, faellig) in new[] { ("9c38fe05-db4e-4c70-9e2c-5653a8fb51e8", 0.9, 2 * 86400), ("a749d575-9027-4d07-98fa-8f43755ba0ca", 0.5, -3600),
            ("b1f26825-7e43-4790-ad53-a91eafb8ab2a", 0.1, 86400), ("c7fe8763-2e8e-4899-8125-b5e68cfcc868", 0.9, 3 * 86400) })
            await TestApp.Service<IGeneralAccess>().ReplaceOrUpdate<FrageScore>(new FrageScore { frage_id = id, Score = score, CorrectInRow = 1, FollowUpDate = jetzt + faellig, Lernalgorithmus = modus });

        var seite = await TestApp.Execute("tap Geschwindigkeit und Abstand");
        // The 60 matches the mean of the seeded scores, (0.9 + 0.5 + 0.1 + 0.9) / 4 = 0.6.
        Assert.Contains("\n0\n(60)\n1\n", seite.ReplaceLineEndings("\n")); // none new, 60 %, one due
        var html = await Frage();
        // intensive learning draws from the front of its order along a Gauss curve: now and then the second
        for (var versuch = 0; versuch < 3 && !FrageId(html).StartsWith(erste); versuch++)
        {
            await TestApp.Execute("back");
            await Task.Delay(1100);
            await TestApp.Execute("tap Geschwindigkeit und Abstand");
            html = await Frage();
        }
        Assert.StartsWith(erste, FrageId(html));
        // Only the in-order mode has a defined next question to check.
        if (modus != Lernalgorithmus.Reihenfolge) return;
        await TestApp.Execute($"js nextFrageAction {FrageId(html)}");
        // In the seeded number order, a749d575 follows 9c38fe05.
        Assert.StartsWith("a749d575", FrageId(await Frage()));
    }

    [Fact]
    public async Task FrageMerken_UndGemerkteFragenLernen()
    {
        await Lernen(Lernalgorithmus.Talvora);
        await TestApp.Execute("tap Vorfahrt und Verkehrszeichen");
        await TestApp.Execute("tap Kapitel lernen");
        var id = FrageId(await Frage());
        // The script's bookmark message, sent with the question id.
        await TestApp.Execute($"js frageMerkenAction {id}");
        Assert.True(await TestApp.Service<IFrageAccess>().IsFrageGemerkt(id));

        await TestApp.Execute("back");
        await Task.Delay(1100);
        // With the bookmark set, "Gemerkte Fragen" must open the question page on that same
        // question.
        Assert.Contains("== FragePage ==", await TestApp.Execute("tap Gemerkte Fragen"));
        Assert.Equal(id, FrageId(await Frage()));
    }

    [Fact]
    public async Task Hinweis_Vorlesen_UndVibrationBeiFalscherAntwort()
    {
        // In-order mode puts the chapter's first question first, the one with a hint.
        var thema = await Lernen(Lernalgorithmus.Reihenfolge);
        var settings = TestApp.Service<ISettingsFunc>();
        // Vibration is set for this topic, while read-aloud is set without a topic.
        await settings.SetSetting(x => x.VibrationOnIncorrectAnswer, true, thema);
        await settings.SetSetting(x => x.VorlesefunktionEnabled, true);
        try
        {
            await TestApp.Execute("tap Vorfahrt und Verkehrszeichen");
            await TestApp.Execute("tap 1.1 Vorfahrtregeln");
            var html = await Frage(); // in order: question 1, multiple choice with a hint
            var id = FrageId(html);
            // With the setting on, the page offers read-aloud through a call to
            // textToSpeechAction.
            Assert.Contains("invokeCSCode(\"textToSpeechAction\"", html);
            // Cleared so the checks below see only this test's speech and vibration entries.
            Geraet.Log.Clear();
            await TestApp.Execute($"js textToSpeechAction {id} Wer hat Vorfahrt?");
            // The log is expected to show a vibration, so answer {id}-2 must be a wrong one.
            await TestApp.Execute($"js resolveAction {id} {id}-2;");
            Assert.Contains("rechts vor links", await TestApp.Execute($"js showHinweis {id}"));
            Assert.Contains("Spricht: Wer hat Vorfahrt?", Geraet.Log);
            Assert.Contains(Geraet.Log, l => l.StartsWith("Vibriert"));
        }
        finally
        {
            // Read-aloud is not tied to the topic, so it is switched off again even when an
            // assertion fails.
            await settings.SetSetting(x => x.VorlesefunktionEnabled, false);
        }
    }
}
