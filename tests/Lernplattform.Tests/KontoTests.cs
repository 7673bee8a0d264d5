/*
 * Drives the account pages the way a user would and checks the screen text and the stored settings
 * that result. Each test starts from a known state: Abgemeldet or TestApp.Anmelden sets it up.
 * Eingeben then fills fields, and Tippen taps and returns the screen as text. Setting reads the
 * stored settings. Anmeldbar logs in at the server directly, past the app's pages, so a test can
 * show that an account exists, has changed or is gone. The tests all go through the static
 * TestApp, so none relies on what an earlier test left behind.
 */
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Views;
using System.Linq.Expressions;

namespace Lernplattform.Tests;

/// <summary>
/// The account jobs (jobs.md J1-J8) through the app's pages, as a user types and taps, against the
/// web service stand-in.
/// </summary>
public class KontoTests
{
    /// <summary>
    /// Id of the topic that ThemaWaehlen selects; the other test classes use the same id.
    /// </summary>
    private const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";

    /// <summary>
    /// Reads one stored setting by a property expression. For example, Setting(x =&gt; x.UserToken)
    /// gives the empty string that the failed-login checks compare against.
    /// </summary>
    private static Task<T> Setting<T>(Expression<Func<UserSettings, T>> setting) => TestApp.Service<ISettingsFunc>().GetSetting(setting);

    /// <summary>
    /// Sends a text command such as "tap Anmelden" and returns the screen afterwards as text, which
    /// the checks search for headers like "== LoginPage ==" or message lines.
    /// </summary>
    private static Task<string> Tippen(string befehl) => TestApp.Execute(befehl);

    // several entries typed as "type NAME TEXT" does, then one wait for the app
    private static Task Eingeben(params string[] feldUndText) => TestApp.OnUi(() =>
    {
        // Pairs are read two at a time: index i is the field label and i + 1 its text, so an odd
        // count reads past the end. Each Type must report success, so a misspelt label fails here
        // instead of leaving a field empty.
        for (var i = 0; i < feldUndText.Length; i += 2) Assert.True(TestApp.Phone.Screen.Type(feldUndText[i], feldUndText[i + 1]));
        // Typing is synchronous; the completed task only fits the asynchronous shape OnUi takes.
        return Task.CompletedTask;
    });

    /// <summary>
    /// Shows the page type with its view model and returns the screen text.
    /// </summary>
    private static Task<string> Zeige<TPage, TViewModel>() where TPage : BasePage where TViewModel : BaseViewModel => TestApp.Zeige<TPage, TViewModel>();

    // a new account at the server, no stored login, the login page shown
    private static async Task<string> Abgemeldet()
    {
        // Eight hex characters of a new GUID make the name unique per run, e.g. "konto3f9a0c12",
        // so the registration below never meets an account from an earlier test.
        var name = "konto" + Guid.NewGuid().ToString("N")[..8];
        await TestApp.OnUi(async () =>
        {
            // An open popup left by an earlier test would cover the login page, so all popups are
            // closed first.
            await Mopups.Services.MopupService.Instance.PopAllAsync(false);
            var account = Helper.Context.GetService<IAccountFunc>();
            // The stored login is dropped before registering. The new account gets a derived
            // e-mail and the password "geheim1", which the tests later type.
            await account.Logout(null, false);
            await account.Register(name, name + "@example.org", "geheim1", "geheim1", true, false);
        });
        // Every test that uses this helper begins typing on the login page.
        await Zeige<LoginPage, LoginViewModel>();
        return name;
    }

    private static async Task<bool> Anmeldbar(string name, string passwort)
    {
        // A non-empty Data from the server's login counts as accepted; the API exception thrown
        // for a refused login counts as not accepted too.
        try { return !string.IsNullOrEmpty((await TestApp.Service<IApiAccess>().Login(name, passwort)).Data); }
        catch (LernplatformApiException) { return false; }
    }

    [Fact]
    public async Task Anmelden_SpeichertTokenUndName_SynchronisiertKaeufe_UndOeffnetEntdecken()
    {
        var name = await Abgemeldet();
        // Taken before the tap, so a purchase sync that runs during login leaves LastPurchaseSync
        // at or after this moment.
        var start = DateTime.UtcNow;
        await Eingeben("Benutzername", name, "Passwort", "geheim1");

        // The returned screen is the one after the whole login flow; reaching EntdeckenPage shows
        // that the login finished.
        Assert.StartsWith("== EntdeckenPage ==", await Tippen("tap Anmelden"));
        Assert.Equal(name, await Setting(x => x.Username));
        Assert.False(string.IsNullOrEmpty(await Setting(x => x.UserToken)));
        Assert.True(await Setting(x => x.LastPurchaseSync) >= start);
    }

    [Fact]
    public async Task Anmelden_FalschesPasswortOderLeererName_ZeigtDieMeldung_OhneToken()
    {
        var name = await Abgemeldet();
        await Eingeben("Benutzername", name, "Passwort", "falsch1");
        Assert.Contains("Benutzername oder Passwort ist falsch.", await Tippen("tap Anmelden"));
        // Continue closes the error message; the login page must show the password field empty
        // again.
        Assert.Contains("[Eingabe Passwort: ]", await TestApp.Execute("tap Continue"));
        Assert.Equal("", await Setting(x => x.UserToken));

        // A name of a single space counts as missing and gives the empty-name message, even with a
        // valid password.
        await Eingeben("Benutzername", " ", "Passwort", "geheim1");
        Assert.Contains("Bitte gib einen Benutzernamen ein.", await Tippen("tap Anmelden"));
        Assert.Equal("", await Setting(x => x.UserToken));
    }

    [Fact]
    public async Task Registrieren_LegtDasKontoAn_UndKehrtMitDemNamenZurueck()
    {
        await Abgemeldet();
        // A second unique name is needed, because Abgemeldet has already registered its own and
        // this test must create a new account.
        var name = "neu" + Guid.NewGuid().ToString("N")[..8];
        await Tippen("tap Registrieren");
        await Eingeben("Benutzername", name, "E-Mail", $"{name}@example.org", "Passwort", "geheim1", "Passwort wiederholen", "geheim1");
        // Ticks the terms box; without it, registration stops with the terms message tested
        // further down.
        await TestApp.Execute("tap AGB akzeptieren");
        Assert.Contains("Registrierung erfolgreich", await Tippen("tap Registrieren"));
        // OK closes the success message and leads back to the login page with the new name filled
        // in.
        var screen = await Tippen("tap OK");

        Assert.StartsWith("== LoginPage ==", screen);
        Assert.Contains($"[Eingabe Benutzername: {name}]", screen);
        // Server-side proof that the account exists with the chosen password.
        Assert.True(await Anmeldbar(name, "geheim1"));
    }

    [Fact]
    public async Task Registrieren_UngueltigeEMailOderOhneAgb_ZeigtDieMeldung_DatenschutzOeffnetImpressum()
    {
        await Abgemeldet();
        await Tippen("tap Registrieren");
        // The e-mail has no @, so this attempt fails on the address even though the terms are
        // accepted.
        await Eingeben("Benutzername", "ungueltig1", "E-Mail", "ungueltig.example.org", "Passwort", "geheim1", "Passwort wiederholen", "geheim1");
        await TestApp.Execute("tap AGB akzeptieren");
        Assert.Contains("Die E-Mail-Adresse ist ungültig.", await Tippen("tap Registrieren"));
        await TestApp.Execute("tap Continue");

        // the passwords and the AGB are cleared after each attempt
        await Eingeben("E-Mail", "ungueltig1@example.org", "Passwort", "geheim1", "Passwort wiederholen", "geheim1");
        // The address is valid now, so the failure comes from the terms: the box was reset after
        // the first attempt and is not ticked again.
        Assert.Contains("Bitte akzeptiere die AGB und die Datenschutzerklärung.", await Tippen("tap Registrieren"));
        // Neither attempt created the account at the server.
        Assert.False(await Anmeldbar("ungueltig1", "geheim1"));
        await TestApp.Execute("tap Continue");
        // The privacy link leads to a screen that holds the privacy statement.
        Assert.Contains("Datenschutzerklärung", await Tippen("tap Datenschutz"));
    }

    [Fact]
    public async Task PasswortVergessen_SetztDasPasswortZurueck_UndBestaetigt()
    {
        var name = await Abgemeldet();
        // The name typed on the login page is carried over into the reset page's field.
        await Eingeben("Benutzername", name);
        Assert.Contains($"[Eingabe Benutzername oder E-Mail: {name}]", await Tippen("tap Passwort vergessen?"));
        Assert.Contains("Wir haben dir eine E-Mail zum Zurücksetzen deines Passworts geschickt.", await Tippen("tap Passwort zurücksetzen"));
        // After the reset, the old password no longer logs in at the server.
        Assert.False(await Anmeldbar(name, "geheim1"));
        Assert.StartsWith("== LoginPage ==", await Tippen("tap OK"));
    }

    [Fact]
    public async Task Profil_ZeigtNameEMailVersionUndLetztenSync()
    {
        var name = await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Frei);
        // A forced score sync stores LastScoreSync for this topic, which the profile then shows.
        await TestApp.Service<ISynchronisationFunc>().SyncScore(thema, null, true);
        var sync = await TestApp.Service<ISettingsFunc>().GetSetting(x => x.LastScoreSync, thema);

        var screen = await Zeige<ProfilPage, ProfilViewModel>();
        Assert.Contains($"{name}\n", screen);
        Assert.Contains($"{name}@example.org", screen);
        Assert.Contains("Version 13.1.27 - Release", screen);
        // Compared in local time with the "g" short date-time format, the form the profile must
        // use.
        Assert.Contains(sync.ToLocalTime().ToString("g"), screen);
    }

    [Fact]
    public async Task PasswortAendern_AendertDasKonto_UndMeldetAb()
    {
        var name = await TestApp.Anmelden();
        await Zeige<ProfilPage, ProfilViewModel>();
        // Opens the password change page from the profile.
        await Tippen("tap Passwort");
        await Eingeben("Aktuelles Passwort", "geheim1", "Neues Passwort", "geheim2", "Neues Passwort wiederholen", "geheim2");
        await Tippen("tap Passwort ändern");
        // The confirmation appears only after the OK that follows the change tap.
        Assert.Contains("Dein Passwort wurde geändert.", await Tippen("tap OK"));

        // Closing the confirmation ends on the login page with the token cleared, so a password
        // change logs the user out.
        Assert.StartsWith("== LoginPage ==", await Tippen("tap OK"));
        Assert.Equal("", await Setting(x => x.UserToken));
        // Server side: the new password is accepted and the old one is refused.
        Assert.True(await Anmeldbar(name, "geheim2"));
        Assert.False(await Anmeldbar(name, "geheim1"));
    }

    [Fact]
    public async Task EMailAendern_AendertDasKonto()
    {
        var name = await TestApp.Anmelden();
        await Zeige<ProfilPage, ProfilViewModel>();
        // The e-mail page opens with the current address already filled in.
        Assert.Contains($"[Eingabe Neue E-Mail-Adresse: {name}@example.org]", await Tippen("tap E-Mail"));
        await Eingeben("Neue E-Mail-Adresse", $"{name}@example.net", "Passwort", "geheim1");

        Assert.Contains("Deine E-Mail-Adresse wurde geändert.", await Tippen("tap E-Mail ändern"));
        // Checked both at the server and in the cached setting, so the app updates its own copy as
        // well.
        Assert.Equal($"{name}@example.net", (await TestApp.Service<IApiAccess>().GetEmail()).Data);
        Assert.Equal($"{name}@example.net", await Setting(x => x.CashedEmail));
    }

    [Fact]
    public async Task Abmelden_SynchronisiertUndLoeschtLernstandUndEinstellungen()
    {
        await TestApp.Anmelden();
        await TestApp.ThemaWaehlen(Frei);
        var db = TestApp.Service<IGeneralAccess>();
        // A local score makes the learning state non-empty, so the empty table after logout shows
        // that logout cleared it.
        await db.Insert<Score>(new Score { frage_id = "d06f77f1-af40-4c08-9fc0-18be489cf787", SaveTime = DateTime.UtcNow.ToUnixTimeSeconds(), ScoreVal = 1 });
        // A setting that is not the account's, set so the test can show it survives logout.
        await TestApp.Service<ISettingsFunc>().SetSetting(x => x.LastVersion, "13.1.27");
        await Zeige<ProfilPage, ProfilViewModel>();
        // Logout first shows a note that the learning state is synced with the account.
        Assert.Contains("Dein Lernstand wird mit deinem Konto synchronisiert.", await Tippen("tap Abmelden"));

        Assert.StartsWith("== LoginPage ==", await Tippen("tap OK"));
        Assert.Empty(await db.GetTable<Score>());
        Assert.Equal("", await Setting(x => x.UserToken));
        Assert.Equal("", await Setting(x => x.CurrentThema));
        // what is not the account's stays (else the next start takes the old app's settings over again)
        Assert.Equal("13.1.27", await Setting(x => x.LastVersion));
    }

    [Fact]
    public async Task KontoLoeschen_LoeschtDasKontoAmServer()
    {
        var name = await TestApp.Anmelden();
        await Zeige<ProfilPage, ProfilViewModel>();
        await Tippen("tap Konto löschen");
        // Tapping to delete asks for confirmation; its OK brings the deletion message.
        Assert.Contains("Dein Konto wurde gelöscht.", await Tippen("tap OK"));

        // The second OK closes the message and returns to the login page.
        Assert.StartsWith("== LoginPage ==", await Tippen("tap OK"));
        // The account can no longer log in at the server.
        Assert.False(await Anmeldbar(name, "geheim1"));
        Assert.Equal("", await Setting(x => x.UserToken));
    }
}
