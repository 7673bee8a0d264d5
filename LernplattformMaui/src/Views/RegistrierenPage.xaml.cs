/*
 * Holds the registration screen and its view model. The view model prefills the form from
 * navigation parameters on first appearance, sends the entered data to the account service, and on
 * success shows a confirmation popup before returning to the previous page with the username. Any
 * exception from navigation or registration is shown in an exception popup. After each
 * registration attempt, whatever its outcome, the password fields and the terms checkbox are
 * cleared.
 */
using Lernplattform.Database;
using Lernplattform.Logic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;

public partial class RegistrierenPage : BasePage
{
    public RegistrierenPage()
    {
        InitializeComponent();
    }
}

public partial class RegistrierenViewModel : BaseViewModel
{
    #region Properties
    [ObservableProperty] public string username = string.Empty;
    [ObservableProperty] public string email = string.Empty;
    [ObservableProperty] public string password = string.Empty;
    [ObservableProperty] public string passwordRepeat = string.Empty;
    [ObservableProperty] public bool agb;
    [ObservableProperty] public bool newsletter;
    #endregion
    #region Events
    public override Task OnFirstAppearing()
    {
        // A string parameter that is absent or null falls back to an empty field.
        Username = this.GetParameterValue<string>(nameof(Username), out string? usernameParam, true) && usernameParam != null ? usernameParam : string.Empty;
        Email = this.GetParameterValue<string>(nameof(Email), out string? emailParam, true) && emailParam != null ? emailParam : string.Empty;
        Password = this.GetParameterValue<string>(nameof(Password), out string? passwordParam, true) && passwordParam != null ? passwordParam : string.Empty;
        PasswordRepeat = this.GetParameterValue<string>(nameof(PasswordRepeat), out string? passwordRepeatParam, true) && passwordRepeatParam != null ? passwordRepeatParam : string.Empty;
        // Agb is only preset when a parameter is present and true.
        Agb = this.GetParameterValue<bool>(nameof(Agb), out bool agbParam, true) && agbParam;
        // Unlike Agb, Newsletter defaults to true when no parameter is passed, and only a passed
        // parameter can turn it off.
        Newsletter = this.GetParameterValue<bool>(nameof(Newsletter), out bool newsletterParam, true) ? newsletterParam : true;
        return base.OnFirstAppearing();
    }
    [RelayCommand]
    public async Task ShowDatenschutzOrAgb(string show)
    {
        try
        {
            // The command argument is handed on unchanged as the Selected value of the target
            // page.
            await Navigation.GoTo<ImpressumPage, ImpressumViewModel>(true,
                new Dictionary<string, object?>
                {
                    {nameof(ImpressumViewModel.Selected), show}
                });
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }
    [RelayCommand]
    public async Task BackToLogin()
    {
        try
        {
            await Navigation.GoBack(true);
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }
    [RelayCommand]
    public async Task Register()
    {
        try
        {
            bool newAccountCreated = await Service<IAccountFunc>().Register(
                username: Username,
                email: Email,
                password: Password,
                passwordRepeated: PasswordRepeat,
                agb: Agb, newsletter: Newsletter);

            // A false result shows nothing here, but the finally block still clears the password
            // fields and Agb.
            if (newAccountCreated)
            {
                var r = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new() {
                    { nameof(MessagePopupViewModel.Headline), Translation("RegistrierenPage_Erfolg") },
                    { nameof(MessagePopupViewModel.Message), Translation("RegistrierenPage_Bestaetigen") }
                });
                // The form is only left when the popup returns a boolean true. Any other result
                // keeps the user on the page with username, email and newsletter intact.
                if (r is true)
                {
                    // Username is passed back before the fields are reset, so the previous page
                    // receives the value that was just registered.
                    await Navigation.GoBack(true,
                            new Dictionary<string, object?>
                            {
                                {nameof(Username), Username}
                            });
                    Username = string.Empty;
                    Email = string.Empty;
                    Newsletter = false;
                }
            }
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
        finally
        {
            // Runs on success, failure and exception alike, so a retry always needs the passwords
            // re-entered and the terms accepted again.
            Password = string.Empty;
            PasswordRepeat = string.Empty;
            Agb = false;
        }
    }
    #endregion
}
