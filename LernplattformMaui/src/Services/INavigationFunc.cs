/*
 * Declares the app's navigation contract: moving to a page or back, returning to or replacing the
 * root page, toggling the flyout, showing and closing popups, and reading the history. Targets are
 * named by a view type and a view model type, and optional parameter dictionaries are passed
 * along.
 */
using Lernplattform.Maui.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Services
{
    public interface INavigationFunc
    {
        /// <summary>
        /// The handler receives the type names of the new root page and its view model as a tuple.
        /// The event stays null while nothing subscribes.
        /// </summary>
        event EventHandler<(string TPageName, string TViewModelName)>? RootPageChanged;
        List<string> GetHistory();
        void SetMainLayoutPage(MenuLayout menuLayout);
        void TriggerFlyoutPage(bool? value = null);

        Task GoTo<TPage, TViewModel>(bool animated = true, Dictionary<string, object>? parameters = null) where TPage : BasePage where TViewModel : BaseViewModel;
        Task GoBack(bool animated = true, Dictionary<string, object>? parameters = null);
        Task GoToRootPage(Dictionary<string, object>? parameters = null);
        Task ChangeRootPage<TPage, TViewModel>(Dictionary<string, object>? parameters = null) where TPage : BasePage where TViewModel : BaseViewModel;
        /// <summary>
        /// Non-generic counterpart of ChangeRootPage, for view and view model types known only at
        /// runtime.
        /// </summary>
        Task ChangeRootPage(Type viewType, Type viewModelType, Dictionary<string, object> parameters = null);
        Task<object?> ShowPopupAsync<TPopup, TViewModel>(Dictionary<string, object>? parameters = null) 
            where TPopup : BasePopup
            where TViewModel : BaseViewModel;
        /// <summary>
        /// This popup overload takes no view model type and no parameters.
        /// </summary>
        Task<object?> ShowPopupAsync<TPopup>() where TPopup : BasePopup;
        Task<bool> ClosePopupOpen();
    }
}
