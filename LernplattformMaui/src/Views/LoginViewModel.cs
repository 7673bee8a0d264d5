/*
 * Drives the login screen: two observable fields hold the entered credentials, which are filled
 * from navigation parameters whenever the page appears. Two commands open password recovery or
 * registration and pass on the current user name. The third command tries to log in; on success it
 * syncs purchases and replaces the root page. Errors from navigation or login show an exception
 * popup instead of propagating.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

public partial class LoginViewModel : BaseViewModel
{
    [ObservableProperty]
    public string username = string.Empty;

    [ObservableProperty]
    public string password = string.Empty;

    public override Task OnFirstAppearing()
    {
        // If the lookup fails or yields null, the field is set to empty, so appearing without
        // parameters clears what was typed.
        Username = GetParameterValue<string>("Username", out string? username) && username != null ? username : string.Empty;
        Password = GetParameterValue<string>("Password", out string? password) && password != null ? password : string.Empty;

        return base.OnFirstAppearing();
    }

    /// <summary>
    /// Coming back from the registration page brings the new user name along.
    /// </summary>
    public override Task OnReappearing()
    {
        return OnFirstAppearing();
    }

    [RelayCommand]
    public async Task ForgotPassword()
    {
        try
        {
            await Navigation.GoTo<PasswortVergessenPage, PasswortVergessenViewModel>(true, new()
            {
                { "UsernameOrEmail", Username },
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
    public async Task Register()
    {
        try
        {
            await Navigation.GoTo<RegistrierenPage, RegistrierenViewModel>(true, new()
            {
                { "Username", Username },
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
    public async Task Login()
    {
        try
        {
            // A false result keeps the user on this page without any popup; only a thrown
            // exception shows one.
            if (await Service<IAccountFunc>().Login(Username, Password))
            {
                try
                {
                    await Service<ISynchronisationFunc>().SyncPurchase(true);
                }
                catch (Exception ex)
                {
                    // A failed purchase sync is reported but does not stop the move to the main
                    // page.
                    await Helper.Context.ReportException(ex, true);
                }

                await Navigation.ChangeRootPage<EntdeckenPage, EntdeckenViewModel>();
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
            // Runs after success, failure and exceptions alike, so the password never stays in the
            // field after an attempt.
            Password = string.Empty;
        }
    }

    public override Task BaseBackAction(bool ignorePopup = false)
    {
        // Completes without navigating, so the back action does nothing on this page.
        return Task.CompletedTask;
    }
}
