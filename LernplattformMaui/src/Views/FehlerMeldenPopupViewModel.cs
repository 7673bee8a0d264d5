/*
 * View model for a popup in which the user reports an error in a question by email. The
 * constructor fills the headline and placeholder from translations, and ApplyQueryAttributes takes
 * the question, topic, debug text and screenshot from the navigation parameters. The Okay command
 * checks the user's message and reads the required application info. It then builds the mail
 * subject and body from the question, topic and device details, attaches the screenshot and debug
 * text when a screenshot exists, opens the mail composer and closes the popup with true. Abbrechen
 * closes it with false, and each method shows any exception in an exception popup.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;

namespace Lernplattform.Maui.Views
{
    public partial class FehlerMeldenPopupViewModel : BaseViewModel
    {
        [ObservableProperty]
        public string headline = string.Empty;
        [ObservableProperty]
        public string message = string.Empty;
        [ObservableProperty]
        public string placeholderText = string.Empty;
        [ObservableProperty]
        public Frage? frage;
        [ObservableProperty]
        public Thema? thema;

        /// <summary>
        /// When set, Okay writes this image and the debug text to files in the cache path and
        /// attaches both to the mail; when null, the mail goes out without attachments.
        /// </summary>
        public byte[]? screenshot;
        public string? debugData;

        public FehlerMeldenPopupViewModel()
        {
            Headline = Lernplattform.Core.Helper.Context.GetTranslation("FehlerMeldenPopup_Title", "BaseTranslation");
            PlaceholderText = Lernplattform.Core.Helper.Context.GetTranslation("FehlerMeldenPopup_PlacehoderText", "BaseTranslation");
        }

        public override async Task ApplyQueryAttributes()
        {
            try
            {
                Frage = GetParameterValue<Frage>("Frage", out Frage? frageParameter, true) ? frageParameter : null;
                Thema = GetParameterValue<Thema>("Thema", out Thema? themaParameter, true) ? themaParameter : null;
                // If GetParameterValue returns false, the debug text becomes an empty string
                // rather than null.
                debugData = GetParameterValue<string>("DebugData", out string? debugDataParameter, true) ? debugDataParameter : string.Empty;
                screenshot = GetParameterValue<byte[]>("Screenshot", out byte[]? screenshotParameter, true) ? screenshotParameter : null;
            }
            catch (Exception ex)
            {
                // A failure while reading parameters is shown to the user instead of being
                // rethrown, so any values already assigned stay as they are.
                await BaseViewModel.Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { { "Exception", ex } });
            }
        }

        [RelayCommand]
        private async Task Okay()
        {
            try
            {
                // Messages that are blank or shorter than three characters are rejected: "ab"
                // fails and "abc" passes. The hint popup is shown, the method returns and the
                // report popup stays open.
                if(string.IsNullOrWhiteSpace(this.Message) || this.Message.Length < 3)
                {
                    await BaseViewModel.Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object?>()
                    {
                        { "Headline", BaseViewModel.Translation("FehlerMeldenPopup_MsgTextZuKurz_Title")},
                        { "Message", BaseViewModel.Translation("FehlerMeldenPopup_MsgTextZuKurz_Text")}
                    });
                    return;
                }

                // Each of the four application info values must be non-empty; a missing one
                // throws, the catch below shows it, and no mail is composed.
                string appName = Lernplattform.Core.Helper.Context.GetApplicationInfo(x => x.Name) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(appName))
                    throw new Exception("No Name is set in ApplicationInfo");

                string version = Lernplattform.Core.Helper.Context.GetApplicationInfo(x => x.Version) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(version))
                    throw new Exception("No Version is set in ApplicationInfo");

                string email = Lernplattform.Core.Helper.Context.GetApplicationInfo(x => x.MandantEmail) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(email))
                    throw new Exception("No MandantEmail is set in ApplicationInfo");

                string cachePath = Lernplattform.Core.Helper.Context.GetApplicationInfo(x => x.CashePath) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(cachePath))
                    throw new Exception("No CashePath is set in ApplicationInfo");

                // The topic's ServiceEmail is the recipient when it is non-null and non-empty;
                // otherwise the mail goes to the configured MandantEmail.
                EmailMessage emailMessage = new EmailMessage
                {
                    To = [Thema?.ServiceEmail is null || Thema.ServiceEmail == string.Empty ? email : Thema.ServiceEmail]
                };
                emailMessage.Subject = $"{appName} - App - Fehler bei einer Frage - {Thema?.Bezeichnung}";
                string greeting = BaseViewModel.Translation("FehlerMelden_Greeting");
                // Without a question, nr is null and the interpolation below prints nothing in its
                // place.
                string nr = this.Frage?.Nr.ToString()!;
                // The organisation id is added in parentheses only when present, for example "
                // (A12)"; otherwise nothing is appended.
                string org_id = !string.IsNullOrEmpty(this.Frage?.Org_id) ? $" ({this.Frage?.Org_id})" : string.Empty;
                // The question text is stored as BB code and converted to plain text so it reads
                // cleanly in the mail body.
                string fragentext = await BaseViewModel.Service<IBbCodeConverter>()!.ConvertBBCodeToText(Frage?.Fragentext);
                // The body holds the greeting, the question number and text, the exam name, the
                // user's message, a line of device details, and the topic's last database update
                // with the app version.
                emailMessage.Body = $"{greeting}{Environment.NewLine}{Environment.NewLine}die Frage Nr.{nr}{org_id}{Environment.NewLine}{fragentext}{Environment.NewLine}" +
                          $"aus der Prüfung '{Thema?.Bezeichnung}' enthält einen Fehler.{Environment.NewLine}{Environment.NewLine}" +
                          $"{this.Message}{Environment.NewLine}{Environment.NewLine}" +
                          $"{DeviceInfo.Current.Manufacturer},{DeviceInfo.Current.VersionString},({DeviceInfo.Current.Model}),{DeviceInfo.Current.Platform.ToString()},{DeviceInfo.Current.Idiom.ToString()},{Environment.NewLine}" +
                          $"DB zuletzt aktualisiert am {Thema?.LastUpdate} Version {version}";

                // On devices without mail compose support, a warning popup is shown instead and
                // the report popup stays open.
                if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
                {
                    if(screenshot != null)
                    {
                        // The file name includes the current time to the second. The file is
                        // written to the cache path because EmailAttachment takes a file path, not
                        // bytes.
                        string screenshotFileName = string.Format("screenshot-{0}.png", DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss"));
                        string screenshotPath =  Path.Combine(cachePath, screenshotFileName);

                        await File.WriteAllBytesAsync(screenshotPath, screenshot);

                        string debugFileName = string.Format("debug-{0}.txt", DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss"));
                        string debugPath =  Path.Combine(cachePath, debugFileName);

                        // The debug file is created only together with a screenshot, even when the
                        // debug text is empty.
                        await File.WriteAllTextAsync(debugPath, this.debugData);

                        // Uses the message's existing attachment list, or creates one and assigns
                        // it to the message, so both additions below end up on the mail.
                        List<EmailAttachment> attachments = emailMessage.Attachments ?? (emailMessage.Attachments = []);

                        attachments.Add(new EmailAttachment(screenshotPath) { ContentType = "image/png", FileName = screenshotFileName });
                        attachments.Add(new EmailAttachment(debugPath) { ContentType = "text/plain", FileName = debugFileName });
                    }

                    await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(emailMessage);
                    // Closes with true only after ComposeAsync has finished.
                    await this.ClosePopup(true);
                }
                else
                {
                    await BaseViewModel.Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object?>()
                    {
                        { "Headline", BaseViewModel.Translation("FehlerMeldenPopup_Warnung")},
                        { "Message", BaseViewModel.Translation("FehlerMeldenPopup_MsgNoMailaccount")}
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, the file writes or the composer all end here and are
                // shown in the exception popup.
                await BaseViewModel.Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { { "Exception", ex } });
            }
        }

        [RelayCommand]
        private async Task Abbrechen()
        {
            try
            {
                // Closes with false so the caller can tell a cancel apart from a sent report.
                await this.ClosePopup(false);
            }
            catch (Exception ex)
            {
                await BaseViewModel.Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>() { { "Exception", ex } });
            }
        }
    }
}
