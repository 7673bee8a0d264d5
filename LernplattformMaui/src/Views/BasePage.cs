/*
 * Ties a MAUI ContentPage's lifecycle to a BaseViewModel set as its BindingContext. Each override
 * checks that the binding context is a BaseViewModel and forwards the event to it, mostly on a
 * Task.Run task that is not awaited, so the view-model hooks run off the UI thread and the
 * override returns at once. A binding context change hands the page itself to the view model,
 * which keeps it as View. The view model's navigation token is refreshed on every appearance and
 * cancelled on navigating away.
 */
using static Lernplattform.Core.Helper;
using Microsoft.Maui.Dispatching;

namespace Lernplattform.Maui.Views {

    public interface IBasePage {

        public bool Appeared { get; set; }

        public void SetBindingContext(IBaseViewModel viewModel);

        public IDispatcher GetDispatcher();

    }

    /// <summary>
    /// Base class for every view as ContentPage
    /// </summary>
    public class BasePage : ContentPage, IBasePage {

        /// <summary>
        /// Set to true only after the first OnFirstAppearing run completes. It is read here and by
        /// BaseViewModel.ApplyQueryAttributes to tell a first appearance from a reappearance.
        /// </summary>
        public bool Appeared { get; set; } = false;

        public BasePage() : base() {
            HideSoftInputOnTapped = true;
        }

        /// <summary>
        /// The allocated height goes to the view model's PageHeight; any other binding context is
        /// ignored.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if (BindingContext is BaseViewModel viewModel) {
                viewModel.SetPageHeight(height);
            }
        }

        public void SetBindingContext(IBaseViewModel viewModel) {
            BindingContext = viewModel;
        }

        /// <summary>
        /// A null context, as when the context is cleared, is skipped. A context that is not a
        /// BaseViewModel is passed to Context.ReportException instead of being thrown.
        /// </summary>
        protected override async void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            if (BindingContext == null) {
                return;
            }
            if (BindingContext is BaseViewModel viewModel) {
                viewModel.OnBindingContextChanged(this);
            } else {
                await Context.ReportException(new Exception(BindingContext.GetType() + " is not a child class from BaseViewModel"), true);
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
            if (BindingContext is not BaseViewModel viewModel) { return; }
            // This runs on every appearance, before the Appeared check, so each showing of the
            // page gets a fresh NavigateAwayToken that OnNavigatedFrom cancels again.
            viewModel.RefreshNavToken();

            // On later appearances only the token refresh happens; OnReappearing is started from
            // ApplyQueryAttributes instead.
            if (Appeared) { return; }
            _ = Task.Run(async () => {
                await Task.Delay(200);
                await viewModel.OnFirstAppearing();
                Appeared = true;
                return;
            });
        }

        protected override void OnNavigatingFrom(NavigatingFromEventArgs args) {
            if (BindingContext is not BaseViewModel viewModel) { return; }
            _ = Task.Run(() => viewModel.OnNavigatingFrom(args));
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args) {
            if (BindingContext is not BaseViewModel viewModel) { return; }
            // The token is cancelled synchronously, before the navigated-from hook is queued, so
            // work tied to NavigateAwayToken sees the cancellation first.
            viewModel.CancleNavToken();
            _ = Task.Run(() => viewModel.OnNavigatedFrom(args));
        }

        protected override void OnDisappearing() {
            if (BindingContext is not BaseViewModel viewModel) { return; }
            _ = Task.Run(viewModel.OnDisappearing);
        }

        /// <summary>
        /// Returning true marks the back press as handled, and BaseBackAction decides what happens:
        /// close a popup, open the flyout or go back. Without a BaseViewModel, returning false
        /// leaves the default handling in place.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            if (BindingContext is not BaseViewModel viewModel) { return false; }
            _ = viewModel.OnBackButtonPressed();
            return true;
        }
    }
}
