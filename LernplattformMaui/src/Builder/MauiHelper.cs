/*
 * Extends the shared helper with MAUI-specific lookups that read the maps a MauiHelperBuilder
 * filled into the MauiHelperData passed to the constructor. Pages and popups are resolved from the
 * service registry together with a separately resolved viewmodel, which receives the query
 * parameters before it becomes the binding context. Image, colour and resource-dictionary lookups
 * try the requested group (or the current one), then GruppenKenzeichen.Default, and only then
 * report and throw. ReportException gathers diagnostics in independently guarded steps, serializes
 * them to JSON, optionally asks the user in debug mode, sends them through the API and falls back
 * to the mail composer when not silent.
 */
using CommunityToolkit.Mvvm.Input;
using Lernplattform.API;
using Lernplattform.Core;
using Lernplattform.Core.Extentions;
using Lernplattform.Logic;
using Lernplattform.Maui.Services;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Builder
{
    public class MauiHelper : Helper<MauiHelperData>, IMauiHelper
    {
        /// <summary>
        /// Shared by every ReportException call, so the JSON sent for error reports is always
        /// indented.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };

        public MauiHelper(MauiHelperData helperData) : base(helperData)
        {
        }

        /// <summary>
        /// Hides the base Context with a typed view of the same current helper; throws when that
        /// helper is null or is not an IMauiHelper.
        /// </summary>
        public static new IMauiHelper Context
        {
            get
            {
                if (_current is IMauiHelper mauiHelper)
                {
                    return mauiHelper;
                }
                throw new Exception("Helper Type IMauiHelper was not build");
            }
        }

        public TPage GetPage<TPage>() where TPage : BasePage
        {
            return (TPage)GetService(typeof(TPage));
        }

        /// <summary>
        /// Parameters are applied before SetBindingContext, so the page's bindings see the
        /// populated viewmodel values when they attach.
        /// </summary>
        public BasePage GetPage<TPage, TViewModel>(IDictionary<string, object> parameters) where TPage : BasePage where TViewModel : BaseViewModel
        {
            BasePage page = (BasePage)GetService(typeof(TPage));
            BaseViewModel viewModel = (BaseViewModel)GetService(typeof(TViewModel));

            // Set Data from query parameters, populates properties of the viewmodel with data from the queryparameters
            viewModel.ApplyQueryAttributes(parameters);

            // connect TPage to viewmodel instance, so that the page can bind to viewmodel property changes.
            page.SetBindingContext(viewModel);

            return page;
        }

        /// <summary>
        /// Runtime-typed variant for callers that only hold Type objects; calledFromMenu is
        /// forwarded to the viewmodel unchanged. A type that is not a BasePage or BaseViewModel
        /// fails with an InvalidCastException at the casts.
        /// </summary>
        public BasePage GetPage(Type viewType, Type viewModelType, IDictionary<string, object> parameters, bool calledFromMenu = false)
        {
            BasePage page = (BasePage)GetService(viewType);
            BaseViewModel viewModel = (BaseViewModel)GetService(viewModelType);

            viewModel.ApplyQueryAttributes(parameters, calledFromMenu);

            page.SetBindingContext(viewModel);

            return page;
        }

        public T GetPopup<T>() where T : BasePopup
        {
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// Never throws to the caller: when resolving or binding fails, the error is reported and a
        /// bare BasePopup is returned without a viewmodel, or null when TPopup is a subclass.
        /// </summary>
        public async Task<TPopup> GetPopup<TPopup, TViewModel>(IDictionary<string, object>? parameters = null) where TPopup : BasePopup where TViewModel : BaseViewModel
        {
            try
            {
                TPopup popup = (TPopup)GetService(typeof(TPopup));
                TViewModel viewModel = (TViewModel)GetService(typeof(TViewModel));

                // A null argument becomes an empty dictionary, so ApplyQueryAttributes always
                // receives a dictionary.
                viewModel.ApplyQueryAttributes(parameters ?? new Dictionary<string, object>());
                popup.SetBindingContext(viewModel);

                return popup;
            }
            catch (Exception e)
            {
                await Helper.Context.ReportException(e);

                // If TPopup is a subclass of BasePopup, null is returned instead.
                return (new BasePopup() as TPopup)!;
            }
        }

        /// <summary>
        /// Scans the image resources registered for the group and returns the first one whose name
        /// matches and whose ImageSource is non-null. A miss in a non-default group retries once
        /// with Default; a miss in Default is reported and thrown, so the recursion is at most one
        /// level deep.
        /// </summary>
        public ImageSource GetResourceImage(string name, GruppenKenzeichen? gruppenKenzeichen = default)
        {
            gruppenKenzeichen ??= CurrentGruppenKenzeichen;

            // The key must be built the same way the resources were registered. A group with
            // nothing registered yields no entries, so the fallback is reached.
            Data.ResourceMap.TryGetValue(HashCode.Combine(ResourcenType.Image.GetHashCode(), gruppenKenzeichen.GetHashCode()), out var resources);
            foreach (ResourceInfo resource in resources ?? Enumerable.Empty<ResourceInfo>())
            {
                if (resource.Name == name)
                {
                    ImageSource? imageSource = ImageSource.FromResource(resource.Location, resource.Assembly);
                    if (imageSource != null)
                    {
                        return imageSource;
                    }
                }
            }

            if (gruppenKenzeichen == GruppenKenzeichen.Default)
            {
                ReportException(new NotImplementedException($"Image resource {name} not found"));
                throw new NotImplementedException($"Image resource {name} not found");
            }
            else
            {
                return GetResourceImage(name, GruppenKenzeichen.Default);
            }
        }

        /// <summary>
        /// Returns the platform image name AddMauiImage stored, e.g. "logo.png" registered for
        /// Default yields "default_logo.png". The key is rebuilt from the same two hash codes
        /// AddMauiImage combines, so any change to that formula must be made in both places.
        /// </summary>
        public string GetImage(string name, GruppenKenzeichen? gruppenKenzeichen = default)
        {
            gruppenKenzeichen ??= CurrentGruppenKenzeichen;

            int hashcode = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());

            if (Data.MauiImageMap.TryGetValue(hashcode, out string? value))
            {
                return value;
            }

            // Only a non-default group gets a second try under Default; a Default miss goes
            // straight to the error.
            if (gruppenKenzeichen != GruppenKenzeichen.Default)
            {
                hashcode = HashCode.Combine(name.GetHashCode(), GruppenKenzeichen.Default.GetHashCode());
                if (Data.MauiImageMap.TryGetValue(hashcode, out string? fallback))
                {
                    return fallback;
                }
            }

            ReportException(new NotImplementedException($"MauiImage {name} not found"));
            throw new NotImplementedException($"MauiImage {name} not found");
        }

        /// <summary>
        /// Group resolution and fallback are left to GetHexColor; this only turns the hex string
        /// into a MAUI Color.
        /// </summary>
        public Color GetMauiColor(string colorName, GruppenKenzeichen? gruppenKenzeichen = default)
        {
            return Color.FromArgb(this.GetHexColor(colorName, gruppenKenzeichen));
        }

        /// <summary>
        /// Returns the group's dictionary built from style resources and AddColor, else Default's,
        /// else reports and throws.
        /// </summary>
        public ResourceDictionary GetMauiResourceResourceDictionary(GruppenKenzeichen? gruppenKenzeichen = default)
        {
            gruppenKenzeichen ??= CurrentGruppenKenzeichen;

            if (Data.MauiResourceMap.TryGetValue(gruppenKenzeichen.Value, out ResourceDictionary? res) && res != null)
            {
                return res;
            }

            if ((gruppenKenzeichen != GruppenKenzeichen.Default) && Data.MauiResourceMap.TryGetValue(GruppenKenzeichen.Default, out ResourceDictionary? fallback) && fallback != null)
            {
                return fallback;
            }

            ReportException(new NotImplementedException("ResourceDictionary info not found"));
            throw new NotImplementedException("ResourceDictionary info not found");
        }

        /// <summary>
        /// Each diagnostic block has its own try/catch, so a failure there is only written to the
        /// console and leaves that field of the report at its default while the rest is still
        /// collected and sent.
        /// </summary>
        public override async Task ReportException(Exception exception, bool silent = true)
        {
            InfoHelper info = new InfoHelper();
            try
            {
                Exception? ex = exception;

                // Walks the InnerException chain, adding the outermost exception first.
                while (ex != null)
                {
                    info.Errors.Add(ex.GetInfoText());
                    ex = ex.InnerException;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            try
            {
                info.AppInfo = Context.GetApplicationInfo();
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
            

            try
            {
                Thema? currentThema = await this.GetService<IAccountFunc>().GetCurrentThema();
                info.UserSettings = await Context.GetService<ISettingsFunc>().GetAllSettings(currentThema);
                // With no current topic the name is recorded as an empty string.
                info.CurrentThema = currentThema?.Bezeichnung ?? string.Empty;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            try
            {
                info.NavigationHistory = Context.GetService<INavigationFunc>().GetHistory();
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            try
            {
                info.Manufacturer = Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer;
                info.DeviceType = Microsoft.Maui.Devices.DeviceInfo.Current.DeviceType.ToString();
                info.DeviceName = Microsoft.Maui.Devices.DeviceInfo.Current.Name;
                info.Model = Microsoft.Maui.Devices.DeviceInfo.Current.Model;
                info.Idiom = Microsoft.Maui.Devices.DeviceInfo.Current.Idiom.ToString();
                info.Version = Microsoft.Maui.Devices.DeviceInfo.Current.Version.ToString();
                info.Platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString();
                info.OsVersion = Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            try
            {
                info.DisplayHeight = DeviceDisplay.Current.MainDisplayInfo.Height.ToString();
                info.DisplayWidth = DeviceDisplay.Current.MainDisplayInfo.Width.ToString();
                info.DisplayDensity = DeviceDisplay.Current.MainDisplayInfo.Density.ToString();
                info.DisplayOrientation = DeviceDisplay.Current.MainDisplayInfo.Orientation.ToString();
                info.DisplayRotation = DeviceDisplay.Current.MainDisplayInfo.Rotation.ToString();
                info.DisplayRefreshRate = DeviceDisplay.Current.MainDisplayInfo.RefreshRate.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            try
            {
                info.Internet = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
                info.ConstrainedInternet = Connectivity.Current.NetworkAccess == NetworkAccess.ConstrainedInternet;
                info.WifiEnabled = Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
                info.CellularEnabled = Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.Cellular);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            string errorJson;
            try
            {
                errorJson = JsonSerializer.Serialize(info, options);
            }
            catch (Exception e)
            {
                // If serialization fails, the serializer's own error text is sent in place of the
                // report.
                errorJson = e.GetInfoText();
            }

            // In debug mode the report is always shown and is never silent. Sending continues only
            // if the popup returns the boolean true of the right button; closing it or choosing
            // the left button ends the method without sending.
            if (Helper.Context.GetApplicationInfo<bool>(x => x.DebugMode))
            {
                silent = false;

                object? userOption = await this.GetService<INavigationFunc>().ShowPopupAsync<MessagePopup, MessagePopupViewModel>(
                    new Dictionary<string, object>()
                    {
                        {"Headline", "Error"},
                        {"Message", errorJson},
                        {"ButtonRightText", "Send"},
                        {"ButtonLeftValue", false},
                        {"ButtonRightValue", true}
                    });
                if (!(userOption is bool b) || !b)
                {
                    return;
                }
            }

            try
            {
                // A successful API send finishes the report; a false result or an exception falls
                // through to the mail composer.
                if ((await Context.GetService<IApiAccess>().ProtokollEmailAsync("Error", errorJson)).Data)
                {
                    return;
                }

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            // Silent reports stop here, so the user never sees a composer for them.
            if (silent)
                return;

            try
            {
                if (!Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
                    return;

                await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
                {
                    Subject = $"Talvora | Error Reporting",
                    Body = errorJson,
                    BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.PlainText,
                    To = { Helper.Context.GetApplicationInfo(x => x.ErrorMail) ?? throw new Exception("No ErrorMail is set in ApplicationInfo") }

                });
            }
            catch (Exception e)
            {
                // Prints the original exception too, since it would otherwise be lost when the
                // composer fails.
                Console.WriteLine(exception.Message + exception.StackTrace);
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }
    }
}
