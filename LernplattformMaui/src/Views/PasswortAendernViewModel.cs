/*
 * Backs a page where a logged-in user changes the password or asks for a reset. The three password
 * fields are bound properties that PasswortAendern hands to the account service. Each command
 * first asks for confirmation in a two-button popup and then calls the account service. On
 * success, it shows a notice, logs out with the current Thema and navigates to the login page.
 * Exceptions from either command appear in an exception popup instead of propagating.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views
{
    partial class PasswortAendernViewModel : BaseViewModel
    {

        //============================= Properties =================================//
        #region Properties
        [ObservableProperty]
        public string password = string.Empty;

        [ObservableProperty]
        public string passwordNew = string.Empty;

        [ObservableProperty]
        public string passwordNewRepeated = string.Empty;

        [ObservableProperty]
        public string fehlerMeldung = "";

        #endregion

        //============================== Methods ===================================//
        #region Methods
        public override Task OnFirstAppearing()
        {
            // The background image is loaded before the base first-appearing logic runs.
            LoadBackgroundImage();
            return base.OnFirstAppearing();
        }
        [RelayCommand]
        public async Task PasswortVergessen()
        {
            try
            {
                // Matching with "is true" treats a false or null popup result, such as a dismissed
                // dialog, as a refusal, so no reset is requested.
                if (await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", Translation("InfoPopup_Hinweis")},
                    { "Message" , Translation("PasswortAendernPage_ResetPassword")},
                    { "TwoButton", true}
                }) is true)
                {
                    // A missing stored username becomes an empty string, which is still passed to
                    // the reset request.
                    string username = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.Username) ?? string.Empty;
                    // If the request returns false, no message appears and the user stays logged
                    // in on this page.
                    if (await Service<IAccountFunc>().PasswordForgotten(username))
                    {
                        await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                        {
                            { "Headline", Translation("InfoPopup_Hinweis")},
                            { "Message" , Translation("PasswortAendernPage_Vergessen")}
                        });

                        // The current Thema is fetched first because Logout takes it as an
                        // argument.
                        Lernplattform.Core.Thema thema = await Service<IAccountFunc>().GetCurrentThema();
                        await Service<IAccountFunc>().Logout(thema, true);
                        await Navigation.GoTo<LoginPage, LoginViewModel>(true);
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
            }

        }
        [RelayCommand]
        public async Task PasswortAendern()
        {
            try
            {
                if(await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", Translation("InfoPopup_Hinweis")},
                    { "Message" , Translation("PasswortAendernPage_LernstandInfo")},
                    { "TwoButton", true}
                }) is not true)
                    return;
                // The old, new and repeated passwords go to the service exactly as entered, with
                // no checks in this method.
                if (await Service<IAccountFunc>().ChangePassword(Password, PasswordNew, PasswordNewRepeated))
                {
                    await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                    {
                        { "Headline", Translation("InfoPopup_Hinweis")},
                        { "Message" , Translation("PasswortAendernPage_Success")}
                    });
                    // The fields are cleared before logout so the entered passwords do not remain
                    // in the bound properties.
                    Password = string.Empty;
                    PasswordNew = string.Empty;
                    PasswordNewRepeated = string.Empty;

                    Lernplattform.Core.Thema thema = await Service<IAccountFunc>().GetCurrentThema();
                    await Service<IAccountFunc>().Logout(thema, true);
                    await Navigation.GoTo<LoginPage, LoginViewModel>(true);
                }
            }
            catch (Exception ex)
            {
                // Only the old password is cleared on failure, so the user must retype it while
                // the new entries stay filled.
                Password = string.Empty;
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", ex } });
            }

        }
        #endregion
    }
}
