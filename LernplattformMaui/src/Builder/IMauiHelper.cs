/*
 * Declares the MAUI-specific helper contract on top of IHelper. It creates pages and popups from a
 * view type, which can be paired with a view model type and a parameter dictionary. It also
 * resolves images, colors and resource dictionaries by name, optionally for a given
 * GruppenKenzeichen.
 */
using Lernplattform.Core;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Builder
{
    public interface IMauiHelper : IHelper
    {
        TPage GetPage<TPage>() where TPage : BasePage;
        BasePage GetPage<TPage, TViewModel>(IDictionary<string, object> parameters) where TPage : BasePage where TViewModel : BaseViewModel;
        /// <summary>
        /// This is the only page overload that takes runtime Type values instead of generic
        /// arguments, and it adds a flag for requests that come from the menu.
        /// </summary>
        public BasePage GetPage(Type viewType, Type viewModelType, IDictionary<string, object> parameters, bool calledFromMenu = false);
        T GetPopup<T>() where T : BasePopup;
        /// <summary>
        /// Unlike the page lookups, this popup overload is asynchronous.
        /// </summary>
        Task<TPopup> GetPopup<TPopup, TViewModel>(IDictionary<string, object> parameters = null) where TPopup : BasePopup where TViewModel : BaseViewModel;

        ImageSource GetResourceImage(string name, GruppenKenzeichen? gruppenKenzeichen = null);
        string GetImage(string name, GruppenKenzeichen? gruppenKenzeichen = null);
        Microsoft.Maui.Graphics.Color GetMauiColor(string colorName, GruppenKenzeichen? gruppenKenzeichen = null);
        ResourceDictionary GetMauiResourceResourceDictionary(GruppenKenzeichen? gruppenKenzeichen = null);
    }
}
