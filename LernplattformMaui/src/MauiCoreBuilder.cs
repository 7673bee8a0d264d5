using Lernplattform.Core;
using Lernplattform.Maui.Builder;
using System.Reflection;
#if ANDROID
using Android.Widget;
using Microsoft.Maui.Platform;
#endif

namespace Lernplattform.Maui;

public class MauiCoreBuilder : ProjektBuilder<IMauiHelperBuilder>
{
    public MauiCoreBuilder(IMauiHelperBuilder construct) : base(construct)
    {
    }

    protected override Assembly GetCurrentAssembly()
    {
        return Assembly.GetExecutingAssembly();
    }


    public MauiCoreBuilder AddHandlers()
    {
        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("Entry", (handler, view) =>
        {
#if ANDROID
            var editText = (EditText)handler.PlatformView;
            editText.UpdateReturnType(view);

            handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
#endif
        });
        return this;
    }

    public MauiCoreBuilder AddApplicationInfo()
    {
        Construct.SetApplicationInfo(x => x.Name, Microsoft.Maui.ApplicationModel.AppInfo.Current.Name);
        Construct.SetApplicationInfo(x => x.Version, Microsoft.Maui.ApplicationModel.AppInfo.Current.Version.ToString());
        Construct.SetApplicationInfo(x => x.BundleIdentifier, Microsoft.Maui.ApplicationModel.AppInfo.Current.PackageName);

        Construct.SetApplicationInfo(x => x.Store, 1);
        Construct.SetApplicationInfo(x => x.DatabasePath, Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "main.db"));
        Construct.SetApplicationInfo(x => x.CashePath, Microsoft.Maui.Storage.FileSystem.CacheDirectory);
        return this;
    }

    public MauiCoreBuilder AddPages()
    {
        Construct.AddView<Maui.Views.MenuLayout>();
        Construct.AddService<Maui.Views.MenuLayoutViewModel>();

        Construct.AddView<Maui.Views.MenuPage, Maui.Views.MenuViewModel>();

        Construct.AddView<Maui.Views.LoginPage, Maui.Views.LoginViewModel>();
        Construct.AddView<Maui.Views.PasswortVergessenPage, Maui.Views.PasswortVergessenViewModel>();
        Construct.AddView<Maui.Views.RegistrierenPage, Maui.Views.RegistrierenViewModel>();

        Construct.AddView<Maui.Views.MeineGebietePage, Maui.Views.MeineGebieteViewModel>();
        Construct.AddView<Maui.Views.FragesuchePage, Maui.Views.FragesuchePageViewModel>();
        Construct.AddView<Maui.Views.LernenPage, Maui.Views.LernenViewModel>();
        Construct.AddView<Maui.Views.PruefungPage, Maui.Views.PruefungViewModel>();
        Construct.AddView<Maui.Views.EntdeckenPage, Maui.Views.EntdeckenViewModel>();
        Construct.AddView<Maui.Views.ThemaAuswahlPage, Maui.Views.ThemaAuswahlViewModel>();

        Construct.AddView<Maui.Views.ProfilPage, Maui.Views.ProfilViewModel>();
        Construct.AddView<Maui.Views.NewsPage, Maui.Views.NewsViewModel>();
        Construct.AddView<Maui.Views.PasswortAendernPage, Maui.Views.PasswortAendernViewModel>();
        Construct.AddView<Maui.Views.EMailAendernPage, Maui.Views.EMailAendernViewModel>();
        Construct.AddView<Maui.Views.FragenkatalogAktualisierenPage, Maui.Views.FragenkatalogAktualisierenViewModel>();
        Construct.AddView<Maui.Views.BedienungshilfePage, Maui.Views.BedienungshilfeViewModel>();
        Construct.AddView<Maui.Views.EinstellungenPage, Maui.Views.EinstellungenViewModel>();
        Construct.AddView<Maui.Views.ImpressumPage, Maui.Views.ImpressumViewModel>();

        Construct.AddView<Maui.Views.FragePage, Maui.Views.FrageViewModel>();
        Construct.AddView<Maui.Views.FrageListePruefungPage, Maui.Views.FrageListePruefungViewModel>();
        Construct.AddView<Maui.Views.KapitelauswertungPage, Maui.Views.KapitelauswertungViewModel>();
        Construct.AddView<Maui.Views.FrageListePage, Maui.Views.FrageListeViewModel>();
        Construct.AddView<Maui.Views.StatistikPage, Maui.Views.StatistikViewModel>();
		Construct.AddView<Maui.Views.DebugPage, Maui.Views.DebugViewModel>();
		Construct.AddView<Maui.Views.SupportPage, Maui.Views.SupportViewModel>();
        return this;
    }

    public MauiCoreBuilder AddPopups()
    {
        Construct.AddPopupView<Maui.Views.GebietInfoPopup, Maui.Views.GebietInfoPopupViewModel>();
        Construct.AddPopupView<Maui.Views.SelectionPopup, Maui.Views.SelectionPopupViewModel>();
        Construct.AddPopupView<Maui.Views.MessagePopup, Maui.Views.MessagePopupViewModel>();
        Construct.AddPopupView<Maui.Views.FrageLernstandPopup, Maui.Views.FrageLernstandPopupViewModel>();
        Construct.AddPopupView<Maui.Views.ExceptionPopup, Maui.Views.ExceptionPopupViewModel>();
        Construct.AddPopupView<Maui.Views.FehlerMeldenPopup, Maui.Views.FehlerMeldenPopupViewModel>();
        Construct.AddPopupView<Maui.Views.TaschenrechnerPopup, Maui.Views.TaschenrechnerPopupViewModel>();
        Construct.AddPopupView<Maui.Views.NewsPopup, Maui.Views.NewsPopupViewModel>();
        Construct.AddPopupView<Maui.Views.ImagePopup, Maui.Views.ImagePopupViewModel>();
        Construct.AddPopupView<Maui.Views.HtmlPopup, Maui.Views.HtmlPopupViewModel>();
        return this;
    }

    public MauiCoreBuilder AddServices()
    {
        var builder = Construct.GetMauiAppBuilder();
        if (builder != null)
        {
            builder.ConfigureMauiHandlers(handlers =>
            {
#if ANDROID
                handlers.AddHandler<Lernplattform.Maui.Views.HybridWebView, Platforms.Android.HybridWebViewHandler>();
#endif
            });
        }

        Construct.AddSingelton<Services.INavigationFunc, Services.NavigationFunc>();
        Construct.AddSingelton<Logic.IStoreFunc, StoreFunc>();
        Construct.AddSingelton<Logic.IConnectionFunc, ConnectionFunc>();

        Construct.AddSingelton<Logic.ITaschenrechner, Logic.Taschenrechner>();
        Construct.AddSingelton<Logic.IVibrationFunc, VibrationFunc>();
        Construct.AddSingelton<Logic.ITextToSpeechFunc, TextToSpeechFunc>();
        Construct.AddSingelton<Logic.ISpeechToTextFunc, SpeechToTextFunc>();
        Construct.AddSingelton<Logic.ILegacyApplication, MigrationHelpers.LegacyApplication>();
        return this;
    }

    public MauiCoreBuilder AddResources()
    {
        Construct.AddResource(ResourcenType.Vocabulary, "Lernplattform.Maui.Resources.Languages.Text", CurrentAssembly, "BaseTranslation");
        return this;
    }

    public MauiCoreBuilder AddImages()
    {
        Construct.AddResource(ResourcenType.ImageSource, "Lernplattform.Maui.Resources.Images.Frage.all_frage_play_sound.png", CurrentAssembly, "FragePlaySound");
        Construct.AddResource(ResourcenType.ImageSource, "Lernplattform.Maui.Resources.Images.Frage.all_icon_taschenrechner.png", CurrentAssembly, "Taschenrechner");
        Construct.AddResource(ResourcenType.ImageSource, "Lernplattform.Maui.Resources.Images.Frage.all_icon_taschenrechnerSchwarz.png", CurrentAssembly, "TaschenrechnerSchwarz");
        return this;
    }

    public MauiCoreBuilder AddFonts()
    {
        Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.Acme-Regular.ttf", CurrentAssembly, "AcmeRegular");
        Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.TalvoraFont.ttf", CurrentAssembly, "TalvoraFont");
		Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.TalvoraFont2.ttf", CurrentAssembly, "TalvoraFont2");
		Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.TalvoraFont-Bold.ttf", CurrentAssembly, "TalvoraFont-Bold");
        Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.OpenSans-Regular.ttf", CurrentAssembly, "OpenSansRegular");
        Construct.AddResource(ResourcenType.Font, "Lernplattform.Maui.Resources.Fonts.OpenSans-Semibold.ttf", CurrentAssembly, "OpenSansSemibold");
        return this;
    }

    public MauiCoreBuilder AddColors()
    {
        return this;
    }

    public MauiCoreBuilder AddXamlResources()
    {
        Construct.AddResource(ResourcenType.XamlStyle, "Lernplattform.Maui.Resources.Styles.Colors.xaml", CurrentAssembly);
        Construct.AddResource(ResourcenType.XamlStyle, "Lernplattform.Maui.Resources.Styles.Styles.xaml", CurrentAssembly);
        return this;
    }
}
