/*
 * Runs a question-learning page whose content is drawn inside a WebView. On first appearance it
 * loads the current thema, the learning system passed as a navigation parameter and that system's
 * question list, then gives the web view a base HTML page. Once the page reports it has loaded,
 * question HTML is injected through the ExecJavascript command. Actions raised inside the page
 * come back through ReciveJavascript, which hands them to the navigation, answer-saving,
 * resolving, speech, video and popup handlers. The learning algorithm object holds the current
 * question and the history, and most handlers throw while it is still null, so OnFirstAppearing
 * has to run first. Exam mode adds an end timer and a countdown, and routes back navigation
 * through PruefungBeenden; an optional voice assistant reads each question aloud, listens for a
 * command and then moves to the next question.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

using Lernplattform.Logic;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Maui.Services;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using SQLite;
using Plugin.InAppBilling;

namespace Lernplattform.Maui.Views;

public partial class FrageViewModel : BaseViewModel
{
    [ObservableProperty] string headline = string.Empty;

    /// <summary>
    /// Only read in this class; every call goes through ?., so while no command is assigned the
    /// script calls are skipped without error.
    /// </summary>
    [ObservableProperty] RelayCommand<string>? execJavascript;
    [ObservableProperty] WebViewSource? webViewSource;
    /// <summary>
    /// Used only by ResolveEvent to capture the page's current HTML into debugData, which
    /// FehlerMelden later attaches to an error report.
    /// </summary>
    [ObservableProperty] Func<Task<string>>? getHtml;


    /// <summary>
    /// Bound to the learning-bar setting; when it is false, SettingShowLernleiste leaves NeueFragen
    /// and FragenGelernt unset and UpdateProgressView does not refresh them.
    /// </summary>
    [ObservableProperty] bool showProgressBar;
    [ObservableProperty] string neueFragen = string.Empty;
    /// <summary>
    /// Percentage from 0 to 100, derived from the sum of question scores in SettingShowLernleiste
    /// and UpdateProgressView.
    /// </summary>
    [ObservableProperty] int progress;
    [ObservableProperty] string fragenGelernt = string.Empty;
    /// <summary>
    /// Any change to this value is pushed to the page through FrageViewModel_PropertyChanged and
    /// setDeviceHeight.
    /// </summary>
    [ObservableProperty] double webViewHeight;

    [ObservableProperty] bool showTimer;
    [ObservableProperty] bool showFrageCount;
    /// <summary>
    /// Exam progress percentages: ProgressFrage counts questions, ProgressTime counts elapsed
    /// minutes; both are written by InitPruefungTimer and its refresh timer.
    /// </summary>
    [ObservableProperty] float progressFrage;
    [ObservableProperty] string descriptionProgressFrage = string.Empty;
    [ObservableProperty] float progressTime;
    [ObservableProperty] string descriptionProgressTime = string.Empty;
    /// <summary>
    /// Set to true only when exam mode starts in InitPruefungTimer.
    /// </summary>
    [ObservableProperty] bool isCancle;

    /// <summary>
    /// Set to a 30-unit bottom margin by SetIPhoneSoftwareButtonMargin on larger phones, otherwise
    /// left at zero.
    /// </summary>
    [ObservableProperty]
    Microsoft.Maui.Thickness iPhoneNotchMargin = new Microsoft.Maui.Thickness(0);

    protected Thema? CurrentThema;
    /// <summary>
    /// Lernsystem comes from the navigation parameter; LernenAlgo is created from it and holds the
    /// question list, the current question and the history.
    /// </summary>
    protected ILernsystemFunc? Lernsystem;
    protected ILernenAlgo? LernenAlgo;

    /// <summary>
    /// A cancelled source cannot be reset, so TriggerTextToSpeech and StartListeningToVoiceCommands
    /// replace these with new instances instead of reusing them.
    /// </summary>
    protected CancellationTokenSource TextToSpeechCancle = new CancellationTokenSource();
    protected CancellationTokenSource VoiceAssistantCancle = new CancellationTokenSource();

    /// <summary>
    /// UTC start of the exam; the exam refresh timer measures both the remaining time and the
    /// elapsed percentage from it.
    /// </summary>
    protected DateTime StartDate;
    protected System.Threading.Timer? PruefungEndTimer;
    protected System.Threading.Timer? TimeRefresh;

    /// <summary>
    /// Makes sure the "all answered" prompt in SaveUserInputEvent appears at most once; reset in
    /// OnFirstAppearing and also set by PruefungBeenden.
    /// </summary>
    protected bool PruefungFinishMsgShown;
    /// <summary>
    /// Highest progress reached so far; UpdateProgressView shows the 50 and 100 percent popups only
    /// when Progress rises above it.
    /// </summary>
    protected int LastScore;

    public FrageViewModel() : base()
    {
        // Sends the height to the page again whenever the display info changes, for example on
        // rotation; the returned task is not awaited.
        DeviceDisplay.MainDisplayInfoChanged += (sender, arg) =>
        {
            SetWebViewHeight();
        };
    }

    public override async Task OnFirstAppearing()
    {
        try
        {
            #region Data preparation
            // A missing current thema throws here, and the catch at the end of this method shows
            // it in the exception popup.
            Thema? thema = await Service<IAccountFunc>().GetCurrentThema()
                 ?? throw new NoThemaException("No current thema set", null);

            CurrentThema = thema;

            string headline;
            // Falls back to "Fragen" when the parameter is missing or blank.
            Headline = GetParameterValue("Headline", out headline!) && !string.IsNullOrWhiteSpace(headline) ? headline : "Fragen";

            ILernsystemFunc lernsystem;
            if (!GetParameterValue("ILernsystemFunc", out lernsystem!) || lernsystem == null)
                throw new ArgumentException("No ILernsystemFunc parameter found");

            Lernsystem = lernsystem;
            PruefungFinishMsgShown = false;

            LernenAlgo = Lernsystem.CreateLernalgorythmus();

            var frageliste = LernenAlgo.GetFragenListe();
            // An empty list is reported in one of two ways: if the whole catalogue is empty the
            // exception carries the total count, otherwise it carries the selected count, which is
            // 0 in both cases.
            if (frageliste.Count == 0)
            {
                List<Frage> allefragen = await Service<IFrageAccess>().GetAllFragen();
                if (allefragen.Count == 0)
                    throw new FragekatalogException(allefragen.Count, "All question count", null);
                else
                    throw new FragekatalogException(frageliste.Count, "Selected question count", null);
            }

            var fragenAccess = Service<IFragelernenFunc>();
            // Display density is read on the UI thread through the dispatcher; without a view or
            // dispatcher, SetContext is skipped and the HTML is built without that context.
            var dispatcher = View?.GetDispatcher();
            if (dispatcher != null)
            {
                var deviceSize = await dispatcher.DispatchAsync(() => DeviceDisplay.MainDisplayInfo.Density);
                fragenAccess.SetContext(Lernsystem.Lernalgorithmus, deviceSize, Application.Current?.RequestedTheme == AppTheme.Dark);
            }

            // Only the empty base page is set here; the first question is injected in
            // WebViewFinishLoading after the page has finished loading.
            var baseHtml = new HtmlWebViewSource() { Html = await fragenAccess.GetBaseHtml() };
            WebViewSource = baseHtml;
            #endregion
            // Training modes get the learning bar and the optional timer; SelbsttestPruefung also
            // gets the nav-bar icon that OnRightNavigationButtonPressed acts on; Pruefung sets up
            // only the exam timers; algorithm values not listed here get no bar or timer setup.
            switch (Lernsystem.Lernalgorithmus)
            {
                case Lernalgorithmus.Talvora:
                case Lernalgorithmus.Schnell:
                case Lernalgorithmus.Reihenfolge:
                case Lernalgorithmus.LernenDurchKarteikarten:
                    await SettingShowLernleiste(frageliste);
                    await SettingShowTimer();
                    break;

                case Lernalgorithmus.LernenDurchMultipleChoice:
                    await SettingShowLernleiste(frageliste);
                    await SettingShowTimer();
                    break;

                case Lernalgorithmus.SelbsttestPruefung:
                    await SettingShowLernleiste(frageliste);
                    await SettingShowTimer();
                    RightNavBarIcon = MauiImage("fragen_liste.png");
                    break;

                case Lernalgorithmus.Pruefung:
                    await InitPruefungTimer(frageliste);
                    break;
            }
        }
        catch (Exception e)
        {
            // Any failure during setup is shown in a popup, and the page keeps whatever state was
            // set before the failure.
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    /// <summary>
    /// Reads the learning-bar setting without a thema and, when enabled, fills the new and repeat
    /// counts and the starting progress.
    /// </summary>
    private async Task SettingShowLernleiste(List<(Frage frage, FrageScore Score)> frageListe)
    {
        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        ShowProgressBar = await Service<ISettingsFunc>().GetSetting<bool>(x => x.LernleisteAnzeigen, null);
        if (!ShowProgressBar) return;

        NeueFragen = LernenAlgo.GetAnzahlNeueFragen().ToString();
        FragenGelernt = LernenAlgo.GetAnzahlZuWiederholendenFragen().ToString();

        var anzahl = frageListe.Count;
        var sum = frageListe.Sum(x => x.Score.Score);
        // Example: 4 questions whose scores sum to 2 give (100.0 / 4) * 2 = 50; an empty list or a
        // zero sum gives 0. LastScore starts at the same value, so only later increases trigger
        // popups.
        var average = anzahl != 0 && sum != 0 ? Convert.ToInt32((100.0 / anzahl) * sum) : 0;
        Progress = LastScore = average;
    }

    private async Task SettingShowTimer()
    {
        // The timer setting is read per thema; when it is off, no timer is created and ShowTimer
        // stays false.
        if (!await Service<ISettingsFunc>().GetSetting<bool>(x => x.ShowTimer, CurrentThema)) return;

        var startDate = DateTime.UtcNow;
        ShowTimer = true;

        // Fires immediately and then every 1000 ms on a thread-pool thread. The custom hh:mm:ss
        // format prints no sign, so the text shows how much time has passed since startDate.
        TimeRefresh = new Timer(x =>
        {
            var duration = startDate - DateTime.UtcNow;
            DescriptionProgressTime = duration.ToString(@"hh\:mm\:ss");
        }, null, 0, 1000);
    }

    /// <summary>
    /// Sets the exam flags, the timers and the initial question count; the exam duration in minutes
    /// comes from IPruefungFunc for the current thema.
    /// </summary>
    private async Task InitPruefungTimer(List<(Frage frage, FrageScore Score)> frageListe)
    {
        if (CurrentThema == null)
            throw new NoThemaException();
        if (LernenAlgo == null)
            throw new Exception("Kein frage algorithmus");

        StartDate = DateTime.UtcNow;
        IsCancle = true;
        ShowFrageCount = true;
        ShowTimer = true;


        #region Prüfungsdauer
        int minutes = await Service<IPruefungFunc>().GetPruefungsdauer(CurrentThema);

        // This is a one-shot timer: a period of -1 disables repeating. It fires once, after the
        // exam duration in milliseconds, and offers to end the exam as timed out. It fires on a
        // thread-pool thread and hands the prompt to the UI thread.
        PruefungEndTimer = new Timer(x =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await PruefungBeenden(true);
                }
                catch (Exception e)
                {
                    await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
                    {
                        { "Exception", e }
                    });
                }
            });
        }, null, minutes * 60000, -1);

        // Refreshes every 500 ms on a thread-pool thread; returning early at 0 minutes avoids
        // dividing by zero in the percentage.
        TimeRefresh = new Timer(x =>
        {
            if (minutes == 0) return;

            // Example: minutes = 30 and 12 minutes elapsed gives 30:00 minus 12:00 = "00:18:00"
            // remaining, and ProgressTime = (100 / 30) * 12 = 40.
            var remainigDuration = new TimeSpan(0, minutes, 0).Add(StartDate - DateTime.UtcNow);
            ProgressTime = (float)((100.0 / minutes) * (DateTime.UtcNow - StartDate).TotalMinutes);
            DescriptionProgressTime = remainigDuration.ToString(@"hh\:mm\:ss");
        }, null, 0, 500);
        #endregion

        #region Pruefungsfortschritt
        var anzahl = frageListe.Count;
        // Counts distinct question ids in the history, so a question visited twice counts once.
        // Example: 5 distinct of 20 gives 25 and "5 von 20". SaveUserInputEvent later recounts
        // only the entries that have input.
        var gelernteFragen = LernenAlgo.GetFrageHistory().DistinctBy(x => x.Frage.obj_id).Count();
        ProgressFrage = anzahl != 0 ? (100f / anzahl) * gelernteFragen : 0;
        DescriptionProgressFrage = gelernteFragen.ToString() + " von " + anzahl.ToString();
        #endregion
    }

    /// <summary>
    /// When a list page returns with a GoToFrage id, the algorithm jumps to that question and the
    /// page shows it; without the parameter nothing changes.
    /// </summary>
    public override async Task OnReappearing()
    {
        try
        {
            string goto_GID;
            if (GetParameterValue("GoToFrage", out goto_GID!) && !string.IsNullOrWhiteSpace(goto_GID))
            {
                if (LernenAlgo == null)
                    throw new Exception("Kein frage algorithmus");

                var frageState = await LernenAlgo.GoToFrage(goto_GID);
                await SetFrage(frageState);
            }
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    /// <summary>
    /// Stops speech and listening when leaving the page; the timers are disposed only in the back
    /// and exam-end paths.
    /// </summary>
    public override async Task OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        try
        {
            TextToSpeechCancle?.Cancel();
            VoiceAssistantCancle?.Cancel();
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    /// <summary>
    /// Bei Selbsttest-Prüfung: Man gelangt zur Prüfungsfrageliste.
    /// </summary>
    public override async Task OnRightNavigationButtonPressed()
    {
        try
        {
            // Only SelbsttestPruefung opens the exam question list from the right nav-bar button;
            // other modes ignore the press.
            if (Lernsystem?.Lernalgorithmus == Lernalgorithmus.SelbsttestPruefung)
            {
                await Navigation.GoTo<FrageListePruefungPage, FrageListePruefungViewModel>(true, new Dictionary<string, object?>()
                {
                    { "ILernenAlgo", LernenAlgo }
                });
            }
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    [RelayCommand]
    public async Task GoToFrageuebersicht()
    {
        try
        {
            if (LernenAlgo == null)
                throw new Exception("Kein frage algorithmus");

            #region Examine / Selftest
            // Exam and flashcard self-test modes open the exam list, which gets the algorithm
            // itself; all other modes open the plain list with a snapshot of the current question
            // list.
            if (Lernsystem?.Lernalgorithmus == Lernalgorithmus.Pruefung ||
                Lernsystem?.Lernalgorithmus == Lernalgorithmus.SelbsttestKarteikarten)
            {
                await Navigation.GoTo<FrageListePruefungPage, FrageListePruefungViewModel>(true, new Dictionary<string, object?>()
                {
                    { "ILernenAlgo", LernenAlgo }
                });
            }
            #endregion
            #region Training
            else
            {
                await Navigation.GoTo<FrageListePage, FrageListeViewModel>(true, new Dictionary<string, object?>()
                {
                    { "Headline", Translation("FrageListePage_FragenHeadline") },
                    { "List", LernenAlgo.GetFragenListe() }
                });
            }
            #endregion
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    [RelayCommand]
    public async Task WebViewFinishLoading(string? webViewSource)
    {
        try
        {
            // Removing the handler before adding it keeps a single subscription even if the page
            // reports loading more than once.
            PropertyChanged -= FrageViewModel_PropertyChanged;
            PropertyChanged += FrageViewModel_PropertyChanged;

            #region Frage laden
            string goTo_GID;
            // The return value is ignored; a missing parameter leaves goTo_GID empty, so the next
            // question is loaded instead.
            GetParameterValue("GoToFrage", out goTo_GID!);
            if (string.IsNullOrWhiteSpace(goTo_GID)) await SetNextFrage();
            else
            {
                if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

                var frageState = await LernenAlgo.GoToFrage(goTo_GID);
                await SetFrage(frageState);
            }
            #endregion

            #region IPhone Hack notch
            // Gives the view 50 ms before the height is sent to the page; SetWebViewHeight is not
            // awaited.
            await Task.Delay(50);

            SetWebViewHeight();
            #endregion
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    [RelayCommand]
    public async Task ShowNeueFragenPopup()
    {
        try
        {
            // The current NeueFragen count is passed into the translated message text.
            await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
            {
                { "Headline", Translation("FragePage_NewQuestionsHeadline") },
                { "Message", Translation("FragePage_NewQuestionsMessage", null, null, NeueFragen) }
            });
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    [RelayCommand]
    public async Task ShowWiederholungFragenPopup()
    {
        try
        {
            // The current FragenGelernt count is passed into the translated message text.
            await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
            {
                { "Headline", Translation("FragePage_RepeatQuestionsHeadline") },
                { "Message", Translation("FragePage_RepeatQuestionsMessage", null, null, FragenGelernt) }
            });
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    /// <summary>
    /// Runs for every property change but only reacts to WebViewHeight.
    /// </summary>
    private void FrageViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WebViewHeight))
        {
            SetWebViewHeight();
        }
    }

    /// <summary>
    /// The page sends a tuple of action type, question id and free-form content; the meaning of
    /// content depends on the action.
    /// </summary>
    [RelayCommand]
    public async Task ReciveJavascript((string type,string objId,string content) data)
    {
        try
        {
            if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

            #region GoTo Frage
            var currentFrage = LernenAlgo.GetCurrentFrage();

            // Frageid stimmt nicht überein
            if (currentFrage.Frage.obj_id != data.objId)
            {
                currentFrage = await LernenAlgo.GoToFrage(data.objId);
            }
            #endregion

            var type = data.type;
            switch (type)
            {
                case "nextFrageAction":
                    #region NextFrage
                    // Saving the input before moving keeps an answer that was typed but not
                    // resolved.
                    await SaveUserInputEvent(data, currentFrage);
                    await SetNextFrage();
                
                    break;
                #endregion
                case "previousFrageAction":
                    #region PreviousFrage
                    await SaveUserInputEvent(data, currentFrage);
                    await SetPreviousFrage();
                    break;
                #endregion
                case "fehlerMeldenAction":
                    await FehlerMelden(currentFrage, data);
                    break;
                case "fragenuebersichtAction":
                    #region Fragenuebersicht
                    await GoToFrageuebersicht();
                    break;
                #endregion

                case "frageMerkenAction":
                    #region FrageMerken
                    // The new remembered state is returned by the data access and copied into the
                    // current state.
                    currentFrage.IsFrageGemerkt = await Service<IFrageAccess>().ToggleFrageMerken(currentFrage.Frage);

                    break;
                #endregion

                case "frageMarkierenAction":
                    #region FrageMarkieren

                    currentFrage.IsFrageMarkiert = LernenAlgo.ToggleFrageMarkieren(currentFrage);
                    break;
                #endregion

                case "saveUserInputAction":
                    #region SaveUserInput
                    await SaveUserInputEvent(data, currentFrage);
                    break;
                #endregion
                case "resolveAction":
                    #region resolveAction
                    await ResolveEvent(data, currentFrage);
    
                    break;
                #endregion
                case "textToSpeechAction":
                    await TriggerTextToSpeech(data);
                    break;
                case "showCalculator":
                    #region showCalculator
                    await Navigation.ShowPopupAsync<TaschenrechnerPopup, TaschenrechnerPopupViewModel>();
                    break;
                #endregion
                // The content is "id|loop", which PlayVideo splits into the target div and the
                // loop flag.
                case "playVideoAction":
                    await PlayVideo(data);
                    break;

                case "showPictureAction":
                    #region showPictureAction
                    await Navigation.ShowPopupAsync<ImagePopup, ImagePopupViewModel>(new()
                    {
                        { "Headline", Translation("ImagePopup_Headline") },
                        { "BildId", data.content },
                        { "ButtonText", Translation("ImagePopup_Close") }
                    });

                    break;
                #endregion

                case "showHinweis":
                    // The HTML popup shows the question's Hinweis text under a fixed "Hinweis"
                    // headline.
                    await Navigation.ShowPopupAsync<HtmlPopup, HtmlPopupViewModel>(new()
                    {
                        { "Headline", "Hinweis" },
                        { "ObjId", data.objId },
                        { "HTML", currentFrage.Frage.Hinweis }
                    });

                    break;

                case "openLink":
                    // The content must be an absolute URI; new Uri throws otherwise, and the catch
                    // below shows that in the exception popup.
                    await Browser.Default.OpenAsync(new Uri(data.content));
                    break;

                default:
                    // Unknown action types throw, so they end up in the exception popup instead of
                    // being ignored.
                    throw new NotImplementedException($"Action {data.type} was not defined");
            }
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
            {
                { "Exception", e }
            });
        }
    }

    [RelayCommand]
    public async Task HttpError(int httpError)
    {
        // Reports a load error code from the web view as an exception popup.
        await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>()
        {
            { "Exception", new Exception("Frage error " + httpError) }
        });
    }

    protected async Task SetWebViewHeight()
    {
        // InvariantCulture keeps a dot as the decimal separator, for example "812.5"; a German
        // culture would write "812,5", which the script would read as two arguments.
        ExecJavascript?.Execute("setDeviceHeight(" + WebViewHeight.ToString(CultureInfo.InvariantCulture) + ")");

        // Lets the method be awaited; most callers in this class start it without awaiting.
        await Task.Delay(0);
    }

    /// <summary>
    /// Gives larger phones a bottom margin; it reports an exception and returns when no dispatcher
    /// is available.
    /// </summary>
    protected async Task SetIPhoneSoftwareButtonMargin()
    {
        var dispatcher = View?.GetDispatcher();
        if (dispatcher == null) {
            await Lernplattform.Core.Helper.Context.ReportException(new Exception("dispatcher is null"));
            return;
        }

        await dispatcher.DispatchAsync(new Action(() =>
        {
            
#pragma warning disable CA1416 // Validate platform compatibility
            string deviceModel = DeviceInfo.Current.Model;
            if (deviceModel == "iPhone14,6" || deviceModel == "iPhone12,8") return; // iPhone SE
            
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                // A phone whose display width or height is over 736 gets the 30-unit bottom
                // margin; smaller phones keep zero.
                if (DeviceDisplay.Current.MainDisplayInfo.Width > 736 ||
                    DeviceDisplay.Current.MainDisplayInfo.Height > 736)
                {
                    IPhoneNotchMargin = new Microsoft.Maui.Thickness(0, 0, 0, 30);
                }
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }));
    }

    private async Task SetNextFrage()
    {
        if (LernenAlgo == null)
            throw new Exception("Kein frage algorithmus");

        // Cancelling first stops the reading of the previous question before the next one loads.
        TextToSpeechCancle?.Cancel();
        var nextFrage = await LernenAlgo.GetNextFrage();
        await SetFrage(nextFrage);

        // Voice assistant active
        if (await Service<ISettingsFunc>().GetSetting<bool>(x => x.VoiceAssistant, CurrentThema))
        {
            StartListeningToVoiceCommands(nextFrage);
        }
    }

    private async Task SetPreviousFrage()
    {
        if (LernenAlgo == null)
            throw new Exception("Kein frage algorithmus");

        TextToSpeechCancle?.Cancel();

        // Unlike GetNextFrage, the algorithm returns the previous question synchronously.
        var frage = LernenAlgo.GetPreviousFrage();
        await SetFrage(frage);

        // Voice assistant active
        if (await Service<ISettingsFunc>().GetSetting<bool>(x => x.VoiceAssistant, CurrentThema))
        {
            StartListeningToVoiceCommands(frage);
        }
    }

    /// <summary>
    /// Starts a fire-and-forget loop on the UI dispatcher: read the question, listen, check and
    /// save the answer, speak the result, then load the next question, which starts listening again
    /// while the setting is on. Errors are reported, not shown, and without a dispatcher nothing
    /// happens.
    /// </summary>
    private void StartListeningToVoiceCommands(FrageState frageState)
    {
        var dispatcher = View?.GetDispatcher();
        if (dispatcher == null)
            return;

        dispatcher.DispatchAsync(async () =>
        {
            try
            {
                // Cancle all speak and listen methods
                VoiceAssistantCancle?.Cancel();
                // A new source per question lets the next question's read and listen be cancelled
                // on their own.
                VoiceAssistantCancle = new CancellationTokenSource();

                var frageAlgo = Service<IFragelernenFunc>().GetFragetypAlgo(frageState.Frage.Fragentyp);

                // Speech Question
                await frageAlgo.ReadQuestion(frageState, VoiceAssistantCancle.Token);

                // Wait for voice command
                await Service<ISpeechToTextFunc>().StartListen(ReciveVoiceCommand, VoiceAssistantCancle);
                
                if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

                // Runs after StartListen returns; the state the voice input was written into is
                // then checked and saved like a tapped answer.
                frageAlgo.CheckAnswer(frageState);
                await LernenAlgo.SaveFrageAnswer(frageState.Frage, frageState.IsCorrect);

                // Set results
                await frageAlgo.VoiceResolveAnswer(frageState);

                // Next Frage
                await SetNextFrage().ConfigureAwait(false);
                // Because of ConfigureAwait(false) above, this call may continue off the UI
                // thread.
                await UpdateProgressView();
            }
            catch (Exception e)
            {
                await Lernplattform.Core.Helper.Context.ReportException(e);
                return;
            }
        });
    }

    /// <summary>
    /// Callback for StartListen. Recognised text is matched by German substrings in a fixed order:
    /// repeat or read aloud first, then next, then previous. For example "bitte nächste frage"
    /// moves forward. Any other text goes to the question type's ProcessVoiceInput, whose result is
    /// handed back to StartListen.
    /// </summary>
    private async Task<bool> ReciveVoiceCommand(string arg)
    {
        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        FrageState frageState = LernenAlgo.GetCurrentFrage();
        IFragetypAlgo frageAlgo = Service<IFragelernenFunc>().GetFragetypAlgo(frageState.Frage.Fragentyp);

        if (arg.Contains("wiederholen") || arg.Contains("vorlesen"))
        {
            await frageAlgo.ReadQuestion(frageState, VoiceAssistantCancle.Token);
            return false;
        }
            
        if (arg.Contains("nächste"))
        {
            // Cancelling the current source ends the running listen before a new question starts
            // its own.
            VoiceAssistantCancle?.Cancel();
            await SetNextFrage();
            return false;
        }

        if (arg.Contains("vorherige"))
        {
            VoiceAssistantCancle?.Cancel();
            await SetPreviousFrage();
            return false;
        }

        return frageAlgo.ProcessVoiceInput(arg, frageState, VoiceAssistantCancle.Token);
    }

    /// <summary>
    /// Renders a question state into the page's #frage element through changeDivContent and then
    /// sends the height again.
    /// </summary>
    private async Task SetFrage(FrageState frageState)
    {
        var frageAlgo = Service<IFragelernenFunc>().GetFragetypAlgo(frageState.Frage.Fragentyp);

        string html = await frageAlgo.GetFrageHtml(frageState) ?? string.Empty;
        // Escape \, ', " and line breaks for the js string
        html = html.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");

        ExecJavascript?.Execute($"changeDivContent(\"{"#frage"}\", \"{html}\");");

        SetWebViewHeight();
    }

    /// <summary>
    /// Takes a screenshot where supported and opens the error-report popup with the question, the
    /// thema, the screenshot and the last debugData.
    /// </summary>
    private async Task FehlerMelden(FrageState currentFrage, (string type, string objId, string content) data)
    {
        #region Screenshot
        // The numbered "X" entries record how far the capture got, so a report shows the step that
        // failed.
        var debug = new Dictionary<string, object?>() { 
            { "currentFrage", currentFrage },
            { "data", data },
            { "Thema", (CurrentThema == null) } };

        byte[]? screenshotData = null;
        try { 
            if (Screenshot.Default.IsCaptureSupported)
            {
                debug.Add("1", "X");
                var screen = await Screenshot.Default.CaptureAsync();

                debug.Add("2", "X");
                var stream = new MemoryStream();

                debug.Add("3", "X");
                await screen.CopyToAsync(stream);

                debug.Add("4", "X");
                screenshotData = stream.ToArray();

                debug.Add("screenshotData", screenshotData == null);
                debug.Add("5", "X");
            }
        } catch (Exception e)
        {
            // Workaround da NullRef Exception
            await Lernplattform.Core.Helper.Context.ReportException(new InfoException(debug, "NullRef Inspection", e));
        }
        #endregion

        await Navigation.ShowPopupAsync<FehlerMeldenPopup, FehlerMeldenPopupViewModel>(new Dictionary<string, object?>()
        {
            { "Frage", currentFrage.Frage },
            { "Thema", CurrentThema },
            { "Screenshot", screenshotData },
            { "DebugData", debugData }
        });
    }

    /// <summary>
    /// Set by ResolveEvent to "objId-&gt;content&gt;&gt;html"; stays empty until an answer has been
    /// resolved.
    /// </summary>
    string debugData = string.Empty;

    /// <summary>
    /// Stores the page's input on the current question. Flashcard self-test and already answered
    /// questions are left unchanged, and in exam mode it also updates the count and may offer to
    /// finish.
    /// </summary>
    private async Task SaveUserInputEvent((string type, string objId,string content) data, FrageState currentFrage)
    {
        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        if (LernenAlgo.Lernalgorithmus != Lernalgorithmus.SelbsttestKarteikarten && !currentFrage.IsAnswered)
        {
            Service<IFragelernenFunc>().GetFragetypAlgo(currentFrage.Frage.Fragentyp).SetUserInput(currentFrage, data.content);

            #region FrageCount
            if (ShowFrageCount)
            {
                var fragenAnzahl = LernenAlgo.GetFragenListe().Count;
                // Counts distinct questions whose input is not blank. Example: 10 of 40 gives
                // (100f / 40) * 10 = 25 and "10 von 40".
                var gelernteFragen = LernenAlgo.GetFrageHistory().DistinctBy(x => x.Frage.obj_id).Where(x=>!string.IsNullOrWhiteSpace(x.UserInput)).Count();

                ProgressFrage = (100f / fragenAnzahl) * gelernteFragen;
                DescriptionProgressFrage = gelernteFragen.ToString() + " von " + fragenAnzahl.ToString();
            }
            #endregion

            #region Examine pop up "Are you sure?"
            // Prüfung Fertig
            if (LernenAlgo.Lernalgorithmus == Lernalgorithmus.Pruefung)
            {
                var frageHistory = LernenAlgo.GetFrageHistory();

                // All questions answered
                if (frageHistory.Count == LernenAlgo.GetFragenListe().Count &&
                    !frageHistory.Any(x => !x.HasUserInput) &&
                    !PruefungFinishMsgShown)
                {
                    var result = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object?>()
                    {
                        { "Headline", Translation("PruefungBeenden") },
                        { "Message", Translation("MsgPruefungBeenden_100") },
                        { "TwoButton", true }
                    });
                    // The flag is set whatever the answer, so declining means this path never asks
                    // again.
                    PruefungFinishMsgShown = true;

                    if (result is bool yes && yes == true)
                    {
                        if (CurrentThema == null) throw new NoThemaException();

                        await Service<IPruefungFunc>().PruefungAuswerten(CurrentThema, LernenAlgo);

                        TimeRefresh?.Dispose();
                        PruefungEndTimer?.Dispose();

                        // Calling the base implementation skips this class's override, so the exam
                        // prompt in PruefungBeenden is not shown a second time.
                        await base.BaseBackAction(true);
                    }
                }
            }
            #endregion
        }
        
    }

    /// <summary>
    /// Checks the answer from content, saves the result, renders the question again in its resolved
    /// state, refreshes progress and vibrates on a wrong answer.
    /// </summary>
    private async Task ResolveEvent((string type, string objId, string content) data, FrageState currentFrage)
    {
        try
        {
            if (GetHtml != null)
            {
                var result = await GetHtml.Invoke();
                debugData = data.objId + "->" + data.content + ">>" + result;
            }
        } catch { }

        TextToSpeechCancle?.Cancel();

        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        Service<IFragelernenFunc>().GetFragetypAlgo(currentFrage.Frage.Fragentyp).CheckAnswer(currentFrage, data.content);

        await LernenAlgo.SaveFrageAnswer(currentFrage.Frage, currentFrage.IsCorrect);
        await SetFrage(currentFrage);
        await UpdateProgressView();

        // Falsch
        if (!currentFrage.IsCorrect)
        {
            if (CurrentThema == null) throw new NoThemaException();

            Service<IVibrationFunc>().TriggerVibration(CurrentThema);
        }
    }

    /// <summary>
    /// Uses the same score formula as SettingShowLernleiste but updates Progress even when the bar
    /// is hidden.
    /// </summary>
    private async Task UpdateProgressView()
    {
        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        var anzahl = LernenAlgo.GetFragenListe().Count;
        var sum = LernenAlgo.GetFragenListe().Sum(x => x.Score.Score);
        Progress = anzahl != 0 ? Convert.ToInt32((100.0 / anzahl) * sum) : 0;

        if (ShowProgressBar)
        {
            NeueFragen = LernenAlgo.GetAnzahlNeueFragen().ToString();
            FragenGelernt = LernenAlgo.GetAnzahlZuWiederholendenFragen().ToString();
        }

        // Animation and Notification
        if (LastScore < Progress)
        {
            LastScore = Progress;

            // 50%
            if (Progress == 50)
            {
                await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", Translation("Lernstand_50_Headline") },
                    { "Message", Translation("Lernstand_50_Message") },
                    { "ShowKonfetti", true }
                });
            }
            else if (Progress == 100)
            {
                await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
                {
                    { "Headline", Translation("Lernstand_100_Headline") },
                    { "Message", Translation("Lernstand_100_Message") },
                    { "ShowKonfetti", true }
                });
            }
        }
    }

    /// <summary>
    /// Confirms ending the exam. The flag is set first so the all-answered prompt cannot appear as
    /// well, and the page is asked to save the current input. Declining keeps the exam and its
    /// timers running.
    /// </summary>
    protected virtual async Task PruefungBeenden(bool zeitAbgelaufen)
    {
        if (LernenAlgo == null) throw new Exception("Kein frage algorithmus");

        PruefungFinishMsgShown = true;
        ExecJavascript?.Execute($"saveUserInput();");

        string msg;
        if (zeitAbgelaufen) msg = Translation("MsgPruefungBeenden_ZeitAbgelaufen");
        else
        {
            // With time left, "unanswered questions" is chosen only when the history is shorter
            // than the list and some entry has no input; every other case gets the "time
            // remaining" message.
            if (LernenAlgo.GetFrageHistory().Count != LernenAlgo.GetFragenListe().Count)
            {
                if (LernenAlgo.GetFrageHistory().Any(a => !a.HasUserInput))
                {
                    msg = Translation("MsgPruefungBeenden_UnbeantworteteFragen");
                }
                else msg = Translation("MsgPruefungBeenden_NochZeitVorhanden");
            }
            else
                msg = Translation("MsgPruefungBeenden_NochZeitVorhanden");
        }

        var result = await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object?>()
        {
            { "Headline", Translation("PruefungBeenden") },
            { "Message", msg },
            { "TwoButton", true }
        });

        if (result is bool yes && yes == true)
        {
            if (CurrentThema == null) throw new NoThemaException();

            await Service<IPruefungFunc>().PruefungAuswerten(CurrentThema, LernenAlgo);
            TimeRefresh?.Dispose();
            PruefungEndTimer?.Dispose();

            await base.BaseBackAction(true);
        }
    }

    /// <summary>
    /// Blocks repeated back presses while a back action, such as the exam prompt, is still running;
    /// the finally block releases it.
    /// </summary>
    bool backLock {get;set;}
    public override async Task BaseBackAction(bool ignorePopup = false)
    {
        if (backLock) return;

        backLock = true;

        try {
            // In exam mode going back means asking to end the exam; navigation happens only inside
            // PruefungBeenden when the user confirms.
            if (Lernsystem?.Lernalgorithmus == Lernalgorithmus.Pruefung)
            {
                await PruefungBeenden(false);
                return;
            }

            TimeRefresh?.Dispose();
            PruefungEndTimer?.Dispose();

            await base.BaseBackAction();
        } finally {
            backLock = false;
        }
    }

    /// <summary>
    /// Any running speech is cancelled first, so blank content just stops the speaking; each new
    /// text gets its own cancellation source.
    /// </summary>
    protected async Task TriggerTextToSpeech((string type, string objId, string content) data)
    {
        TextToSpeechCancle?.Cancel();

        var text = data.content;
        if (string.IsNullOrWhiteSpace(text)) return;

        TextToSpeechCancle = new CancellationTokenSource();
        await Service<ITextToSpeechFunc>().Speak(text, TextToSpeechCancle.Token);
    }

    protected async Task PlayVideo((string type, string objId, string content) data)
    {
        bool loopVideo;
        var videoParams = data.content.Split("|");
        // The loop flag is true only when a second part exists and parses as a bool; "12|true"
        // loops, "12" or "12|x" do not.
        if (videoParams.Length > 1 && bool.TryParse(videoParams[1], out loopVideo)) { }
        else loopVideo = false;
        

        var db = Service<IGeneralAccess>();

        // The video is looked up by the question id, and its preview image and file are then
        // loaded by their own ids.
        var video = await db.GetObjectWhere<Video>(x => x.Frage_id == data.objId);

        Bild vorschauBild = await db.GetObjectWhere<Bild>(x => x.obj_id == video.Vorschaubild_id);
        Datei videoDatei = await db.GetObjectWhere<Datei>(x => x.obj_id == video.Datei_id);

        // Both the poster and the source are embedded as base64 data URIs, and the attributes use
        // single quotes so the markup sits inside the double-quoted script argument.
        var html = "<video class='video' "+(loopVideo ?"loop ":"")+"style='max-width:400px;width:100%' poster='data:" + vorschauBild.ContentType + ";base64," + Convert.ToBase64String(vorschauBild.Daten) + "' controls autoplay playsinline>" +
                        "<source type='" + videoDatei.ContentType + "' src='data:" + videoDatei.ContentType + ";base64," + Convert.ToBase64String(videoDatei.Daten) + "' />" +
                    "</video>";

        // The first part of the content picks the target element, so "12|true" writes into
        // #vid_12.
        ExecJavascript?.Execute($"changeDivContent(\"{"#vid_"+videoParams[0]}\", \"{html}\");");
        SetWebViewHeight();
    }
}
