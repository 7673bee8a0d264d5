using CommunityToolkit.Maui;
using BrasaTra;
using Lernplattform.API;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui;
using Lernplattform.Maui.Builder;
using SingleGebietMaui;

namespace Maui.ZalvoLor;

/// <summary>
/// Composition root of the app: wires the shared learning platform to this app's endpoints,
/// container, texts, fonts and images.
/// </summary>
public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		// The toolkit registration has to sit on this builder, because this is the builder that
		// mauiApp.Build() turns into the app at the end.
		var mauiApp = MauiApp.CreateBuilder().UseMauiApp<App>().UseMauiCommunityToolkit();

		#region catch all Exceptions
		// Three hooks cover crashes from Android callbacks, from faulted tasks nobody awaited, and
		// from any other thread. The handlers are async void, so the process may end before a
		// report finishes sending.
#if ANDROID
		Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += async (sender, args) =>
		{
			await Context.ReportException(args.Exception, true);
		};
#endif
		// This fires only when a faulted task is finalized, so the report can come long after the
		// fault. The exception is not marked as observed here.
		TaskScheduler.UnobservedTaskException += async (sender, args) =>
		{
			await Context.ReportException(args.Exception, true);
		};
		AppDomain.CurrentDomain.UnhandledException += async (sender, args) =>
		{
			// ExceptionObject is typed as object and may not be an Exception. Such objects are not
			// reported.
			if(args.ExceptionObject is Exception exception)
			{
				await Context.ReportException(exception, true);
			}
		};
		#endregion

		// Every platform setting below is collected on this wrapper and only applied by
		// builder.Build(). That call must stay after all Set/Add calls.
		var builder = new MauiHelperBuilder(mauiApp);
		builder.SetApplicationInfo(x => x.WebApiUrl, "https://learn.example/ws/service.asmx");
		builder.SetApplicationInfo(x => x.MandantWebsite, "https://learn.example/");
		
		// Selects which content container the app loads from the web service.
		builder.SetApplicationInfo(x => x.ContainerId, "00000000-0000-0000-0000-000000000000");
		builder.SetApplicationInfo(x => x.AddGebietsKey, false);
		// Accounts in this list get reviewer handling from the platform instead of the normal
		// member flow.
		builder.SetApplicationInfo(x => x.ReviewAccounts, ["AppReview"]);

		// Builders run in layer order, core, API, database, logic, then UI. Later builders can
		// override what earlier ones registered.
		new CoreBuilder(builder).AddServices();
		new APIBuilder(builder).AddServices();
		new DatabaseBuilder(builder).AddServices();
		new LogicBuilder(builder).AddServices().AddResources();
		new Lernplattform.Maui.MauiCoreBuilder(builder).AddHandlers().AddApplicationInfo().AddPages().AddPopups().AddServices().AddResources().AddImages().AddFonts().AddColors().AddXamlResources();
		// This must follow the generic MauiCoreBuilder, since it replaces the version and
		// content-store behaviour that builder set up.
		new BrasaTra.Builder(builder).CorrectVersion().OverrideContentStoreFunction();
		// Runs after the generic page registration so its Entdecken page replaces the default one.
		new SingleGebietMaui.MauiCoreBuilder(builder).AddApplicationInfo().OverrideEntdeckenPage();
		// The name must match the embedded .resx base name (namespace plus folder plus file). If
		// it does not, the text lookups find nothing.
		builder.AddResource(ResourcenType.Text, "Maui.ZalvoLor.Resources.Languages.Text", System.Reflection.Assembly.GetExecutingAssembly(), "BaseTranslation");

		// The first argument is the file under Resources/Fonts, and the second is the alias that
		// XAML uses in FontFamily.
		builder.AddMauiFont("AcmeRegular.ttf", "AcmeRegular");
		builder.AddMauiFont("TalvoraFont.ttf", "TalvoraFont");
		builder.AddMauiFont("TalvoraFont2.ttf", "TalvoraFont2");
		builder.AddMauiFont("TalvoraFontBold.ttf", "TalvoraFontBold");
		builder.AddMauiFont("OpenSansRegular.ttf", "OpenSansRegular");
		builder.AddMauiFont("OpenSansSemibold.ttf", "OpenSansSemibold");

		// Each file name must exist under Resources/Images. The paired _black/_white variants are
		// chosen by the light or dark theme.
		builder.AddMauiImage("login_background.jpg");
		builder.AddMauiImage("login.jpg");
		builder.AddMauiImage("icon_login.png");
		builder.AddMauiImage("icon_register.png");
		builder.AddMauiImage("icon_neues_kennwort.png");
		builder.AddMauiImage("page_background.jpg");
		builder.AddMauiImage("bueffel_fragezeichen_lernen.png");

		#region Menü
		builder.AddMauiImage("menu_header.jpg");
		builder.AddMauiImage("menu_logo.png");
		builder.AddMauiImage("menu_icon.png");
		builder.AddMauiImage("menu_icon_close_button.png");
		builder.AddMauiImage("menu_icon_back_button.png");

		builder.AddMauiImage("menu_icon_home_black.png");
		builder.AddMauiImage("menu_icon_home_white.png");

		builder.AddMauiImage("menu_icon_warenkorb_black.png");
		builder.AddMauiImage("menu_icon_warenkorb_white.png");

		builder.AddMauiImage("menu_icon_profil_black.png");
		builder.AddMauiImage("menu_icon_profil_white.png");

		builder.AddMauiImage("menu_icon_settings_black.png");
		builder.AddMauiImage("menu_icon_settings_white.png");

		builder.AddMauiImage("menu_icon_bedienungshilfe_black.png");
		builder.AddMauiImage("menu_icon_bedienungshilfe_white.png");

		builder.AddMauiImage("menu_icon_impressum_black.png");
		builder.AddMauiImage("menu_icon_impressum_white.png");

		builder.AddMauiImage("menu_icon_weiterlernen_black.png");
		builder.AddMauiImage("menu_icon_weiterlernen_white.png");

		builder.AddMauiImage("menu_icon_pruefung_black.png");
		builder.AddMauiImage("menu_icon_pruefung_white.png");

		builder.AddMauiImage("menu_icon_statistik_black.png");
		builder.AddMauiImage("menu_icon_statistik_white.png");

		builder.AddMauiImage("menu_icon_search_black.png");
		builder.AddMauiImage("menu_icon_search_white.png");

		builder.AddMauiImage("shoppingcart_black.png");
		builder.AddMauiImage("shoppingcart_white.png");
		#endregion

		#region  Katalog
		builder.AddMauiImage("icn_lupe_schwarz.png");

		builder.AddMauiImage("fragen_neu_black.png");
		builder.AddMauiImage("fragen_neu_white.png");

		builder.AddMauiImage("fragen_liste.png");
		#endregion

		#region Lernmodus
		builder.AddMauiImage("confetti.gif");
		builder.AddMauiImage("fragen_wiederholung_black.png");
		builder.AddMauiImage("fragen_wiederholung_white.png");

		builder.AddMauiImage("antwort_kreuz_black.png");
		builder.AddMauiImage("antwort_kreuz_white.png");
		builder.AddMauiImage("antwort_kreuz_green.png");
		builder.AddMauiImage("antwort_kreuz_red.png");
		#endregion

		#region Profil

		builder.AddMauiImage("profil_pfeil_black.png");
		builder.AddMauiImage("profil_pfeil_white.png");

		builder.AddMauiImage("profil_sync_black.png");
		builder.AddMauiImage("profil_sync_white.png");
		#endregion

		#region Einstellungen

		builder.AddMauiImage("settings_icn_options_fragenkatalogaktualisierung_black.png");
		builder.AddMauiImage("settings_icn_options_fragenkatalogaktualisierung_white.png");

		builder.AddMauiImage("settings_icn_options_fragenreihenfolge_behalten_black.png");
		builder.AddMauiImage("settings_icn_options_fragenreihenfolge_behalten_white.png");

		builder.AddMauiImage("settings_icn_options_gemerkte_zufaellig_black.png");
		builder.AddMauiImage("settings_icn_options_gemerkte_zufaellig_white.png");

		builder.AddMauiImage("settings_icn_options_lernleisteanzeigen_black.png");
		builder.AddMauiImage("settings_icn_options_lernleisteanzeigen_white.png");

		builder.AddMauiImage("settings_icn_options_lernmodus_black.png");
		builder.AddMauiImage("settings_icn_options_lernmodus_white.png");

		builder.AddMauiImage("settings_icn_options_mobiledaten_black.png");
		builder.AddMauiImage("settings_icn_options_mobiledaten_white.png");

		builder.AddMauiImage("settings_icn_options_sound_black.png");
		builder.AddMauiImage("settings_icn_options_sound_white.png");

		builder.AddMauiImage("settings_icn_options_antwortgruppefixieren_black.png");
		builder.AddMauiImage("settings_icn_options_antwortgruppefixieren_white.png");

		builder.AddMauiImage("settings_icn_options_voiceassistant_black.png");
		builder.AddMauiImage("settings_icn_options_voiceassistant_white.png");

		builder.AddMauiImage("settings_icn_options_vibrating_black.png");
		builder.AddMauiImage("settings_icn_options_vibrating_white.png");

		builder.AddMauiImage("settings_icn_options_kapitelauswahl_black.png");
		builder.AddMauiImage("settings_icn_options_kapitelauswahl_white.png");
		#endregion

		#region Bedienung
		builder.AddMauiImage("bedienungshilfe_afs_pop_up.png");
		builder.AddMauiImage("bedienungshilfe_asf.png");
		builder.AddMauiImage("bedienungshilfe_talvoranet.png");
		builder.AddMauiImage("bedienungshilfe_entdecken.png");
		builder.AddMauiImage("bedienungshilfe_fragensuche.png");
		builder.AddMauiImage("bedienungshilfe_lern_o_meter.png");
		builder.AddMauiImage("bedienungshilfe_lesezeichen.png");
		builder.AddMauiImage("bedienungshilfe_login.png");
		builder.AddMauiImage("bedienungshilfe_mini_lern_o_meter.png");
		builder.AddMauiImage("bedienungshilfe_profil.png");
		builder.AddMauiImage("bedienungshilfe_fragensuche_full.png");
		builder.AddMauiImage("bedienungshilfe_schul_modus.png");
		builder.AddMauiImage("bedienungshilfe_statistik_rund.png");
		builder.AddMauiImage("bedienungshilfe_statistik.png");
		builder.AddMauiImage("bedienungshilfe_synch.png");
		#endregion

		#region Entdecken

		builder.AddMauiImage("vollversion_check.png");

		#endregion

		builder.AddMauiImage("bueffel_background.png");

		// Applies all collected settings to mauiApp. It must run before mauiApp.Build().
		builder.Build();

		return mauiApp.Build();
	}
}
