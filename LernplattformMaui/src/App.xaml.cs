/*
 * Sets up the MAUI application. The constructor puts a resource dictionary from MauiHelper.Context
 * onto the current application before loading the XAML. CreateWindow gets the menu layout page and
 * its view model from Context, registers that page with the navigation service and opens the
 * window on it. An exception in either step goes to Context.ReportException; window creation then
 * falls back to a window with an empty page.
 */
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.Builder;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;
using System;
using System.Security.Principal;

namespace Lernplattform.Maui
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        MenuLayout? menuLayout;
        public App()
        {
            try
            {
                if (Microsoft.Maui.Controls.Application.Current is null) throw new Exception("Current context is null");
                Microsoft.Maui.Controls.Application.Current.Resources = MauiHelper.Context.GetMauiResourceResourceDictionary();
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Context.ReportException(ex);
            }
        }
        protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState? activationState)
        {
            try
            {
                menuLayout = Context.GetService<MenuLayout>();
                menuLayout.BindingContext = Context.GetService<MenuLayoutViewModel>();
                // The navigation service gets the same page instance that becomes the window's
                // root.
                Context.GetService<INavigationFunc>().SetMainLayoutPage(menuLayout);
                return new Microsoft.Maui.Controls.Window(menuLayout);
            }
            catch (Exception ex)
            {
                Context.ReportException(ex);
                return new Microsoft.Maui.Controls.Window(new Microsoft.Maui.Controls.Page());
            }

        }

    }

}
