using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Host;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Controls;
using Plugin.InAppBilling;

namespace Lernplattform.Tests;

/// <summary>Topics: download, purchase, my topics, catalogue update, news.</summary>
public class ThemenTests
{
    const string Frei = "e323a3f9-7370-4d28-ba72-7a734392d838";
    const string Verkauft = "b35312ed-2477-4545-aed2-b7613386a131";
    // the change log's edit of a question of the free topic
    const string GeaenderteFrage = "d06f77f1-af40-4c08-9fc0-18be489cf787";
    const string GeaenderterText = "Wer hat an einer Kreuzung ohne Verkehrszeichen und ohne Ampel Vorfahrt?";

    static Task<Thema?> Thema(string id) => TestApp.OnUi(async () =>
        (await Helper.Context.GetService<IThemaAccess>().GetThemenList()).FirstOrDefault(t => t.obj_id == id));

    /// <summary>The topic's catalogue as the server's file has it: downloaded anew, without the change log applied.</summary>
    static async Task<Thema> FrischGeladen(string id)
    {
        if (await Thema(id) is { IsDownloaded: true } alt)
            await TestApp.OnUi(() => Helper.Context.GetService<IContentFunc>().DeleteThema(alt));
        return await TestApp.ThemaWaehlen(id);
    }

    static Task<string> FrageText(string id) => TestApp.OnUi(async () =>
        (await Helper.Context.GetService<IGeneralAccess>().GetObjectWhere<Frage>(x => x.obj_id == id)).Fragentext);

    static Task<string> Menue() => Geraet.Ui.Invoke(() => Task.FromResult(string.Join(", ",
        ((MenuViewModel)((FlyoutPage)TestApp.Phone.Window.Page!).Flyout.BindingContext).MenuDisplayItems.Select(x => x.Title))));

    [Fact]
    public async Task Entdecken_ThemaHerunterladen_ImportiertUndSynchronisiertDenKatalog()
    {
        await TestApp.Anmelden();
        if (await Thema(Frei) is { IsDownloaded: true } alt)
            await TestApp.OnUi(() => Helper.Context.GetService<IContentFunc>().DeleteThema(alt));
        var screen = await TestApp.Zeige<SingleGebietMaui.Views.EntdeckenPage, SingleGebietMaui.Views.EntdeckenViewModel>();
        Assert.Contains("Führerschein Klasse B – Theorie", screen);

        await TestApp.Execute("tap Verkehrsregeln Grundwissen");
        screen = await TestApp.Execute("tap Herunterladen");

        Assert.Contains("[Lernen]", screen);
        Assert.True((await Thema(Frei))!.IsDownloaded);
        // the catalogue sync after the import applied the change log's edit
        Assert.Equal(GeaenderterText, await FrageText(GeaenderteFrage));
        await Task.Delay(1100);
        Assert.StartsWith("== LernenPage ==", await TestApp.Execute("tap Lernen"));
    }

    [Fact]
    public async Task Kauf_Unbezahlt_BleibtProbeversion_ErfassterKaufSchaltetFrei()
    {
        await TestApp.Anmelden();
        var thema = await TestApp.ThemaWaehlen(Verkauft);
        var screen = await TestApp.Zeige<LernenPage, LernenViewModel>();
        Assert.Contains("Technik (alle_shoppingcart", screen);
        Assert.DoesNotContain("Grundstoff (alle_shoppingcart", screen);

        // the store answers unpaid: the chapter stays locked
        screen = await TestApp.Execute("tap Technik (alle_shoppingcart");
        Assert.Contains("Technik (alle_shoppingcart", screen);
        Assert.False(await TestApp.Service<IAccountFunc>().IsThemaBought(thema));

        // paid in the store: the purchase is reported to the server at once and unlocks the topic
        CrossInAppBilling.Current.RecordPurchase(TestApp.Service<IAccountFunc>().GetStoreKey(thema));
        screen = await TestApp.Execute("tap Technik (alle_shoppingcart");
        Assert.DoesNotContain("alle_shoppingcart", screen);
        Assert.True(await TestApp.Service<IAccountFunc>().IsThemaBought(thema));
    }

    [Fact]
    public async Task MeineGebiete_AbonniertesThemaLaden_AuswaehlenUndAbwaehlen()
    {
        await TestApp.Anmelden();
        // downloaded once (so the server lists it for the user), then deleted on this phone
        var thema = await FrischGeladen(Frei);
        await TestApp.OnUi(() => Helper.Context.GetService<IContentFunc>().DeleteThema(thema));
        await TestApp.Zeige<MeineGebietePage, MeineGebieteViewModel>();
        await Task.Delay(1500);
        var screen = TestApp.Screen();
        Assert.Contains("Weitere Themen\n  Verkehrsregeln Grundwissen", screen.Replace("\r", ""), StringComparison.Ordinal);
        Assert.DoesNotContain("Lernen", await Menue());

        screen = await TestApp.Execute("tap Verkehrsregeln Grundwissen");
        Assert.Contains("== GebietInfoPopup ==", screen);
        screen = await TestApp.Execute("tap Herunterladen");
        Assert.Contains("Meine Themen\n  Verkehrsregeln Grundwissen\n", screen.Replace("\r", ""));
        Assert.Contains("Lernen", await Menue());

        // with the sold topic current and in my topics too, tapping the free one by its name makes it current, not its bookmark icon
        // (Meine Gebiete is left first, as Zeige does not open the page type that is showing)
        await TestApp.ThemaWaehlen(Verkauft);
        await TestApp.Zeige<LernenPage, LernenViewModel>();
        await TestApp.Zeige<MeineGebietePage, MeineGebieteViewModel>();
        await Task.Delay(1500);
        screen = await TestApp.Execute("tap Verkehrsregeln Grundwissen");
        Assert.Contains("[› Symbol (Führerschein Klasse B – Theorie)]", screen);
        Assert.Equal(Frei, (await TestApp.Service<IAccountFunc>().GetCurrentThema())?.obj_id);

        // its bookmark takes it out of my topics and unselects it
        screen = await TestApp.Execute("tap Symbol (Verkehrsregeln");
        Assert.Contains("Weitere Themen\n  Verkehrsregeln Grundwissen", screen.Replace("\r", ""));
        Assert.Null(await TestApp.Service<IAccountFunc>().GetCurrentThema());
        Assert.DoesNotContain("Lernen", await Menue());
    }

    [Fact]
    public async Task FragenkatalogAktualisieren_ZeigtAenderungenUndWendetSieAn()
    {
        await TestApp.Anmelden();
        var thema = await FrischGeladen(Frei);
        await TestApp.Service<ISettingsFunc>().SetSetting(x => x.LastFragenkatalogSync, DateTime.MinValue, thema);
        Assert.NotEqual(GeaenderterText, await FrageText(GeaenderteFrage));
        await TestApp.Zeige<ProfilPage, ProfilViewModel>();
        await Task.Delay(1100);

        var screen = await TestApp.Execute("tap › Fragen");
        Assert.Contains("1 Fragen", screen);
        screen = await TestApp.Execute("tap Aktualisieren");

        Assert.Contains("Der Fragenkatalog ist aktuell.", screen);
        Assert.Equal(GeaenderterText, await FrageText(GeaenderteFrage));
        // the new LastUpdate was stored with the topic, so the edit is not offered again, nor after my topics wrote the server's row
        Assert.Empty(await TestApp.Service<ISynchronisationFunc>().IsFragenkatalogUpdateAvailable((await Thema(Frei))!));
        await TestApp.Zeige<MeineGebietePage, MeineGebieteViewModel>();
        await Task.Delay(1500);
        await TestApp.Zeige<ProfilPage, ProfilViewModel>();
        await Task.Delay(1100);
        Assert.Contains("Der Fragenkatalog ist aktuell.", await TestApp.Execute("tap › Fragen"));
    }

    [Fact]
    public async Task News_AktuelleNachrichtErscheintNachDemStartAlsPopup()
    {
        await TestApp.Anmelden();
        await TestApp.Service<IGeneralAccess>().ClearTable<News>();
        await TestApp.Service<ISettingsFunc>().SetSetting(x => x.NewsLastRequested, DateTime.MinValue);
        var start = (MenuLayoutViewModel)TestApp.Phone.Window.Page!.BindingContext;

        // as after the start: the root page was just set, then the news are shown
        await Task.Delay(1100);
        await TestApp.OnUi(() => TestApp.Service<INavigationFunc>().ChangeRootPage<LernenPage, LernenViewModel>());
        await Geraet.Ui.Invoke(() => { _ = start.ShowNews(); return Task.CompletedTask; });
        await Task.Delay(1500);
        var screen = await TestApp.Execute("show");

        Assert.Contains("== NewsPopup ==\nNeue Fragen online\nIm Thema Verkehrsregeln", screen.Replace("\r", ""));
        await TestApp.Execute("tap Mehr");
        Assert.Contains(Geraet.Log, x => x.Contains("https://learn.example/neuigkeiten"));
        Assert.DoesNotContain("NewsPopup", await TestApp.Execute("tap OK"));
    }
}
