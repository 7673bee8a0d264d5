/*
 * Base view model shared by pages and popups. It holds bindable state (background image, nav-bar
 * icons, page height), the query parameters from navigation, a cancellation token tied to leaving
 * the view, and the back and close behaviour. The view registers itself through
 * OnBindingContextChanged and then forwards lifecycle events to virtual hooks that do nothing by
 * default; subclasses override the hooks, which are mostly started with Task.Run.
 * ApplyQueryAttributes stores the parameters, derives the nav-bar state from "navStackCount", then
 * queues the parameterless ApplyQueryAttributes hook and, when the view has already appeared,
 * OnReappearing. Static helpers pass service, colour, translation and image lookups through to
 * Context.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Builder;
using Lernplattform.Maui.Services;

namespace Lernplattform.Maui.Views {

    /// <summary>
    /// The default members return completed tasks. BaseViewModel declares its own public methods
    /// with the same signatures, and those implement these members for it.
    /// </summary>
    public interface IBaseViewModel {

        public void SetPageHeight(double value);

        public void OnBindingContextChanged<TView>(TView view) where TView : Page, IBasePage;

        public Task ApplyQueryAttributes() { return Task.CompletedTask; }

        public void ApplyQueryAttributes(IDictionary<string, object> query, bool calledFromMenu = false);

        public void SetNavigationStackCount(int navStackCount);

        public void RefreshNavToken();

        public void CancleNavToken();

        /// <summary>
        /// Implementation for OnBindingContextChanged event
        /// </summary>
        public Task OnBindingContextChanged() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnAppearing event which only run once
        /// </summary>
        public Task OnFirstAppearing() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnAppearing event
        /// </summary>
        public Task OnReappearing() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnDisappearing event
        /// </summary>
        public Task OnDisappearing() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnNavigatingFrom event
        /// </summary>
        public Task OnNavigatingFrom(NavigatingFromEventArgs args) {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnNavigatedFrom event
        /// </summary>
        public Task OnNavigatedFrom(NavigatedFromEventArgs args) {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Implementation for OnNavigatedTo event
        /// </summary>
        public Task OnNavigatedTo(NavigatedToEventArgs args) {
            return Task.CompletedTask;
        }

        public Task ClosePopup(object? returnParam = null);

        public Task OnLeftNavigationButtonPressed();

        public Task OnRightNavigationButtonPressed();

        public Task OnBackButtonPressed();

        public Task BaseBackAction(bool ignorePopup = false);
    }

    /// <summary>
    /// Base class for every view's ViewModel
    /// </summary>
    public partial class BaseViewModel : ObservableObject, IBaseViewModel {

        /// <summary>
        /// The ObservableProperty source generator creates BackgroundImage from this field. It is
        /// typed object because it holds either the string from MauiImage or an ImageSource built
        /// in LoadBackgroundImage.
        /// </summary>
        [ObservableProperty]
        public object backgroundImage = string.Empty;

        /// <summary>
        /// True when navStackCount is below 2. The left nav button and the back press then open the
        /// flyout instead of going back.
        /// </summary>
        [ObservableProperty]
        public bool isBasePage = false;

        [ObservableProperty]
        public string leftNavBarIcon = string.Empty;

        [ObservableProperty]
        public string rightNavBarIcon = string.Empty;

        [ObservableProperty]
        public double pageHeight = 0;

        /// <summary>
        /// Set by OnBindingContextChanged and null until a view takes this model as its binding
        /// context. ClosePopup and BaseBackAction branch on its runtime type.
        /// </summary>
        protected IBasePage? View;

        /// <summary>
        /// Resolved from Context on first use and cached in a static field shared by every view
        /// model; the setter discards its value.
        /// </summary>
        protected static INavigationFunc Navigation {
            get { return _Navigation ??= Context.GetService<INavigationFunc>(); }
            private set { }
        }
        private static INavigationFunc? _Navigation;
        private IDictionary<string, object>? Parameters;

        public virtual void SetPageHeight(double value) {
            PageHeight = value;
        }

        /// <summary>
        /// These static helpers pass their arguments through to Context or MauiHelper.Context
        /// unchanged.
        /// </summary>
        protected static T Service<T>(GruppenKenzeichen? gruppenKenzeichen = null) where T : notnull {
            return Context.GetService<T>(gruppenKenzeichen);
        }

        protected static string Color(string colorName, GruppenKenzeichen? gruppenKenzeichen = null) {
            return Context.GetHexColor(colorName, gruppenKenzeichen);
        }

        protected static string Translation(string text, string? name = null, GruppenKenzeichen? gruppenKenzeichen = null, params object[] args) {
            return Context.GetTranslation(text, name, gruppenKenzeichen, args);
        }

        protected static string MauiImage(string name, GruppenKenzeichen? gruppenKenzeichen = null) {
            return MauiHelper.Context.GetImage(name, gruppenKenzeichen);
        }

        protected static Color MauiColor(string colorName, GruppenKenzeichen? gruppenKenzeichen = null) {
            return MauiHelper.Context.GetMauiColor(colorName, gruppenKenzeichen);
        }

        protected static ImageSource ResourceImage(string name, GruppenKenzeichen? gruppenKenzeichen = null) {
            return MauiHelper.Context.GetResourceImage(name, gruppenKenzeichen);
        }

        /// <summary>
        /// Example: with Parameters {"id": 5}, GetParameterValue&lt;int&gt;("id", out v) returns
        /// true with v = 5. An empty string value returns false. A null value returns false, or
        /// true with default when noNull is false. A missing key, a wrong type or null Parameters
        /// returns false with default.
        /// </summary>
        protected bool GetParameterValue<T>(string key, out T? value, bool noNull = true) {
            if (Parameters?.TryGetValue(key, out var obj) ?? false) {
                if (obj is null) {
                    if (noNull) {
                        value = default(T);
                        return false;
                    }
                    value = default(T);
                    return true;
                }
                if (obj is T paramValue) {
                    if (paramValue is string str && string.IsNullOrEmpty(str)) {
                        value = default(T);
                        return false;
                    } else {
                        value = paramValue;
                        return true;
                    }
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// The value of key, or default when GetParameterValue above finds none.
        /// </summary>
        protected T? GetParameterValue<T>(string key) {
            return GetParameterValue<T>(key, out var value) ? value : default;
        }

        /// <summary>
        /// Returns early when the group marker equals the last one whose banner loaded. The bundled
        /// page_background.jpg is used when there is no theme, no "AppBanner1" image, or an
        /// exception occurs. Because lastGruppenKenzeichen changes only after a banner loads, the
        /// fallback paths try again on the next call.
        /// </summary>
        protected async Task LoadBackgroundImage(Thema? thema = null) {
            try {
                var currentGZ = Service<IAccountFunc>().GetGruppenKenzeichen(thema);
                if (currentGZ == lastGruppenKenzeichen) {
                    return;
                }
                thema ??= await Service<IAccountFunc>().GetCurrentThema();
                if (thema == null) {
                    BackgroundImage = MauiImage("page_background.jpg");
                    return;
                }
                var image = await Service<IGeneralAccess>().GetObjectWhere<Bild>(x => x.Thema_id == thema.obj_id && x.Type == "AppBanner1");
                if (image == null) {
                    BackgroundImage = MauiImage("page_background.jpg");
                    return;
                }
                // FromStream takes a factory, so each read of the source opens a new MemoryStream
                // over image.Daten.
                BackgroundImage = ImageSource.FromStream(() => { return new MemoryStream(image.Daten); });
                lastGruppenKenzeichen = currentGZ;

            } catch {
                BackgroundImage = MauiImage("page_background.jpg");
            }
        }

        private GruppenKenzeichen? lastGruppenKenzeichen = null;

        /// <summary>
        /// IBaseViewModels BindingContextChanged method
        /// </summary>
        /// <param name="view">The view that is changed</param>
        public void OnBindingContextChanged<TView>(TView view) where TView : Page, IBasePage {
            // View is stored before the hook is queued, so an override of OnBindingContextChanged
            // can use it.
            View = view;
            _ = Task.Run(OnBindingContextChanged);
        }

        /// <summary>
        /// Applies the query attributes.
        /// </summary>
        /// <param name="query">The query.</param>
        public void ApplyQueryAttributes(IDictionary<string, object> query, bool calledFromMenu = false) {
            // A null query becomes an empty dictionary, so the lookups below find nothing instead
            // of failing.
            Parameters = query ?? new Dictionary<string, object>();
            // Example: navStackCount 1 makes this a base page with menu_icon.png; 3 shows
            // menu_icon_back_button.png. Without the key, the nav-bar state stays as it was.
            if (GetParameterValue<int>("navStackCount", out var navStackCount)) {
                SetNavigationStackCount(navStackCount);
            }
            _ = Task.Run(ApplyQueryAttributes);
            // Appeared is true only after BasePage finished its first-appearance run, so a later
            // query counts as a return to the page and queues OnReappearing.
            if (View?.Appeared ?? false) {
                _ = Task.Run(OnReappearing);
            }
        }

        public virtual Task ApplyQueryAttributes() {
            return Task.CompletedTask;
        }

        public virtual Task OnBindingContextChanged() {
            return Task.CompletedTask;
        }

        public virtual Task OnFirstAppearing() {
            return Task.CompletedTask;
        }

        public virtual Task OnReappearing() {
            return Task.CompletedTask;
        }

        public virtual Task OnDisappearing() {
            return Task.CompletedTask;
        }

        public virtual Task OnNavigatingFrom(NavigatingFromEventArgs args) {
            return Task.CompletedTask;
        }

        public virtual Task OnNavigatedFrom(NavigatedFromEventArgs args) {
            return Task.CompletedTask;
        }

        public virtual Task OnNavigatedTo(NavigatedToEventArgs args) {
            return Task.CompletedTask;
        }

        public void SetNavigationStackCount(int navStackCount) {
            if (navStackCount < 2) {
                IsBasePage = true;
                LeftNavBarIcon = MauiImage("menu_icon.png");
            } else {
                IsBasePage = false;
                LeftNavBarIcon = MauiImage("menu_icon_back_button.png");
            }
        }

        /// <summary>
        /// A new source is created on each appearance. Until the first RefreshNavToken,
        /// NavigateAwayToken is the default token, which can never be cancelled.
        /// </summary>
        private CancellationTokenSource NavigateAwayTokenSource = new CancellationTokenSource();
        public CancellationToken NavigateAwayToken;

        public void RefreshNavToken() {
            // The old source is disposed before it is replaced. Only the newest token is stored in
            // NavigateAwayToken.
            NavigateAwayTokenSource.Dispose();
            NavigateAwayTokenSource = new CancellationTokenSource();
            NavigateAwayToken = NavigateAwayTokenSource.Token;
        }

        public void CancleNavToken() {
            // Cancels only the current source; the next RefreshNavToken replaces it.
            NavigateAwayTokenSource?.Cancel();
        }

        [RelayCommand]
        public async Task ClosePopup(object? returnParam = null) {
            if (View is not BasePopup popup) {
                throw new Exception("View " + View?.GetType().Name + " not extend from BasePopup");
            }
            if (returnParam != null) {
                popup.ReturnValue = returnParam;
            }
            CancleNavToken();
            await Navigation.ClosePopupOpen();
        }

        [RelayCommand]
        public virtual Task OnLeftNavigationButtonPressed() {
            return BaseBackAction();
        }

        [RelayCommand]
        public virtual Task OnRightNavigationButtonPressed() {
            return Task.CompletedTask;
        }

        public virtual Task OnBackButtonPressed() {
            return BaseBackAction();
        }

        /// <summary>
        /// Ignores further back actions while one is still awaiting navigation, such as repeated
        /// taps. It is cleared on both the success path and the exception path.
        /// </summary>
        private bool backLock { get; set; }

        /// <summary>
        /// For a page, it first asks Navigation to close an open popup and continues only when none
        /// was closed or ignorePopup is true. ClosePopupOpen is still called when ignorePopup is
        /// true, so a popup closes and navigation goes on. A base page then opens the flyout; any
        /// other page goes back. A popup closes itself. Exceptions are reported, not rethrown.
        /// </summary>
        public virtual async Task BaseBackAction(bool ignorePopup = false) {
            try {
                if (backLock) {
                    return;
                }
                backLock = true;
                if (View is BasePage) {
                    if (!await Navigation.ClosePopupOpen() || ignorePopup) {
                        if (IsBasePage) {
                            Navigation.TriggerFlyoutPage();
                        } else {
                            await Navigation.GoBack();
                        }
                    }
                } else if (View is BasePopup) {
                    await ClosePopup();
                    CancleNavToken();
                } else {
                    throw new Exception("View " + View?.GetType().Name + " not extend from BasePage or BasePopup");
                }
                backLock = false;
            } catch (Exception e) {
                await Context.ReportException(e, true);
                backLock = false;
            }
        }
    }
}
