/*
 * Runs the app start behind the menu layout: it tries an app update, sends users without a stored
 * token or username to login, selects the current Thema and sets Entdecken or Lernen as root page,
 * then starts sync and news popups in the background. LoadingText is written at each stage. Errors
 * outside the inner try blocks return to login, clear the Thema selection and show an exception
 * popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using System.Net;
using System.Net.Sockets;

namespace Lernplattform.Maui.Views;

public partial class MenuLayoutViewModel : BaseViewModel
{
    /// <summary>
    /// The toolkit generates LoadingText with change notification from this field; the code writes
    /// LoadingText, not the field.
    /// </summary>
    [ObservableProperty]
    public string loadingText = "Loading..";

    /// <summary>
    /// Static, so it keeps the last started background update across instances; nothing here awaits
    /// it.
    /// </summary>
    private static Task? UpdateTask { get; set; }


    public override async Task OnFirstAppearing()
    {
        try
        {
            Thema? currentThema = null;

            try
            {
                LoadingText = "Updating to new Version, please wait.";

                var appUpdateService = Service<IAppUpdate>();
                await appUpdateService.UpdateToNewVersion();

                LoadingText = "Loading app..";
            }
            catch (Exception ex)
            {
                // A failed update is only reported; start-up continues with the login check.
                await Context.ReportException(ex);
            }

            var settings = Service<ISettingsFunc>();

            // A blank token or username, whitespace included, counts as logged out.
            if (string.IsNullOrWhiteSpace(await settings.GetSetting(x => x.UserToken))
                || string.IsNullOrWhiteSpace(await settings.GetSetting(x => x.Username)))
            {
                await Service<INavigationFunc>().ChangeRootPage<LoginPage, LoginViewModel>();
                return;
            }

            try
            {
                var accountService = Service<IAccountFunc>();
                // If either call throws, currentThema may stay null, and the Entdecken page is
                // chosen below.
                currentThema = await accountService.GetCurrentThema();
                await accountService.SelectThemaAndGruppenKz(currentThema);
            }
            catch (Exception e)
            {
                await Context.ReportException(e);
            }

            LoadingText = "Loading page ...";

            if (currentThema == null)
            {
                await Service<INavigationFunc>().ChangeRootPage<EntdeckenPage, EntdeckenViewModel>();
            }
            else
            {
                await Service<INavigationFunc>().ChangeRootPage<LernenPage, LernenViewModel>();
            }

            LoadingText = "App update ...";
            // Runs on the thread pool, so OnFirstAppearing returns as soon as the root page is
            // set.
            UpdateTask = Task.Run(() => AppUpdate(currentThema));
        }
        catch (Exception ex)
        {
            await Service<INavigationFunc>().ChangeRootPage<LoginPage, LoginViewModel>();
            await Service<IAccountFunc>().UnsetThemaAndGruppenKz();

            await Service<INavigationFunc>().ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>()
            {
                { "Exception", ex },
            });
        }
    }

    /// <summary>
    /// Sync must finish before news is fetched; the same Thema, possibly null, goes to both.
    /// </summary>
    public async Task AppUpdate(Thema? currentThema)
    {
        try
        {
            var synchronisationService = Service<ISynchronisationFunc>();
            await synchronisationService.AppStartSync(currentThema);
            await ShowNews(currentThema);
        }
        catch (TaskCanceledException)
        { }
        catch (HttpRequestException)
        { }
        catch (WebException)
        { }
        catch (SocketException)
        { }
        catch (WrongUserTokenException)
        {
            // A rejected token during sync sends the user back to login; network and cancellation
            // errors above are ignored.
            await Service<INavigationFunc>().ChangeRootPage<LoginPage, LoginViewModel>();
        }
        catch (Exception e)
        {
            await Context.ReportException(e);
        }
    }

    public async Task ShowNews(Thema? thema = null)
    {
        try
        {
            List<News> newsList = await Service<IContentFunc>().GetNewNews(thema);

            // An empty list shows no popup and skips the navigation-block wait.
            if (newsList.Count != 0)
            {
                var navigationService = Service<INavigationFunc>();
                // The root page was just set at start; a popup within the navigation block would
                // be dropped while its news is already marked as shown.
                await Task.Delay(Context.GetApplicationInfo<int>(x => x.NavigationBlockTimer));

                for (int i = 0; i < newsList.Count; i++)
                {
                    await navigationService.ShowPopupAsync<NewsPopup, NewsPopupViewModel>(new Dictionary<string, object>()
                    {
                        { "News", newsList[i] }
                    });

                    // Popups open in list order, with a 200 ms pause after each call.
                    await Task.Delay(200);
                }
            }
        }
        catch (HttpRequestException)
        {
        }
        catch (TaskCanceledException)
        {
        }
        catch (SyncTimeException)
        {
        }
        catch (TimeoutException)
        {
        }
        catch (LernplatformApiException)
        {
        }
        catch (Exception e)
        {
            // Connection, timeout, sync-time and API errors leave news unshown without a report;
            // only other exceptions are reported.
            await Context.ReportException(e);
        }
    }
}
