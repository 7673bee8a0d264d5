/*
 * Drives the app through TestApp's text commands ("tap", "type", "back", "js") and checks both the
 * rendered screen text and the settings, scores and server state behind it. Most tests log in with
 * TestApp.Anmelden, choose a topic with ThemaWaehlen and open a page with Zeige before tapping.
 * Device actions such as mails and opened links are read back from Geraet.Log, usually from its
 * last entry. Tests that change settings, application info, the console or files put them back in
 * finally blocks, so later tests reading the same TestApp services see the defaults again.
 */
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;

namespace Lernplattform.Tests;

/// <summary>
/// Settings, progress reset and sync, help, legal texts, menu, error reports, support and debug
/// pages, old-app migration.
/// </summary>
public class EinstellungenTests
{
    /// <summary>
    /// The first topic id is one whose data syncs without trouble; with the second, sync is refused
    /// as "Keine Vollversion". Frage1 is the question used for the bookmark and the error report
    /// cases.
    /// </summary>
    private const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";
    private const string Verkauft = "b35312ed-2477-4545-aed2-b7613386a131";
    private const string Frage1 = "d06f77f1-af40-4c08-9fc0-18be489cf787";

    /// <summary>
    /// Resolved anew from TestApp on each access rather than held in a field.
    /// </summary>
    private static ISettingsFunc Settings => TestApp.Service<ISettingsFunc>();

    /// <summary>
    /// GetScores needs a learning mode, so the topic's own Lernalgorithmus setting is read first;
    /// only the number of scores is returned.
    /// </summary>
    private static async Task<int> Scores(Thema thema) =>
        (await TestApp.Service<IScoresAccess>().GetScores(thema, await Settings.GetSetting(x => x.Lernalgorithmus, thema))).Count;

    /// <summary>Waits out the navigation block, then taps.</summary>
    private static async Task<string> Tippe(string text)
    {
        await Task.Delay(1100);
        return await TestApp.Execute("tap " + text);
    }

    /// <summary>Opens the Fragensuche and searches for a keyword of the support or debug page.</summary>
    private static async Task<string> Suche(string wort)
    {
        // The search field also knows hidden words ("dev_page", "support_page") that open those
        // pages instead of listing questions; the returned text is the screen after the search
        // icon is tapped.
        await TestApp.Zeige<FragesuchePage, FragesuchePageViewModel>();
        await TestApp.Execute("type Suchbegriff " + wort);
        return await Tippe("icn_lupe");
    }

    [Fact]
    public async Task Menu_ShowsLearningEntriesOnlyWithATopic_AndOpensItsPages()
    {
        await TestApp.Anmelden();
        // Clearing topic and group on the UI thread leaves the menu without learning entries, so
        // the menu reached by "back" must not list "Statistik".
        await TestApp.OnUi(() => TestApp.Service<IAccountFunc>().UnsetThemaAndGruppenKz());
        await TestApp.Zeige<ImpressumPage, ImpressumViewModel>();
        Assert.DoesNotContain("Statistik", await TestApp.Execute("back"));
        await TestApp.Execute("back");

        // With a topic chosen, the menu lists Fragensuche and its Statistik entry opens the
        // statistics page.
        await TestApp.ThemaWaehlen(Frei);
        Assert.Contains("Fragensuche", await TestApp.Execute("back"));
        Assert.StartsWith("== StatistikPage ==", await Tippe("Statistik"));
    }

    [Fact]
    public async Task Einstellungen_StoreSwitchModeAndChapters_AndTheNextSessionUsesThem()
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        // The finally block restores the update switch, the learning mode and an empty chapter
        // set, whether or not an assertion fails.
        try
        {
            await TestApp.Zeige<EinstellungenPage, EinstellungenViewModel>();
            await TestApp.Execute("tap AktivSwitch"); // the first: automatic catalogue update
            Assert.False(await Settings.GetSetting(x => x.AutomatischesFragenUpdate));

            // Selecting the topic-specific option before choosing the mode; the mode is then
            // checked as a setting of this topic.
            await TestApp.Execute("tap Themenspezifisch");
            await TestApp.Execute("tap intensives Lernen");
            // Switching from intensive to fast learning asks for confirmation; the setting is
            // stored only after OK.
            Assert.Contains("Möchtest du zum schnellen Lernen wechseln?", await Tippe("schnelles Lernen"));
            await TestApp.Execute("tap OK");
            Assert.Equal(Lernalgorithmus.Schnell, await Settings.GetSetting(x => x.Lernalgorithmus, thema));

            await TestApp.Execute("tap Kapitelauswahl");
            await TestApp.Execute("tap AktivSwitch"); // the first chapter off
            // With the first chapter switched off, the learning page leaves it out while the next
            // chapter stays listed.
            var lernen = await TestApp.Zeige<LernenPage, LernenViewModel>();
            Assert.DoesNotContain("Vorfahrt und Verkehrszeichen", lernen);
            Assert.Contains("Geschwindigkeit und Abstand", lernen);
            var lernsystem = TestApp.Service<ILernsystemFunc>();
            // A freshly created learning system reads the stored mode, showing that the next
            // session uses the fast algorithm.
            await lernsystem.CreateLernsystem();
            Assert.Equal(Lernalgorithmus.Schnell, lernsystem.Lernalgorithmus);
        }
        finally
        {
            await Settings.SetSetting(x => x.AutomatischesFragenUpdate, true);
            await Settings.SetSetting(x => x.Lernalgorithmus, Lernalgorithmus.Intensiv, thema);
            await Settings.SetSetting(x => x.SelectedKapitel, new HashSet<string>(), thema);
        }
    }

    [Fact]
    public async Task LernstandZuruecksetzen_ClearsTheScores_AndTheSupportMailOpensTheMailLink()
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        // The fake scores are created on the UI thread so that there is progress to reset.
        await TestApp.OnUi(() => TestApp.Service<IDebugFunc>().CreateFakeScore(thema, 20, 50, 3));
        Assert.True(await Scores(thema) > 0);

        await TestApp.Zeige<EinstellungenPage, EinstellungenViewModel>();
        await TestApp.Execute("tap Lernstand zurücksetzen");
        // The first tap opens the confirmation; the bracketed text targets the button inside it,
        // as buttons show in brackets on the screen.
        await TestApp.Execute("tap [Lernstand zurücksetzen]");
        Assert.Equal(0, await Scores(thema));

        // The support address is handed to the device as a mailto link, which Geraet.Log records.
        await TestApp.Execute("tap info@");
        Assert.Contains("Öffnet mailto:info@", Geraet.Log.Last());
    }

    [Fact]
    public async Task SynchronizeData_SendsScoresToTheServer_WhichComeBackAfterANewLogin()
    {
        var name = await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        await TestApp.OnUi(() => TestApp.Service<IDebugFunc>().CreateFakeScore(thema, 10, 50, 2));
        var anzahl = await Scores(thema);
        // With the last score sync at DateTime.MinValue, the next sync sends every local score.
        await Settings.SetSetting(x => x.LastScoreSync, DateTime.MinValue, thema);
        // a bookmark set here before another device took it back: the newer state on the server stays
        await Settings.SetSetting(x => x.LastGemerkteFragenSync, DateTime.MinValue, thema);
        var jetzt = DateTime.UtcNow.ToUnixTimeSeconds();
        await TestApp.Service<IGeneralAccess>().ReplaceOrUpdate<GemerkteFrage>(new GemerkteFrage { frage_id = Frage1, IsGemerkt = true, SaveTime = jetzt });
        // The local bookmark has SaveTime jetzt, the server's record for the same question jetzt +
        // 60 and no IsGemerkt; the later server record wins, so after the sync the question is no
        // longer bookmarked.
        await TestApp.Service<IApiAccess>().SyncGemerkteFragen(thema.obj_id, [new GemerkteFrage { frage_id = Frage1, SaveTime = jetzt + 60 }], DateTime.MinValue);

        await TestApp.Zeige<ProfilPage, ProfilViewModel>();
        await Tippe("profil_sync");
        // OK closes the sync result popup; the screen behind it must not report a failure.
        Assert.DoesNotContain("fehlgeschlagen", await TestApp.Execute("tap OK"));
        Assert.False(await TestApp.Service<IFrageAccess>().IsFrageGemerkt(Frage1));
        // Asking the server directly with an empty list since MinValue returns its stored scores,
        // whose count must match the local count.
        var server = await TestApp.Service<IApiAccess>().SyncScoresAsync(thema.obj_id, [], DateTime.MinValue);
        Assert.Equal(anzahl, server.Data.Count);

        await TestApp.OnUi(async () =>
        {
            // After logout and a new login the local scores are gone (0 below) until SyncScore
            // pulls them back from the server.
            await TestApp.Service<IAccountFunc>().Logout(thema, true);
            await TestApp.Service<IAccountFunc>().Login(name, "geheim1");
        });
        Assert.Equal(0, await Scores(thema));
        // The topic has to be chosen again after the new login before its scores can sync.
        await TestApp.ThemaWaehlen(Frei);
        await TestApp.OnUi(() => TestApp.Service<ISynchronisationFunc>().SyncScore(thema));
        Assert.Equal(anzahl, await Scores(thema));
    }

    [Fact]
    public async Task SynchronizeData_ForAnUnboughtTopic_ShowsTheFullVersionRefusal()
    {
        await TestApp.Anmelden();
        await TestApp.ThemaWaehlen(Verkauft);
        await TestApp.Zeige<ProfilPage, ProfilViewModel>();
        await Tippe("profil_sync");
        // The sync popup for this topic reports both the refused full version and the failed sync.
        var screen = await Tippe("OK");
        Assert.Contains("Keine Vollversion", screen);
        Assert.Contains("Synchronisation fehlgeschlagen", screen);
    }

    [Fact]
    public async Task Bedienungshilfe_SectionsOpenAndClose_AndTheLinkOpensTheWebsite()
    {
        await TestApp.Zeige<BedienungshilfePage, BedienungshilfeViewModel>();
        // Tapping a section header toggles it: the first tap shows "Probekapitel", the second
        // hides it again.
        Assert.Contains("Probekapitel", await TestApp.Execute("tap Gebiete freischalten"));
        await TestApp.Execute("tap Mehr dazu findest du hier");
        // The link is opened in the browser, which the device log records with its http address.
        Assert.StartsWith("Browser öffnet http", Geraet.Log.Last());
        Assert.DoesNotContain("Probekapitel", await TestApp.Execute("tap Gebiete freischalten"));
    }

    [Fact]
    public async Task Impressum_ShowsTheServersLegalTextsAsText()
    {
        await TestApp.Zeige<ImpressumPage, ImpressumViewModel>();
        var agb = await TestApp.Execute("tap AGB");
        Assert.Contains("Allgemeine Geschäftsbedingungen", agb);
        // No closing tag of the form "[/" may remain in the shown legal text.
        Assert.DoesNotContain("[/", agb);
        Assert.Contains("Datenschutzerklärung", await TestApp.Execute("tap Datenschutz"));
    }

    [Fact]
    public async Task ExceptionPopup_SendReachesTheServer_AndTheRecoveryActionRuns()
    {
        await TestApp.Anmelden();
        await TestApp.Zeige<ImpressumPage, ImpressumViewModel>();
        // Console output is captured into a synchronized writer so the report's text can be
        // checked after the send; the original writer is put back in finally.
        var konsole = Console.Out;
        var mitschrift = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(mitschrift));
        try
        {
            await Task.Delay(1100);
            // The task of ShowPopupAsync is discarded; Ui.Idle waits until the UI has settled so
            // the popup can be tapped.
            _ = Geraet.Ui.Invoke(() => TestApp.Service<INavigationFunc>().ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                new() { { "Exception", new WrongDataException(null, "Kaputte Daten") } }));
            await Geraet.Ui.Idle();
            // Sending the report also runs the recovery action, which logs out: the login page
            // follows and UserToken is empty afterwards.
            Assert.StartsWith("== LoginPage ==", await Tippe("Send report"));
        }
        finally
        {
            Console.SetOut(konsole);
        }
        Assert.Contains("Fehlerbericht: Error", mitschrift.ToString());
        Assert.Contains("Kaputte Daten", mitschrift.ToString());
        Assert.Equal("", await Settings.GetSetting(x => x.UserToken));
    }

    [Fact]
    public async Task FehlerMelden_ComposesTheMailToTheTopicsServiceAddress()
    {
        await TestApp.Anmelden();
        await TestApp.ThemaWaehlen(Frei);
        await TestApp.Zeige<LernenPage, LernenViewModel>();
        await Tippe("Alles lernen");
        await Task.Delay(1100);
        // The "js" command calls the page script's fehlerMeldenAction with the question id,
        // opening the report form.
        await TestApp.Execute($"js fehlerMeldenAction {Frage1}");
        await TestApp.Execute("type Beschreibe Antwort B ist auch richtig.");
        await TestApp.Execute("tap Okay");
        // The mail goes to the topic's service address with a subject naming the question error.
        Assert.Contains(Geraet.Log, x => x.StartsWith("E-Mail an service@learn.example: Lernplattform - App - Fehler bei einer Frage"));
    }

    [Fact]
    public async Task DebugPage_FakeProgress_SyncReset_DatabaseMail_Switches_AndTestException()
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        // The debug page is reached through its hidden search word.
        Assert.Contains("[Generiere Lernstand]", await Suche("dev_page"));
        try
        {
            await TestApp.Execute("tap Generiere Lernstand");
            Assert.True(await Scores(thema) > 0);
            await TestApp.Execute("tap Sync Timer zurücksetzen");
            // Resetting the sync timer sets LastScoreSync back to DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, await Settings.GetSetting(x => x.LastScoreSync, thema));
            await TestApp.Execute("tap Sende daten");
            // "Sende daten" composes a support mail with one attachment.
            Assert.Contains("Error Reporting Support (1 Anhänge)", Geraet.Log.Last());
            await TestApp.Execute("tap ShowCorrectAnswerSwitch");
            await TestApp.Execute("tap DebugModeEnabledSwitch");
            Assert.True(Helper.Context.GetApplicationInfo<bool>(x => x.ShowCorrectAnswer));
            Assert.True(Helper.Context.GetApplicationInfo<bool>(x => x.DebugMode));
            // The debug switch is tapped a second time before Show Exception; the finally block
            // turns both flags off regardless.
            await TestApp.Execute("tap DebugModeEnabledSwitch");
            Assert.Contains("== ExceptionPopup ==", await Tippe("Show Exception"));
            // Continue closes the exception popup without sending.
            await TestApp.Execute("tap Continue");
        }
        finally
        {
            Helper.Context.SetApplicationInfo(x => x.ShowCorrectAnswer, false);
            Helper.Context.SetApplicationInfo(x => x.DebugMode, false);
        }
    }

    [Fact]
    public async Task SupportPage_Import_ReportsTheUndecryptableLogin_AndWithoutOldDataEndsQuietly()
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        var datei = Path.Combine(TestApp.Folder, "data", "PropertyStore.forms");
        // An old app store holding only an encrypted user name; the import reports that it cannot
        // decrypt it.
        File.WriteAllText(datei, """{ "WebSyncUserName": "QUJDREVG" }""");
        try
        {
            Assert.Contains("[Alte Daten importieren]", await Suche("support_page"));
            Assert.Contains("Decrypting the old app's credentials is not supported.", await Tippe("Alte Daten importieren"));
            await TestApp.Execute("tap Continue");
        }
        finally
        {
            // Removing the file lets the second import find no old data.
            File.Delete(datei);
        }
        // every learning mode of the old app, and no error for the later ones
        Assert.DoesNotContain("Popup", await Tippe("Alte Daten importieren"));

        // the sync times alone go back; the login stays
        await Settings.SetSetting(x => x.LastScoreSync, DateTime.UtcNow, thema);
        // Resetting sync times from the support page returns LastScoreSync to MinValue while the
        // stored token stays.
        await Tippe("Sync Timer zurücksetzen");
        Assert.Equal(DateTime.MinValue, await Settings.GetSetting(x => x.LastScoreSync, thema));
        Assert.NotEmpty(await Settings.GetSetting(x => x.UserToken));
    }

    [Fact]
    public async Task UpdateToNewVersion_OnAFreshInstall_RecordsTheVersion_AndTakesOverTheOldAppsPlainSettings()
    {
        // Setting LastVersion to "0.0.0" makes UpdateToNewVersion run its migration and record the
        // current version "13.1.27"; with no old store, PlayAppSounds stays off.
        await Settings.SetSetting(x => x.LastVersion, "0.0.0");
        await TestApp.Service<IAppUpdate>().UpdateToNewVersion();
        Assert.Equal("13.1.27", await Settings.GetSetting(x => x.LastVersion));
        Assert.False(await Settings.GetSetting(x => x.PlayAppSounds));

        var datei = Path.Combine(TestApp.Folder, "data", "PropertyStore.forms");
        // With an old property store present, its plain values PlayAppSounds and
        // GemerkteFragenLernenRandomEnabled are taken over.
        File.WriteAllText(datei, """{ "PlayAppSounds": true, "GemerkteFragenLernenRandomEnabled": false, "WebSyncToken": "WFla" }""");
        try
        {
            await Settings.SetSetting(x => x.LastVersion, "0.0.0");
            await TestApp.Service<IAppUpdate>().UpdateToNewVersion();
            Assert.True(await Settings.GetSetting(x => x.PlayAppSounds));
            Assert.False(await Settings.GetSetting(x => x.GemerkteFragenLernenRandomEnabled));
            Assert.Equal("13.1.27", await Settings.GetSetting(x => x.LastVersion));
        }
        finally
        {
            File.Delete(datei);
            // Restores the defaults this test changed, after deleting the old store file.
            await Settings.SetSetting(x => x.PlayAppSounds, false);
            await Settings.SetSetting(x => x.GemerkteFragenLernenRandomEnabled, true);
        }
    }
}
