/*
 * Forwards a Mopups PopupPage's lifecycle to its BaseViewModel, the same way BasePage does, and
 * lets the code that opened the popup await its result. OnAppearing creates a new
 * TaskCompletionSource, which is exposed as PopupDismissedTask. OnDisappearing completes it with
 * ReturnValue, which BaseViewModel.ClosePopup may set before closing. Unlike BasePage, there is no
 * Appeared check, so OnFirstAppearing runs on every appearance, and this class never sets
 * Appeared.
 */
using static Lernplattform.Core.Helper;
using Microsoft.Maui.Dispatching;
using Mopups.Pages;

namespace Lernplattform.Maui.Views {

    /// <summary>
    /// Base class for every view as PopupPage
    /// </summary>
    public class BasePopup : PopupPage, IBasePage {

        public bool Appeared { get; set; } = false;

        /// <summary>
        /// Null until the popup first appears. Once it appears, awaiting this yields ReturnValue
        /// when the popup disappears.
        /// </summary>
        public Task<object>? PopupDismissedTask => _taskCompletionSource?.Task;

        private TaskCompletionSource<object>? _taskCompletionSource;

        /// <summary>
        /// Defaults to false, so a popup closed without a return parameter yields false.
        /// </summary>
        public object ReturnValue { get; set; } = false;

        public BasePopup() : base() {
            BackgroundColor = new Color(0, 0, 0, 100);
        }

        public void SetBindingContext(IBaseViewModel viewModel) {
            BindingContext = viewModel;
        }

        protected override async void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            if (BindingContext == null) {
                return;
            }
            if (BindingContext is BaseViewModel viewModel) {
                viewModel.OnBindingContextChanged(this);
            } else {
                await Context.ReportException(new Exception(BindingContext.GetType() + " is not a child class from PopupViewModel"), true);
            }
        }

        public IDispatcher GetDispatcher() {
            return Dispatcher;
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args) {
            if (BindingContext is not BaseViewModel viewModel) { return; }
            _ = Task.Run(() => viewModel.OnNavigatedTo(args));
        }

        protected override void OnAppearing() {
            // The completion source is replaced on each appearance. A task taken from an earlier
            // showing stays completed with its old value.
            _taskCompletionSource = new TaskCompletionSource<object>();
            if (BindingContext is not BaseViewModel viewModel) { return; }
            viewModel.RefreshNavToken();
            _ = Task.Run(async () => {
                await Task.Delay(200);
                await viewModel.OnFirstAppearing();
                return;
            });
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args) {
            if (BindingContext is not BaseViewModel viewModel) { return; }
            viewModel.CancleNavToken();
            _ = Task.Run(() => viewModel.OnNavigatedFrom(args));
        }

        protected override void OnDisappearing() {
            // The result is set before the binding-context check, so awaiters get it even when the
            // context is not a BaseViewModel.
            _taskCompletionSource?.SetResult(ReturnValue);
            if (BindingContext is not BaseViewModel viewModel) { return; }
            _ = Task.Run(viewModel.OnDisappearing);
        }
    }
}
