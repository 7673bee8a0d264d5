/*
 * Starts the bound view model's first-appearance work off the UI thread, then a second later
 * switches flyout gestures on and back off on the UI thread.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views;

public partial class MenuLayout : FlyoutPage
{
    public MenuLayout()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        var viewModel = BindingContext as BaseViewModel;

        // Without a BaseViewModel binding context the method returns here, before base.OnAppearing
        // is called.
        if (viewModel == null)
        {
            return;
        }

        // Not awaited, so base.OnAppearing below runs at once while the view model loads.
        Task.Run(async() =>
        {
            await viewModel.OnFirstAppearing();
            await Task.Delay(1000);
            await Dispatcher.DispatchAsync(async () =>
            {
                try
                {
                    // The pair leaves gestures disabled; it runs only after loading and the
                    // one-second delay.
                    IsGestureEnabled = true;
                    IsGestureEnabled = false;
                }
                catch (Exception e)
                {
                    await Context.ReportException(e);
                }
            });
        });
        base.OnAppearing();
    }
}
