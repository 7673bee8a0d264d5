/*
 * View model for a popup that shows rich text in a web view. ApplyQueryAttributes reads the
 * navigation parameters, turns the BBCode body into HTML, and wraps it in a complete page whose
 * CSS colour variables, stylesheet, embedded font and a darkMode script flag follow the current
 * app theme. The finished page is assigned to Html. Messages coming from the page go to
 * ReciveJavascript, and the OK button closes the popup. Every command catches its exceptions and
 * shows them in an ExceptionPopup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views;

public partial class HtmlPopupViewModel : BaseViewModel
{
    /// <summary>
    /// Falls back to "Hinweis" when the Headline parameter is missing or null.
    /// </summary>
    [ObservableProperty]
    public string headline = string.Empty;

    /// <summary>
    /// The toolkit generates the bindable Html property, and the web view binds to it;
    /// ApplyQueryAttributes replaces it as a whole.
    /// </summary>
    [ObservableProperty]
    [property: SuppressMessage("Usage", "MVVMTK0034:Direct field reference to [ObservableProperty]-backed field", Justification = "Not relevant.")]
    public WebViewSource html;

    /// <summary>
    /// False unless the TextToSpeech parameter is present and true.
    /// </summary>
    private bool TextToSpeech;

    public override async Task ApplyQueryAttributes()
    {
        try
        {
            // Read once so that every colour choice and the script flag use the same mode; if
            // Application.Current is null, the comparison is false and light colours are used.
            var darkMode = Application.Current?.RequestedTheme == AppTheme.Dark;

            this.Headline = this.GetParameterValue<string>("Headline", out string headline, true) && headline != null ? headline : "Hinweis";
            this.TextToSpeech = this.GetParameterValue<bool>("TextToSpeech", out bool tts, true) && tts;
            var objId = this.GetParameterValue<string>("ObjId", out string txt, true) && txt != null ? txt : string.Empty;
            // A missing body becomes the literal text "None", which is still passed through the
            // BBCode converter.
            var html = this.GetParameterValue<string>("HTML", out string htmlData, true) && htmlData != null ? htmlData : "None";

            var htmlSource = new HtmlWebViewSource();
            // The :root variables come before the FrageStyle stylesheet so that its var(...)
            // references resolve. In dark mode, text and buttonText swap their colours. The font
            // is inlined as a base64 data URL, so the page loads it without a separate file
            // request.
            htmlSource.Html = "<!DOCTYPE html>" +
                    "<html>" +
                    "<head>" +
                        "<meta charset='UTF-8'>" +
                        "<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>" +
                        "<style>" +
                        ":root {" +
                            "--pageBackground:" + (!darkMode ? Helper.Context.GetHexColor("Background") : Helper.Context.GetHexColor("DMBackground")) + ";" +
                            "--highlightBackground:" + (!darkMode ? Helper.Context.GetHexColor("Background") : Helper.Context.GetHexColor("DMHighlitedBackground")) + ";" +
                            "--textOnColor:" + Helper.Context.GetHexColor("TextColoredBackground") + ";" +
                            "--textGrey:" + Helper.Context.GetHexColor("GreyedOut") + ";" +
                            "--dropBoxSpacer:" + (!darkMode ? Helper.Context.GetHexColor("GreyedOut") : Helper.Context.GetHexColor("DMBackground")) + ";" +
                            "--text:" + (!darkMode ? Helper.Context.GetHexColor("Text") : Helper.Context.GetHexColor("TextColoredBackground")) + ";" +
                            "--buttonText:" + (!darkMode ? Helper.Context.GetHexColor("TextColoredBackground") : Helper.Context.GetHexColor("Text")) + ";" +
                            "--border:" + (!darkMode ? Helper.Context.GetHexColor("GreyedOut") : Helper.Context.GetHexColor("DMHighlitedBackground")) + ";" +
                            "--borderElement:" + Helper.Context.GetHexColor("GreyedOut") + ";" +
                            "--defaultButton:" + Helper.Context.GetHexColor("Button") + ";" +
                            "--correct:" + Helper.Context.GetHexColor("Correct") + ";" +
                            "--incorrect:" + Helper.Context.GetHexColor("Incorrect") + ";" +
                            "--questionUnresolved:" + Helper.Context.GetHexColor("HintButton") + ";" +
                        "}" +
                        "</style>" +
                        "<style>" + await Helper.Context.GetResourceString(ResourcenType.Txt, "FrageStyle") +
                        "@font-face {font-family: TalvoraFont;src: url(data:font/ttf;base64," + Convert.ToBase64String(await Helper.Context.GetResourceByte(ResourcenType.Font, "TalvoraFont")) + ") format('truetype');}" +
                        "body{font-family: TalvoraFont;}" +
                        "</style>" +
                    "</head>" +
                    "<body class='deselect' style='color:var(--text)'>" +
                        "<div data-role='page' id='contentDiv' class='ui-content'>" +
                            await Service<IBbCodeConverter>().ConvertBBCodeToHtml(html, objId) +
                        "</div>" +
                        "<script type='text/javascript'>" +
                        (darkMode ? "var darkMode = true;" : "var darkMode = false;") +
                        "</script>" +
                    "</body>" +
                    "</html>";
            // Setting the property raises a change notification, so the bound web view loads the
            // new page.
            this.Html = htmlSource;
        }
        catch(Exception e)
        {
            // A failure anywhere while building the page leaves Html unchanged and shows the
            // exception instead.
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary <string, object> { { "Exception", e } });
        }
    }

    /// <summary>
    /// The generated ReciveJavascriptCommand takes the whole tuple as its parameter.
    /// </summary>
    [RelayCommand]
    public async Task ReciveJavascript((string Action, string Title, string Text) data)
    {
        try
        {
            // For openLink, Text holds the address to open.
            switch (data.Action)
            {
                case "openLink":
                    // new Uri throws on a relative or malformed string; the catch below handles
                    // that.
                    await Browser.Default.OpenAsync(new Uri(data.Text));
                    break;
                default:
                    // Any unrecognised action ends up in the exception popup through the catch.
                    throw new NotImplementedException("Action "+ data.Action +" was not defined");
            }
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary <string, object> { { "Exception", e } });
        }
    }

    /// <summary>
    /// Generates OkButtonClilckedCommand for the OK button binding.
    /// </summary>
    [RelayCommand]
    public async Task OkButtonClilcked()
    {
        try
        {
            await ClosePopup(true);
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary <string, object> { { "Exception", e } });
        }
    }
}
