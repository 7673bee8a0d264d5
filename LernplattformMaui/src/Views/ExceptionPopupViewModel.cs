/*
 * Turns an exception passed in as a navigation parameter into the text and behaviour of an error
 * popup. ApplyQueryAttributes reads the "Exception" parameter and picks an ExceptionItem holding a
 * headline, a message, a reportable flag and sometimes a follow-up action. It then attaches a
 * detailed info text and fills the two button captions from optional parameters or defaults. The
 * three commands share that state: ToggleStackTrace swaps ErrorText between message and detail
 * text, SendError reports the stored exception before running the action and closing, and Continue
 * runs the action and closes without reporting. ApplyQueryAttributes has to run first, or the
 * commands have nothing to show, run or send.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Core.Extentions;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;
using SQLite;

namespace Lernplattform.Maui.Views;

public partial class ExceptionPopupViewModel : BaseViewModel
{
    /// <summary>
    /// Captions for the two popup buttons, set in ApplyQueryAttributes from the "ButtonLeft" and
    /// "ButtonRight" parameters, falling back to "Weiter" and "Fehler senden" when a parameter is
    /// missing or null.
    /// </summary>
    [ObservableProperty] public string buttonLeftText = string.Empty;
    [ObservableProperty] public string buttonRightText = string.Empty;
    /// <summary>
    /// Body text of the popup, holding either ExceptionInfo.Message or ExceptionInfo.ErrorInfo
    /// depending on ErrorInfoVisible.
    /// </summary>
    [ObservableProperty] public string errorText = string.Empty;
    /// <summary>
    /// Classification of the current exception; stays null when no exception parameter ever
    /// arrives, which is why every later access goes through ?.
    /// </summary>
    [ObservableProperty] public ExceptionItem exceptionInfo;
    /// <summary>
    /// True while the detail text is shown instead of the friendly message; reset to false whenever
    /// a new exception is applied.
    /// </summary>
    [ObservableProperty] public bool errorInfoVisible;


    /// <summary>
    /// The original exception object, kept so SendError can hand it to Context.ReportException; it
    /// stays null if no exception was applied, and then nothing is reported.
    /// </summary>
    private Exception Error;

    #region ApplyQuery

    /// <inheritdoc />
    public override Task ApplyQueryAttributes()
    {
        // The out value is checked for null as well, because a successful lookup can still yield
        // null; if either test fails the whole block is skipped and ExceptionInfo keeps whatever
        // it held before.
        if (GetParameterValue("Exception", out Exception exception, true) &&
            exception != null)
        {
            Error = exception;
            // Arms are tried top to bottom and the first match wins, so the exact, case-sensitive
            // message comparisons beat the type tests: an HttpRequestException whose Message is
            // "The request timed out." becomes a non-reportable connection error instead of the
            // reportable HttpRequestException entry. Type patterns also match derived types, so
            // reordering them can change results, and the final discard arm turns anything
            // unmatched into a reportable item that shows the raw message.
            ExceptionInfo = exception switch
            {
                _ when exception.Message == "Could not purchase item" => new ExceptionItem
                {
                    Headline = "Fehler beim Kauf",
                    Message = Translation("KaufException_Message"),
                    IsReportable = true
                },
                _ when exception.Message == "Connection failure" => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                _ when exception.Message == "Connection abort" => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                _ when exception.Message == "Could not connect to Store" => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_KeineVerbindungMessage"),
                    IsReportable = false
                },
                _ when exception.Message == "Socket closed" => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                _ when exception.Message == "The Internet connection appears to be offline." => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                _ when exception.Message == "Die Email ist bereits registriert!" => new ExceptionItem
                {
                    Headline = "Falsche Eingabe",
                    Message = Translation("EMailException_DoppeltMessage"),
                    IsReportable = false
                },
                _ when exception.Message == "The request timed out." => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                _ when exception.Message == "database or disk is full" => new ExceptionItem
                {
                    Headline = "Speicher voll",
                    Message = Translation("SqlException_DiskFull"),
                    IsReportable = false
                },
                NoFullVersionException => new ExceptionItem
                {
                    Headline = Translation("Exception_NoFullVersion_Headline"),
                    Message = Translation("Exception_NoFullVersion_Message"),
                    IsReportable = false
                },
                NonReportableException => new ExceptionItem
                {
                    Headline = "Fehler",
                    Message = exception.Message,
                    IsReportable = false
                },
                TaskCanceledException => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                WebException => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                SocketException => new ExceptionItem
                {
                    Headline = "Verbindungsfehler",
                    Message = Translation("InternetException_Message"),
                    IsReportable = false
                },
                NoInternetException => new ExceptionItem
                {
                    Headline = Translation("Exception_NoInternet_Headline"),
                    Message = Translation("Exception_NoInternet_Message"),
                    IsReportable = false
                },
                HttpRequestException => new ExceptionItem
                {
                    Headline = "Fehler bei Anfrage an den Büffeln Server",
                    Message = exception.Message,
                    IsReportable = true
                },
                ParsingApiDataException => new ExceptionItem
                {
                    Headline = "Fehler beim verarbeiten von API daten",
                    Message = exception.Message,
                    IsReportable = true
                },
                ObjectParserException => new ExceptionItem
                {
                    Headline = "Fehler beim daten einspielen",
                    Message = Translation("ObjectParserException_Message"),
                    IsReportable = true
                },
                LernplatformApiException => new ExceptionItem
                {
                    Headline = "Fehler vom API Server",
                    Message = exception.Message,
                    IsReportable = false
                },
                InvalidInputException => new ExceptionItem
                {
                    Headline = "Falsche Eingabe",
                    Message = exception.Message,
                    IsReportable = false
                },
                SQLiteException => new ExceptionItem
                {
                    Headline = "Datenbank fehler",
                    Message = exception.Message,
                    IsReportable = true
                },
                ArgumentNullException => new ExceptionItem
                {
                    Headline = "Fehler beim der Verarbeitung",
                    Message = exception.Message,
                    IsReportable = true
                },
                NotImplementedException => new ExceptionItem
                {
                    Headline = "Fehler beim der Verarbeitung",
                    Message = exception.Message,
                    IsReportable = true
                },
                SyncTimeException => new ExceptionItem
                {
                    Headline = "Synchronisationsfehler",
                    Message = Translation("SyncException_Time", null, null, exception.Data["Time"]?.ToString() ?? string.Empty),
                    IsReportable = false
                },
                NoThemaException => new ExceptionItem
                {
                    Headline = Translation("Exception_NoThema_Headline"),
                    Message = Translation("Exception_NoThema_Message"),
                    IsReportable = false,
                    Action = async () =>
                    {
                        // The commands call Invoke without awaiting the result, so any exception
                        // escaping this lambda would not reach their catch blocks; it is swallowed
                        // here instead.
                        try
                        {
                            // Thema and group are cleared before EntdeckenPage becomes the new
                            // root; if clearing fails, the navigation is skipped as well.
                            await Service<IAccountFunc>().UnsetThemaAndGruppenKz();
                            await Navigation.ChangeRootPage<EntdeckenPage, EntdeckenViewModel>();
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                },
                WrongUserTokenException => new ExceptionItem
                {
                    Headline = Translation("Exception_WrongApiToken_Headline"),
                    Message = Translation("Exception_WrongApiToken_Message"),
                    IsReportable = false,
                    Action = async () =>
                    {
                        // The outer try/finally runs the navigation to LoginPage whether or not
                        // logout succeeds, and the inner catch swallows logout errors, so only a
                        // failure in the navigation itself can leave this lambda.
                        try
                        {
                            try
                            {
                                // Logout takes the current Thema, so it has to be fetched first;
                                // if that fetch fails, no logout is attempted, but the login page
                                // still opens.
                                Thema thema = await Service<IAccountFunc>().GetCurrentThema();
                                await Service<IAccountFunc>().Logout(thema, true);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        finally
                        {
                            await Navigation.ChangeRootPage<LoginPage, LoginViewModel>();
                        }
                    }
                },
                WrongDataException => new ExceptionItem
                {
                    Headline = Translation("Exception_WrongData_Headline"),
                    Message = Translation("Exception_WrongData_Message"),
                    IsReportable = true,
                    Action = async () =>
                    {
                        try
                        {
                            try
                            {
                                // Reads the Thema stored in the exception's Data under "Thema";
                                // the as cast gives null when the entry is missing or has another
                                // type, and that null is then passed to both calls below.
                                Thema? thema = exception.Data["Thema"] as Thema;
                                // Settings are reset before logging out; if the reset throws,
                                // logout is skipped but the finally block still navigates to
                                // LoginPage.
                                await Service<ISettingsFunc>().ResetSettings(thema, false, true);
                                await Service<IAccountFunc>().Logout(thema, true);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        finally
                        {
                            await Navigation.ChangeRootPage<LoginPage, LoginViewModel>();
                        }
                    }
                },
                FragekatalogException => new ExceptionItem
                {
                    Headline = Translation("Exception_FragekatalogError_Headline"),
                    Message = Translation("Exception_FragekatalogError_Message"),
                    IsReportable = false,
                    Action = async () =>
                    {
                        // Navigation errors are swallowed for the same reason as in the other
                        // actions: nothing awaits this lambda.
                        try
                        {
                            await Navigation.ChangeRootPage<FragenkatalogAktualisierenPage,
                                FragenkatalogAktualisierenViewModel>();
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                },
                BBCodeConverterException => new ExceptionItem
                {
                    Headline = "Frage fehler",
                    Message = "Fehler beim erstellen der Frage",
                    IsReportable = true
                },
                _ => new ExceptionItem
                {
                    Headline = "Fehler",
                    Message = exception.Message,
                    IsReportable = true
                }
            };

            // Set after the switch so every arm, including the fallback, gets the detail text used
            // by ToggleStackTrace; ErrorInfoVisible is reset so the popup opens on the friendly
            // message.
            ExceptionInfo.ErrorInfo = exception.GetInfoText(true, true, true, true, true);
            ErrorInfoVisible = false;
        }

        // Runs even when no exception was applied, so ErrorText then shows the previous item's
        // message, or an empty string when ExceptionInfo is null.
        ErrorText = ExceptionInfo?.Message ?? string.Empty;

        ButtonLeftText = GetParameterValue<string>("ButtonLeft", out string buttonLeft, true) && buttonLeft != null
            ? buttonLeft
            : "Weiter";
        ButtonRightText = GetParameterValue<string>("ButtonRight", out string buttonRight, true) && buttonRight != null
            ? buttonRight
            : "Fehler senden";

        // The base implementation runs only after all bound properties have been filled.
        return base.ApplyQueryAttributes();
    }

    #endregion ApplyQuery

    /// <summary>
    /// Shows StackTrae to user
    /// </summary>
    [RelayCommand]
    private async Task ToggleStackTrace()
    {
        try
        {
            // Flipping first and then choosing works like this: starting at false, the flag
            // becomes true and ErrorText becomes ErrorInfo; on the next toggle it is false again
            // and the message returns. A null value on either side yields an empty string.
            ErrorInfoVisible = !ErrorInfoVisible;
            ErrorText = (!ErrorInfoVisible ? ExceptionInfo?.Message : ExceptionInfo?.ErrorInfo) ?? string.Empty;
        }
        catch (Exception ex)
        {
            // Errors while toggling are reported through Context rather than escaping the command.
            await Context.ReportException(ex, true);
        }
    }
    /// <summary>
    /// Send Error (Stacktrace) To Server
    /// </summary>
    [RelayCommand]
    private async Task SendError()
    {
        try
        {
            // Reporting comes before the action, because actions such as logout or root-page
            // navigation run right after it.
            if (Error != null) await Context.ReportException(Error, false);

            // Not awaited, so the popup closes while an async action may still be running.
            ExceptionInfo?.Action?.Invoke();

            // Closing differs from Continue only in the flag value passed here: true after
            // sending, false in Continue.
            await ClosePopup(true);
        }
        catch (Exception ex)
        {
            // If reporting, invoking or closing throws, the remaining steps are skipped and the
            // new exception is reported instead.
            await Context.ReportException(ex, true);
        }
    }
    /// <summary>
    /// Closes the Popup
    /// </summary>
    [RelayCommand]
    private async Task Continue()
    {
        try
        {
            // Runs the same follow-up action as SendError but reports nothing, so for example a
            // wrong token still leads to logout and the login page.
            ExceptionInfo?.Action?.Invoke();

            await ClosePopup(false);
        }
        catch (Exception ex)
        {
            await Context.ReportException(ex, true);
        }
    }
}
