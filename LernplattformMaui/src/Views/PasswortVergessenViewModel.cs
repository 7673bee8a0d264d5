/*
 * Backs a forgotten-password screen: the username or email entry is prefilled from a navigation
 * parameter, sent to the account service on reset, or handed back to the previous page. Exceptions
 * in each step are shown in an ExceptionPopup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

public partial class PasswortVergessenViewModel : BaseViewModel
{
    /// <summary>
    /// The toolkit generates the bound UsernameOrEmail property; writing that property, not the
    /// field, notifies the view.
    /// </summary>
    [ObservableProperty]
    public string usernameOrEmail = string.Empty;

    public override async Task OnFirstAppearing()
    {
        try
        {
            // A missing or null parameter leaves the entry empty rather than null.
            UsernameOrEmail = GetParameterValue<string>("UsernameOrEmail", out string? res) ? res ?? string.Empty : string.Empty;
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex },
            });
        }
    }

    [RelayCommand]
    public async Task BackToLogin()
    {
        try
        {
            // Hands the current entry back under the key Username, not UsernameOrEmail.
            await Navigation.GoBack(true, new()
            {
                { "Username", UsernameOrEmail },
            });
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex },
            });
        }
    }

    [RelayCommand]
    public async Task PasswordReset()
    {
        try
        {
            // On a false result nothing is shown and the page stays open.
            if (await Service<IAccountFunc>().PasswordForgotten(UsernameOrEmail))
            {
                await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", Translation("InfoPopup_Hinweis") },
                    { "Message", Translation("PasswortAendernPage_Vergessen") },
                });
                await Navigation.GoBack(true);
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
            {
                { "Exception", ex },
            });
        }
        finally
        {
            // Clears the entry after every attempt, whether it succeeded, returned false or threw.
            UsernameOrEmail = string.Empty;
        }
    }
}
