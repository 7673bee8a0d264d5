/*
 * Declares the registration side of the MAUI helper. It exposes the underlying MauiAppBuilder and
 * registers fonts, images, views and popup views, each scoped to a GruppenKenzeichen that defaults
 * to Alle.
 */
using Lernplattform.Core;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Hosting;

namespace Lernplattform.Maui.Builder
{
    public interface IMauiHelperBuilder : IHelperBuilder
    {
        MauiAppBuilder GetMauiAppBuilder();

        void AddMauiFont(string filename, string name);
        void AddMauiImage(string imageNameWithoutGZ, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Alle);
        /// <summary>
        /// Pairs a view with its view model type, and the view must also implement IBasePage, which
        /// the single-type overload below does not require.
        /// </summary>
        void AddView<TView, TViewModel>(GruppenKenzeichen gruppenKenzeichen= GruppenKenzeichen.Alle) 
            where TView : Microsoft.Maui.Controls.Element, IBasePage
            where TViewModel : BaseViewModel;
        void AddView<TView>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Alle) where TView : Microsoft.Maui.Controls.Element;
        void AddPopupView<TPopupView, TPopupViewModel>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Alle)
            where TPopupView : BasePopup
            where TPopupViewModel : BaseViewModel;
        void AddPopupView<TPopupView >(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Alle)
            where TPopupView : BasePopup;
    }
}
