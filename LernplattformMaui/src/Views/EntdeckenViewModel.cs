using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Logic;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views
{
    /// <summary>
    /// Represents the view model for the "Entdecken" view, responsible for listing the areas that can be explored.
    /// </summary>
    /// <remarks>This view model loads the areas together with their images and displays those that have an image.
    /// It handles navigation to the topic selection of a chosen area and shows occurring exceptions in a popup.</remarks>
    public partial class EntdeckenViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets, or sets the value of the <see cref="IsLoading"/>: In this properties getter the entity is returned, in its setter the value for that property is set. In both cases <c>INotifyPropertyChanging.PropertyChanging</c> and <c>INotifyPropertyChanged.PropertyChanged</c> events are raised within this class.
        /// </summary>
        [ObservableProperty]
        public bool isLoading = true;

        [ObservableProperty]
        public ObservableCollection<ImageFrameItem> gebietsListe = [];

        /// <summary>
        /// Performs actions when this view model first appears, such as fetching the areas with their images and initializing properties.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task OnFirstAppearing()
        {
            try
            {
                var gebiete = await Service<IContentFunc>().GetGebiete();
                // Only entries whose picture data is non-null become list items; entries without a
                // picture are dropped, so the list can be shorter than the result or empty.
                // Assigning a new collection, rather than adding to the old one, raises a single
                // change notification for the whole list.
                GebietsListe = new(gebiete.Where(x => x.Value?.Daten != null).Select(x => new ImageFrameItem()
                {
                    Text = x.Key.Bezeichnung,
                    Image = x.Value?.Daten,
                    Data = x.Key
                }));
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", ex },
                });
            }
            finally
            {
                // Runs on success and failure alike, so the loading flag is always cleared even
                // when the popup was shown.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Performs logic when this view model reappears.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task OnReappearing()
        {
            try
            {
                // An empty list means the first load failed or found no area with a picture, so
                // the load is repeated on every return until at least one item exists.
                if (GebietsListe.Count == 0)
                {
                    // Exceptions from the load are handled inside OnFirstAppearing itself and do
                    // not reach the catch below.
                    await OnFirstAppearing();
                }
                IsLoading = false;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", ex },
                });
            }
        }

        /// <summary>
        /// Executes code after the view is navigated away from.
        /// </summary>
        /// <param name="args">A <see cref="Microsoft.Maui.Controls.NavigatedFromEventArgs"/> that contains the event data.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task OnNavigatedFrom(Microsoft.Maui.Controls.NavigatedFromEventArgs args)
        {
            try
            {
                // Setting the flag when leaving means the view shows the loading state again on
                // return until OnReappearing clears it.
                IsLoading = true;
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", ex },
                });
            }
        }

        /// <summary>
        /// Navigates to the topic selection of the chosen area.
        /// </summary>
        /// <param name="item">The selected <see cref="ImageFrameItem"/> whose data holds the area.</param>
        [RelayCommand]
        public async Task GoToGebietAuswahl(object item)
        {
            try
            {
                // The command parameter is untyped; anything other than an item holding an area is
                // ignored without navigation or popup.
                if (item is not ImageFrameItem imageFrameItem)
                {
                    return;
                }

                if (imageFrameItem.Data is not Database.Gebiet gebiet)
                {
                    return;
                }

                // The item's display text becomes the page title, and the area itself is handed to
                // the topic selection.
                await Navigation.GoTo<ThemaAuswahlPage, ThemaAuswahlViewModel>(true, new()
                {
                    { "PageTitle", imageFrameItem.Text },
                    { "Gebiet", gebiet },
                });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
                {
                    { "Exception", ex }
                });
            }
        }
    }
}
