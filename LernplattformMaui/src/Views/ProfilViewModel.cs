/*
 * Backs a profile screen: when the page appears it loads the current theme, username, email, app
 * version and last score-sync time into bindable properties, and it exposes commands for
 * navigation, synchronisation, logout and account deletion. Every entry point wraps its work in
 * try/catch and shows any exception in an exception popup instead of letting it escape. The theme
 * loaded on appearing is kept in CurrentThema and read later by the sync, catalogue and logout
 * commands, so those commands rely on the page having appeared first. Confirmation popups gate the
 * sync, logout and delete actions and proceed only on a boolean true result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

public partial class ProfilViewModel : BaseViewModel
{
    /// <summary>
    /// The ObservableProperty attribute generates public properties (Username, Email, SyncStatus,
    /// Version) from these fields; the code assigns the generated properties so bindings receive
    /// change notifications.
    /// </summary>
    [ObservableProperty] public string username = string.Empty;
    [ObservableProperty] public string email = string.Empty;
    [ObservableProperty] public string syncStatus = string.Empty;
    [ObservableProperty] public string version = string.Empty;
    /// <summary>
    /// Refreshed on every appearing; stays null when the account has no current theme, which the
    /// sync and catalogue commands reject with NoThemaException.
    /// </summary>
    protected Thema? CurrentThema;

    public override async Task OnFirstAppearing()
    {
        try
        {
            Thema? currentThema = await Service<IAccountFunc>().GetCurrentThema();
            CurrentThema = currentThema;
            LoadBackgroundImage(CurrentThema);
            IAccountFunc accountFunc = Service<IAccountFunc>();
            Username = await accountFunc.GetUsername() ?? "None";
            Email = await accountFunc.GetEmail();
            // A blank version is reported but not fatal; loading continues and the label is built
            // from an empty string.
            string str = Context.GetApplicationInfo(x => x.Version) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(str))
                await Context.ReportException(new Exception("No Version is set in ApplicationInfo"));
            // The version string is passed as the last argument to the translation lookup, and a
            // fixed release suffix is appended afterwards.
            Version = Translation("ProfilPage_Version", null, null, str);
            Version += " - Release";
            // Without a theme there is no per-theme sync setting to read, so SyncStatus keeps its
            // previous value.
            if (currentThema != null)
            {
                DateTime dateTime = await Service<ISettingsFunc>()
                    .GetSetting(x => x.LastScoreSync, currentThema);
                DateTime utc = dateTime;
                // The stored time is converted to local time and formatted with the "g" pattern,
                // the culture's short date plus short time.
                SyncStatus = utc.ToLocalTime().ToString("g");
            }
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    /// <summary>
    /// Reappearing reruns the full load so values changed on sub-pages, such as the email, are
    /// shown again.
    /// </summary>
    public override Task OnReappearing()
    {
        return OnFirstAppearing();
    }

    /// <summary>
    /// RelayCommand generates a bindable command property for each of these methods.
    /// </summary>
    [RelayCommand]
    public async Task GoToPasswortAendernPage()
    {
        try
        {
            await Navigation.GoTo<PasswortAendernPage, PasswortAendernViewModel>(true, null);
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task GoToEMailAendernPage()
    {
        try
        {
            // The current email is handed to the target page under the key "Email".
            await Navigation.GoTo<EMailAendernPage, EMailAendernViewModel>(true,
                new Dictionary<string, object> { { nameof(Email), Email } });
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task SynchronizeData()
    {
        try
        {
            if (CurrentThema == null)
                throw new NoThemaException();

            object syncMessage = await Navigation
                .ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                    new Dictionary<string, object>
                    {
                        { "Headline", "Synchronisations Info" },
                        {
                            "Message",
                            "Der Lernstand wird auf unseren Server hochgeladen. Dies kann einige Zeit in Anspruch nehmen."
                        },
                        { "ButtonLeft", "Abbrechen" },
                        { "ButtonRight", "Weiter" },
                        { "TwoButton", true }
                    });

            // Only a boxed true continues; false, null or any non-bool result, such as the popup
            // being cancelled, leaves without syncing.
            if (syncMessage is not bool syncM || !syncM)
                return;

            SyncStatus = Translation("ProfilPage_SyncActive");

            // A false result from the score sync stops here, so bookmarked questions are not
            // synced and the failure text stays visible.
            if (!await Service<ISynchronisationFunc>().SyncScore(CurrentThema))
            {
                SyncStatus = Translation("ProfilPage_SyncFailed");
                return;
            }

            try
            {
                // A SyncTimeException from the bookmarked-question sync is ignored, so the status
                // is still updated from the stored last-sync time.
                await Service<ISynchronisationFunc>().SyncGemerkteFragen(CurrentThema);
            }
            catch (SyncTimeException syncTime)
            {
            }
            catch (LernplatformApiException lernplatformApiException)
            {
                // Only NOT_VALID is tolerated; any other API status is rethrown to the outer
                // catch, which marks the sync as failed.
                if (lernplatformApiException.Status != ApiStatus.NOT_VALID)
                    throw;
            }

            // Reads the stored timestamp again so the in-progress text is replaced by the saved
            // last-sync time.
            DateTime dateTime = await Service<ISettingsFunc>()
                .GetSetting(x => x.LastScoreSync, CurrentThema);
            DateTime utc = dateTime;
            SyncStatus = utc.ToLocalTime().ToString("g");
        }
        catch (Exception ex)
        {
            // Overwrites the status first so the label does not stay on the in-progress text after
            // an error.
            SyncStatus = Translation("ProfilPage_SyncFailed");
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task GoToFragenkatalogAktualisierenPage()
    {
        try
        {
            if (CurrentThema == null)
                throw new NoThemaException();

            await Navigation
                .GoTo<FragenkatalogAktualisierenPage, FragenkatalogAktualisierenViewModel>(true);
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task Logout()
    {
        try
        {
            object syncMessage = await Navigation
                .ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                    new Dictionary<string, object>
                    {
                        { "Headline", Translation("InfoPopup_Hinweis") },
                        { "Message", Translation("ProfilPage_LernstandInfo") },
                        { "TwoButton", true }
                    });
            // Same gate as the sync confirmation: anything but a true result cancels the logout.
            if (syncMessage is not bool syncM || !syncM)
                return;

            await Service<IAccountFunc>().Logout(CurrentThema);
            // Login becomes the new root page only after Logout has completed without throwing.
            await Navigation.ChangeRootPage<LoginPage, LoginViewModel>();
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task DeleteAccount()
    {
        try
        {
            object deleteAccountMessage = await Navigation
                .ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                    new Dictionary<string, object>
                    {
                        { "Headline", Translation("MessagePopup_RemoveAccountHeadline") },
                        { "Message", Translation("ProfilePage_DeleteAccount") },
                        { "TwoButton", true }
                    });

            // Deletion needs an explicit true from the popup; a false from DeleteAccount leaves
            // the user on this page with no further message.
            if (deleteAccountMessage is bool deleteM && deleteM)
            {
                if (await Service<IAccountFunc>().DeleteAccount())
                {
                    // The popup result is ignored; closing it is enough to move on to the login
                    // page.
                    await Navigation
                        .ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                            new Dictionary<string, object>
                            {
                                { "Headline", Translation("InfoPopup_Hinweis") },
                                { "Message", Translation("ProfilPage_DeletedAccount") },
                            });
                    await Navigation.ChangeRootPage<LoginPage, LoginViewModel>();
                }
            }
        }
        catch (Exception ex)
        {
            await Navigation
                .ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
                    (new Dictionary<string, object> { { "Exception", ex } });
        }
    }
}
