/*
 * Checks the app's page registry, its navigation and its popups. MauiHelper.Context creates each
 * page or popup from a pair of page and view-model types, and INavigationFunc pushes, pops and
 * shows them. The UI calls run on the UI thread through TestApp.OnUi or Geraet.Ui. Navigations are
 * spaced 1100 ms apart, because the service drops one that comes within 1000 ms of the last.
 */
using Lernplattform.Core;
using Lernplattform.Host;
using Lernplattform.Maui.Builder;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;
using Mopups.Services;

namespace Lernplattform.Tests;

/// <summary>006's registry (MauiHelper), navigation (NavigationFunc) and views, in the app as MauiProgram builds it.</summary>
public class MauiTests
{
    private static INavigationFunc Navigation => TestApp.Service<INavigationFunc>();

    [Fact]
    public async Task Registry_BuildsAPageWithItsViewModel_008sEntdeckenReplaces006s_AndTextsComeFrom006sResx()
    {
        // Asking for the base EntdeckenPage pair yields the SingleGebietMaui types, so the
        // registry hands out its registered replacement for a requested type.
        var seite = await TestApp.OnUi(() => Task.FromResult(MauiHelper.Context.GetPage<EntdeckenPage, EntdeckenViewModel>(new Dictionary<string, object>())));
        Assert.IsType<SingleGebietMaui.Views.EntdeckenPage>(seite);
        Assert.IsType<SingleGebietMaui.Views.EntdeckenViewModel>(seite.BindingContext);
        Assert.Equal("Abbrechen", Helper.Context.GetTranslation("MessagePopup_Cancel"));
    }

    [Fact]
    public async Task GoToAndGoBack_PushAndPopOnTheMenuLayoutsNavigationPage()
    {
        await TestApp.Zeige<BedienungshilfePage, BedienungshilfeViewModel>();
        // Reads the navigation page inside the window's MenuLayout anew on each call, so it
        // reflects the current stack.
        NavigationPage Detail() => (NavigationPage)((MenuLayout)TestApp.Phone.Window.Page!).Detail;

        // Waits out the block left by the preceding navigation.
        await Task.Delay(1100);
        await TestApp.OnUi(async () =>
        {
            await Navigation.GoTo<ImpressumPage, ImpressumViewModel>(true, null);
            // dropped: within 1000 ms of the last navigation
            await Navigation.GoBack();
        });
        // Two entries, the help page and the pushed page, so the GoBack right after GoTo had no
        // effect.
        Assert.Equal(2, Detail().Navigation.NavigationStack.Count);
        Assert.IsType<ImpressumViewModel>(Detail().CurrentPage.BindingContext);
        Assert.StartsWith("== ImpressumPage ==", await TestApp.Execute("show"));

        await Task.Delay(1100);
        await TestApp.OnUi(() => Navigation.GoBack());
        // After the wait, GoBack works and leaves the help page alone on the stack.
        Assert.IsType<BedienungshilfePage>(Assert.Single(Detail().Navigation.NavigationStack));
    }

    [Fact]
    public async Task ShowPopupAsync_ShowsAMessagePopup_AndEndsWithTheButtonsValueWhenItCloses()
    {
        await TestApp.OnUi(() => MopupService.Instance.PopAllAsync(false));
        await Task.Delay(1100);
        // Wrapping the call in Task.FromResult makes the UI call return the popup's pending task
        // without awaiting it; the test keeps that task to await after tapping OK.
        var offen = await Geraet.Ui.Invoke(() => Task.FromResult(Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
            new() { ["Headline"] = "Hinweis", ["Message"] = "Alles gespeichert." })));

        Assert.Contains("== MessagePopup ==\n[✕]\nHinweis\nAlles gespeichert.\n[OK]", (await TestApp.Execute("show")).ReplaceLineEndings("\n"));
        // Still pending while the popup is open.
        Assert.False(offen.IsCompleted);
        Assert.DoesNotContain("MessagePopup", await TestApp.Execute("tap OK"));
        // OK completes the task with true; the five-second limit keeps a missing completion from
        // hanging the test.
        Assert.Equal(true, await offen.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    // AddPages (008's EntdeckenPage stands under 006's name; XPage has XViewModel) and AddPopups; MenuLayout is the window's page
    private static readonly string[] Seiten = ("MenuPage LoginPage PasswortVergessenPage RegistrierenPage MeineGebietePage FragesuchePage:FragesuchePageViewModel " +
        "LernenPage PruefungPage EntdeckenPage ThemaAuswahlPage ProfilPage NewsPage PasswortAendernPage EMailAendernPage FragenkatalogAktualisierenPage " +
        "BedienungshilfePage EinstellungenPage ImpressumPage FragePage FrageListePruefungPage KapitelauswertungPage FrageListePage StatistikPage DebugPage SupportPage").Split(' ');
    /// <summary>
    /// Popups take their name plus "ViewModel", with no suffix removed.
    /// </summary>
    private static readonly string[] Popups = ("GebietInfoPopup SelectionPopup MessagePopup FrageLernstandPopup ExceptionPopup FehlerMeldenPopup " +
        "TaschenrechnerPopup NewsPopup ImagePopup HtmlPopup").Split(' ');

    [Fact]
    public async Task EveryRegisteredPageAndPopup_IsCreatedWithItsViewModel()
    {
        await TestApp.Anmelden();
        await TestApp.ThemaWaehlen("e323a3f9-7370-4d28-ba72-7a734392d838");
        // Resolves a short name in the views' namespace of BasePage's assembly; the true argument
        // makes an unknown name throw, and that error lands in fehler.
        static Type Typ(string name) => typeof(BasePage).Assembly.GetType("Lernplattform.Maui.Views." + name, true)!;
        // GetPopup is generic, so it is found by reflection and closed over each entry's types;
        // the overload with two type arguments is picked.
        var getPopup = typeof(IMauiHelper).GetMethods().Single(m => m.Name == "GetPopup" && m.GetGenericArguments().Length == 2);
        var fehler = new List<string>();
        // as NavigationFunc does: ChangeRootPage(Type, Type) from the menu, ShowPopupAsync
        await TestApp.OnUi(async () =>
        {
            foreach (var (eintrag, popup) in Seiten.Select(x => (x, false)).Concat(Popups.Select(x => (x, true))))
            {
                // The view model comes from a "Page:ViewModel" entry, or else from the name. A
                // page drops its "Page" suffix, so LoginPage gives LoginViewModel, while a popup
                // keeps the whole name, so MessagePopup gives MessagePopupViewModel.
                var typen = eintrag.Contains(':') ? eintrag.Split(':') : [eintrag, popup ? eintrag + "ViewModel" : eintrag[..^4] + "ViewModel"];
                try
                {
                    Page seite;
                    if (popup)
                    {
                        var task = (Task)getPopup.MakeGenericMethod(Typ(typen[0]), Typ(typen[1])).Invoke(MauiHelper.Context, [new Dictionary<string, object>()])!;
                        await task;
                        // The awaited task's Result is read through dynamic, since its type is
                        // only known at run time.
                        seite = ((dynamic)task).Result;
                    }
                    else seite = MauiHelper.Context.GetPage(Typ(typen[0]), Typ(typen[1]), new Dictionary<string, object> { ["navStackCount"] = 1 }, true);
                    // Compared by type name, so a replacement with the same name, like
                    // EntdeckenPage above, passes.
                    if (seite.GetType().Name != typen[0] || seite.BindingContext?.GetType().Name != typen[1]) fehler.Add(eintrag);
                }
                catch (Exception e) { fehler.Add(eintrag + ": " + e.Message); }
            }
        });
        // view models created without their parameters show their own error popup
        await TestApp.OnUi(() => MopupService.Instance.PopAllAsync(false));
        // Errors are collected rather than thrown, so every entry is still tried and all failures
        // show together.
        Assert.Empty(fehler);
    }
}
