/*
 * Navigates an app whose first window holds a MenuLayout flyout with a BaseNavigationPage as its
 * detail. It pushes and pops pages, swaps in a new root, and shows or closes Mopups popups. Each
 * operation resolves the flyout through GetMainPage and logs a string to the shared PageHistory.
 * It then runs the UI work inside a dispatcher call. Every method except ClosePopupOpen first
 * passes CanNavigateCheck, which drops calls that come too soon after the last accepted one. Pages
 * get the parameters dictionary with a "navStackCount" entry giving their resulting stack depth.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Maui.Builder;
using Lernplattform.Maui.Views;
using Mopups.Services;
using System.Diagnostics;

namespace Lernplattform.Maui.Services
{
    public class NavigationFunc : INavigationFunc
    {
        /// <summary>
        /// Static, so one log is shared by every instance. Entries are prefixed "v:" for a pushed
        /// page, "pv:" for a popup and "a:" for actions such as back, to-root or root changes.
        /// Nothing here trims the list.
        /// </summary>
        static List<string> PageHistory { get; set; } = [];
        /// <summary>
        /// Fallback used by GetMainPage when the first window's page is not a MenuLayout; being
        /// static, it is shared across instances.
        /// </summary>
        public static MenuLayout MainPage { get; private set; } = null;
        /// <summary>
        /// Static backing delegate, so a handler added through the interface event on any instance
        /// is raised by every instance. It is raised by GoTo and both ChangeRootPage overloads, not
        /// by GoBack, GoToRootPage or popups.
        /// </summary>
        private static EventHandler<(string TPageName, string TViewModelName)> RootPageChanged;
        event EventHandler<(string TPageName, string TViewModelName)> INavigationFunc.RootPageChanged
        {
            add { RootPageChanged += value; }
            remove { RootPageChanged -= value; }
        }

        /// <summary>
        /// Returns the live static list itself, not a copy, so callers see later entries.
        /// </summary>
        public List<string> GetHistory() => PageHistory;
        /// <summary>
        /// Kept per instance, unlike the history. It starts one minute in the past, so the first
        /// call on a new instance passes the throttle whenever NavigationBlockTimer is below 60000
        /// ms.
        /// </summary>
        private DateTime LastNavigate = DateTime.UtcNow.AddMinutes(-1);

        private static StackTrace lastCall;
        public NavigationFunc()
        {
        }
        /// <summary>
        /// Rejects a call when fewer than NavigationBlockTimer milliseconds have passed since the
        /// last accepted one. With a 500 ms timer, calls at 0 ms and 200 ms give true then false. A
        /// rejected call does not move LastNavigate, so a call at 600 ms is accepted.
        /// </summary>
        bool CanNavigateCheck()
        {
            if ((DateTime.UtcNow - LastNavigate).TotalMilliseconds < Context.GetApplicationInfo<int>(x => x.NavigationBlockTimer)) return false;
            LastNavigate = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Stores the argument, then replaces it with the first window's page when that page is a
        /// MenuLayout, so the live page wins.
        /// </summary>
        public void SetMainLayoutPage(MenuLayout menuLayout)
        {
            MainPage = menuLayout;

            if (Application.Current == null) return;
            if (Application.Current.Windows.Count == 0) return;
            if (Application.Current.Windows[0].Page is not MenuLayout m) return;
            MainPage = m;
        }
        /// <summary>
        /// Prefers the first window's MenuLayout and falls back to the stored MainPage, which may
        /// still be null.
        /// </summary>
        MenuLayout GetMainPage()
        {

            if (Application.Current == null) return MainPage;
            if (Application.Current.Windows.Count == 0) return MainPage;
            if (Application.Current.Windows[0].Page is not MenuLayout m) return MainPage;
            return m;
        }
        /// <summary>
        /// Null toggles the flyout; true or false sets it directly.
        /// </summary>
        public void TriggerFlyoutPage(bool? value = null)
        {
            var m = GetMainPage();
            if (m == null) return;
            m.IsPresented = value ?? !m.IsPresented;
        }


        public async Task GoTo<TPage, TViewModel>(bool animated = true, Dictionary<string, object> parameters = null)
            where TPage : BasePage
            where TViewModel : BaseViewModel
        {
            if (!CanNavigateCheck()) return;

            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException<TPage, TViewModel>("Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return;
            }
            if (menuLayout.Detail is not BaseNavigationPage navigationPage)
            {
                await Context.ReportException(new NavigationException<TPage, TViewModel>("menuLayout.Detail is not from type BaseNavigationPage is from type:" + menuLayout.Detail?.GetType()?.Name));
                return;
            }
            // The is test also matches subclasses of TPage. Navigating to a page type already on
            // screen is ignored without logging or raising an event.
            if (navigationPage.CurrentPage is TPage) return;

            PageHistory.Add($"v:{typeof(TPage).Name} vm:{typeof(TViewModel).Name}");
            if (parameters == null) parameters = new Dictionary<string, object>();
            // Depth after the push: with two pages on the stack, the new page receives 3.
            parameters["navStackCount"] = navigationPage.Navigation.NavigationStack.Count + 1;

            // Building and pushing run on the page's dispatcher, and exceptions are only reported
            // there, so the awaiting caller does not see them.
            await navigationPage.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    var page = MauiHelper.Context.GetPage<TPage, TViewModel>(parameters);
                    await navigationPage.PushAsync(page, animated);
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });
            // Raised after the dispatched work finishes, also when building or pushing the page
            // failed and was only reported.
            RootPageChanged?.Invoke(this, (typeof(TPage).Name, typeof(TViewModel).Name));

        }
        public async Task GoBack(bool animated = true, Dictionary<string, object> parameters = null)
        {
            if (!CanNavigateCheck()) return;

            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return;
            }
            if (menuLayout.Detail is not BaseNavigationPage navigationPage)
            {
                await Context.ReportException(new NavigationException(null, null, "menuLayout.Detail is not from type BaseNavigationPage is from type:" + menuLayout.Detail?.GetType()?.Name));
                return;
            }
            if (navigationPage.Navigation.NavigationStack.Count == 0) return;

            PageHistory.Add($"a:back");

            if (parameters == null) parameters = new Dictionary<string, object>();
            // Depth after the pop: from a stack of three, the revealed page receives 2.
            parameters["navStackCount"] = navigationPage.Navigation.NavigationStack.Count - 1;


            await navigationPage.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    // Checked again because the stack can change between the earlier check and the
                    // moment the dispatcher runs this code.
                    if (navigationPage.Navigation.NavigationStack.Count == 0) return;
                    await navigationPage.PopAsync(animated);
                    // The revealed page gets the parameters through its view model's
                    // ApplyQueryAttributes, not through page construction as in GoTo.
                    if (navigationPage.CurrentPage.BindingContext is BaseViewModel viewModel)
                    {
                        viewModel.ApplyQueryAttributes(parameters);
                    }
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });

        }
        /// <summary>
        /// There is no check for an empty stack or for a root already on screen. Once the throttle
        /// and type checks pass, it logs and pops to root.
        /// </summary>
        public async Task GoToRootPage(Dictionary<string, object> parameters = null)
        {
            if (!CanNavigateCheck()) return;

            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return;
            }
            if (menuLayout.Detail is not BaseNavigationPage navigationPage)
            {
                await Context.ReportException(new NavigationException(null, null, "menuLayout.Detail is not from type BaseNavigationPage is from type:" + menuLayout.Detail?.GetType()?.Name));
                return;
            }

            PageHistory.Add($"a:toRoot");
            if (parameters == null) parameters = new Dictionary<string, object>();
            // After PopToRootAsync only the root remains, so the depth given is 1.
            parameters["navStackCount"] = 1;


            await navigationPage.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    await navigationPage.PopToRootAsync();
                    if (navigationPage.CurrentPage.BindingContext is BaseViewModel viewModel)
                    {
                        viewModel.ApplyQueryAttributes(parameters);
                    }
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });

        }

        /// <summary>
        /// Replaces the detail with a new BaseNavigationPage around the built page, discarding the
        /// whole previous stack, hence navStackCount 1. Unlike the Type overload, it leaves the
        /// flyout's open state unchanged.
        /// </summary>
        public async Task ChangeRootPage<TPage, TViewModel>(Dictionary<string, object> parameters = null)
            where TPage : BasePage
            where TViewModel : BaseViewModel
        {
            if (!CanNavigateCheck()) return;

            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return;
            }
            if (menuLayout.Detail is not BaseNavigationPage navigationPage)
            {
                await Context.ReportException(new NavigationException<TPage, TViewModel>("menuLayout.Detail is not from type BaseNavigationPage is from type:" + menuLayout.Detail?.GetType()?.Name));
                return;
            }
            if (navigationPage.CurrentPage is TPage) return;

            PageHistory.Add($"a:changeRoot");
            PageHistory.Add($"v:{typeof(TPage).Name} vm:{typeof(TViewModel).Name}");
            if (parameters == null) parameters = new Dictionary<string, object>();
            parameters["navStackCount"] = 1;

            await menuLayout.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    menuLayout.Detail = new BaseNavigationPage(MauiHelper.Context.GetPage<TPage, TViewModel>(parameters));
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });
            RootPageChanged?.Invoke(this, (typeof(TPage).Name, typeof(TViewModel).Name));

        }
        /// <summary>
        /// Run-time-typed version of the generic ChangeRootPage, which also closes the flyout
        /// before swapping the detail.
        /// </summary>
        public async Task ChangeRootPage(Type viewType, Type viewModelType, Dictionary<string, object> parameters = null)
        {
            if (!CanNavigateCheck()) return;

            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return;
            }
            if (menuLayout.Detail is not BaseNavigationPage navigationPage)
            {
                await Context.ReportException(new NavigationException(viewType, viewModelType, "menuLayout.Detail is not from type BaseNavigationPage is from type:" + menuLayout.Detail?.GetType()?.Name));
                return;
            }
            // Compares exact types, so unlike the is test in the generic overload, a subclass of
            // viewType on screen does not stop the change.
            if (navigationPage.CurrentPage.GetType() == viewType) return;

            PageHistory.Add($"a:changeRoot");
            PageHistory.Add($"v:{viewType.Name} vm:{viewModelType.Name}");
            if (parameters == null) parameters = new Dictionary<string, object>();
            parameters["navStackCount"] = 1;

            //set the flyout to not visible
            menuLayout.IsPresented = false;

            await menuLayout.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    menuLayout.Detail = new BaseNavigationPage(MauiHelper.Context.GetPage(viewType, viewModelType, parameters));
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });
            RootPageChanged?.Invoke(this, (viewType.Name, viewModelType.Name));
        }
        /// <summary>
        /// Returns false when throttled or when no MenuLayout exists, and null when no popup or
        /// dismissal task was produced. Otherwise it awaits PopupDismissedTask, so the call
        /// completes only when the popup is dismissed and yields that task's result.
        /// </summary>
        public async Task<object> ShowPopupAsync<TPopup, TViewModel>(Dictionary<string, object> parameters = null)
            where TPopup : BasePopup
            where TViewModel : BaseViewModel
        {
            if (!CanNavigateCheck()) return false;
            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return false;
            }


            parameters ??= [];

            PageHistory.Add($"pv:{typeof(TPopup).Name} pvm:{typeof(TViewModel).Name}");
            BasePopup popup = null;
            await menuLayout.Dispatcher.DispatchAsync(async () =>
            {
                // Built outside the try. An exception here, like any push failure other than the
                // duplicate-key case, is not reported and leaves through the awaited DispatchAsync
                // to the caller.
                popup = await MauiHelper.Context.GetPopup<TPopup, TViewModel>(parameters);
                try
                {
                    await MopupService.Instance.PushAsync(popup);
                }
                catch (Exception ex)
                {
                    // A push whose error message mentions a duplicate key is retried once after
                    // all open popups are popped, leaving the new popup alone on the stack. A
                    // failure of that retry also propagates.
                    if (ex.Message.Contains("Argument_AddingDuplicateWithKey"))
                    {
                        await MopupService.Instance.PopAllAsync();
                        await MopupService.Instance.PushAsync(popup);
                    }
                    else
                    {
                        throw;
                    }
                }
            });
            lastCall = new StackTrace();
            if (popup?.PopupDismissedTask == null) return null;
            return await popup.PopupDismissedTask;
        }
        /// <summary>
        /// Same flow for a popup built without a view model or parameters; its history entry has no
        /// "pvm:" part.
        /// </summary>
        public async Task<object> ShowPopupAsync<TPopup>()
           where TPopup : BasePopup
        {
            if (!CanNavigateCheck()) return false;
            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return false;
            }

            PageHistory.Add($"pv:{typeof(TPopup).Name}");
            BasePopup popup = null;
            await menuLayout.Dispatcher.DispatchAsync(async () =>
            {

                popup = MauiHelper.Context.GetPopup<TPopup>();

                try
                {
                    await MopupService.Instance.PushAsync(popup);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Argument_AddingDuplicateWithKey"))
                    {
                        await MopupService.Instance.PopAllAsync();
                        await MopupService.Instance.PushAsync(popup);
                    }
                    else
                    {
                        throw;
                    }
                }
            });


            if (popup?.PopupDismissedTask == null) return null;
            return await popup.PopupDismissedTask;
        }

        /// <summary>
        /// Not throttled. Returns false when there is no MenuLayout or no open popup. Otherwise it
        /// logs, pops the top popup on the dispatcher and returns true, even if the pop threw and
        /// was reported.
        /// </summary>
        public async Task<bool> ClosePopupOpen()
        {
            var menuLayout = GetMainPage();
            if (menuLayout == null)
            {
                await Context.ReportException(new NavigationException(null, null, "Application.Current?.Windows[0].Page is not from type MenuLayout is from type:" + Application.Current?.Windows[0]?.Page?.GetType()?.Name));
                return false;
            }
            if (MopupService.Instance.PopupStack.Count == 0) return false;

            PageHistory.Add($"a:closePopup");
            await menuLayout.Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    // Checked again because the popup stack may have been emptied before the
                    // dispatcher runs this code.
                    if (MopupService.Instance.PopupStack.Count == 0) return;
                    await MopupService.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    await Context.ReportException(ex);
                }
            });
            return true;
        }
    }
}
