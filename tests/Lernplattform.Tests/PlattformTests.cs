/*
 * Tests of the API client, the account and the content download and sync against the web service
 * that TestApp starts in this process. Each test registers and logs in a new user of its own, and
 * most then download a topic into the local database and inspect its rows through IGeneralAccess.
 * The sync tests write local rows, upload them, log out (which clears them locally), log in again
 * and check that the next sync brings them back from the server.
 */
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;

namespace Lernplattform.Tests;

/// <summary>
/// The API client and the logic against the web service stand-in (stubs/Server, started by TestApp).
/// </summary>
public class PlattformTests
{
    private const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";     // Verkehrsregeln Grundwissen, free
    private const string Verkauft = "b35312ed-2477-4545-aed2-b7613386a131"; // Klasse B, sold in the store
    private const string GeaenderteFrage = "d06f77f1-af40-4c08-9fc0-18be489cf787";

    /// <summary>
    /// Both properties fetch the service from the shared registry on each access.
    /// </summary>
    private static IAccountFunc Account => TestApp.Service<IAccountFunc>();
    private static IGeneralAccess Db => TestApp.Service<IGeneralAccess>();

    // every test signs in as a user of its own
    private static async Task<string> Anmelden()
    {
        // Eight hex digits of a new Guid keep user names apart, because every test uses the same
        // server and database.
        var name = "test" + Guid.NewGuid().ToString("N")[..8];
        // The password is given twice, as entry and confirmation; Register must report success.
        Assert.True(await Account.Register(name, $"{name}@example.org", "Passwort1", "Passwort1", true, false));
        // Login stores the user token in the settings, where the tests read it back.
        await Account.Login(name, "Passwort1");
        return name;
    }

    private static async Task<Thema> Herunterladen(string themaId)
    {
        await TestApp.Service<IContentFunc>().DownloadThema(themaId, null, CancellationToken.None);
        // The topic row is read back so callers can check its download flag and pass it on to the
        // sync calls.
        return await Db.GetObjectWhere<Thema>(x => x.obj_id == themaId);
    }

    [Fact]
    public async Task Register_ThenLogin_StoresTheToken_AndAWrongPasswordIsRefused()
    {
        var name = await Anmelden();
        var settings = TestApp.Service<ISettingsFunc>();
        var token = await settings.GetSetting(x => x.UserToken);
        // With the stored token, the server returns the e-mail address given at registration.
        Assert.Equal($"{name}@example.org", (await TestApp.Service<IApiAccess>().GetEmail()).Data);
        // the token goes into each request, not into the caller's list, so a reused list sends it once
        var parameter = new List<KeyValuePair<string, string>> { new("sAT", "") };
        await TestApp.Service<IApiClient>().SendRequest<string>("UT_GetEmail", parameter);
        // After the call the list still holds only its own sAT entry.
        Assert.Single(parameter);

        await Assert.ThrowsAsync<LernplatformApiException>(() => Account.Register(name, "anders@example.org", "Passwort1", "Passwort1", true, false));
        await Assert.ThrowsAsync<LernplatformApiException>(() => Account.Login(name, "Falsch123"));
        // A refused login leaves the previously stored token unchanged.
        Assert.Equal(token, await settings.GetSetting(x => x.UserToken));
    }

    [Theory]
    [InlineData("abgelaufen")] // unknown token: "Benutzer nicht vorhanden!"
    [InlineData("")]           // no token sent: "UT fehlt!"
    public async Task UserCall_WithoutAValidToken_RaisesWrongUserToken(string token)
    {
        // The token is written straight into the settings; an unknown token and an empty one both
        // end in WrongUserTokenException.
        await TestApp.Service<ISettingsFunc>().SetSetting(x => x.UserToken, token);
        await Assert.ThrowsAsync<WrongUserTokenException>(() => TestApp.Service<IApiAccess>().GetEmail());
    }

    [Fact]
    public async Task DownloadThema_ImportsTheCatalogue_WithEveryQuestionType()
    {
        await Anmelden();
        var thema = await Herunterladen(Frei);

        Assert.True(thema.IsDownloaded);
        var fragen = await Db.GetTableWhere<Frage>(x => x.Thema_id == Frei);
        // The free topic holds twelve distinct question types.
        Assert.Equal(12, fragen.Select(x => x.Fragentyp).Distinct().Count());
        Assert.Contains(fragen, x => x.Hinweis.Length > 0);
        Assert.NotEmpty(await Db.GetTableWhere<Bild>(x => x.Frage_id == "6599a68c-c772-44bb-9699-edcaf3a642d6"));
        // The downloaded text is the catalogue's version of this question, not the later edit that
        // the sync test fetches.
        Assert.Equal("Wer hat an einer Kreuzung ohne Verkehrszeichen Vorfahrt?", fragen.Single(x => x.obj_id == GeaenderteFrage).Fragentext);
    }

    [Fact]
    public async Task SyncFragenkatalog_FetchesTheQuestionEditedAfterTheCatalogue()
    {
        await Anmelden();
        var thema = await Herunterladen(Frei);
        var sync = TestApp.Service<ISynchronisationFunc>();

        // The update check is keyed by table name, and for "Frage" it lists only the edited
        // question.
        Assert.Equal([GeaenderteFrage], (await sync.IsFragenkatalogUpdateAvailable(thema))["Frage"]);
        Assert.True(await sync.SyncFragenkatalog(thema, null, true));
        Assert.Equal("Wer hat an einer Kreuzung ohne Verkehrszeichen und ohne Ampel Vorfahrt?",
            (await Db.GetObjectWhere<Frage>(x => x.obj_id == GeaenderteFrage)).Fragentext);
    }

    [Fact]
    public async Task SyncScore_UploadsTheScores_AndBringsThemBackAfterLogout()
    {
        var name = await Anmelden();
        var thema = await Herunterladen(Frei);
        var saveTime = DateTime.UtcNow.ToUnixTimeSeconds();
        // The save time is in Unix seconds and the score is filed under the SM2 algorithm.
        await Db.Insert<Score>(new Score { frage_id = GeaenderteFrage, SaveTime = saveTime, ScoreVal = 0.5, Lernalgorithmus = Lernalgorithmus.SM2Algorythmus });
        var sync = TestApp.Service<ISynchronisationFunc>();
        Assert.True(await sync.SyncScore(thema, null, true));

        // logout syncs once more and clears the local scores; after a new login they come from the server
        await Account.Logout(thema);
        Assert.Empty(await Db.GetTableWhere<Score>(x => x.frage_id == GeaenderteFrage));
        await Account.Login(name, "Passwort1");
        // A new login starts without local scores, so this sync brings them down from the server.
        Assert.True(await sync.SyncScore(thema, null, true));

        var score = Assert.Single(await Db.GetTableWhere<Score>(x => x.frage_id == GeaenderteFrage));
        // Time and value come back unchanged, and a per-question score row is built from them as
        // well.
        Assert.Equal((saveTime, 0.5), (score.SaveTime, score.ScoreVal));
        Assert.NotNull(await Db.GetObjectWhere<FrageScore>(x => x.frage_id == GeaenderteFrage));
    }

    [Fact]
    public async Task SyncPurchase_KeepsOnlyReportedPurchases_AndRestoresThemAfterLogout()
    {
        var name = await Anmelden();
        var thema = (await TestApp.Service<IContentFunc>().GetThemen()).Single(x => x.obj_id == Verkauft);
        var sync = TestApp.Service<ISynchronisationFunc>();
        // A new user has no purchases, so after the first sync the sold topic counts as not
        // bought.
        Assert.True(await sync.SyncPurchase(true));
        Assert.False(await Account.IsThemaBought(thema));

        // a store purchase as the app records it: by store key, not yet synced
        await Db.Insert<Produkte>(new Produkte { StoreKey = Account.GetStoreKey(thema), Gekauft = true });
        await sync.SyncPurchase(true);
        // After this logout the purchase recorded locally no longer counts.
        await Account.Logout();
        Assert.False(await Account.IsThemaBought(thema));

        await Account.Login(name, "Passwort1");
        // Once the user logs in again, the sync restores the purchase that the earlier sync
        // uploaded.
        await sync.SyncPurchase(true);
        Assert.True(await Account.IsThemaBought(thema));
    }
}
