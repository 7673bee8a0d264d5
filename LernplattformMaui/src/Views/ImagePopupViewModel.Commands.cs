/*
 * Reads popup parameters into a headline, a button text and a Bild, then turns the image's Daten
 * bytes into an ImageSource for display. The image comes either from a passed Bild or from a
 * database lookup by the passed id. ApplyQueryAttributes must run before the view has anything to
 * show. The Button command closes the popup with false. Failures in either method are shown in an
 * exception popup instead of being thrown to the caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views;

public partial class ImagePopupViewModel : BaseViewModel
{
    [ObservableProperty]
    public ImageSource imageSource;

    [ObservableProperty]
    public string headline = string.Empty;

    [ObservableProperty]
    public string buttonText = string.Empty;

    protected Bild Image { get; set; }

    protected string ImageId { get; set; } = string.Empty;

    public override async Task ApplyQueryAttributes()
    {
        try
        {
            Headline = GetParameterValue<string>("Headline", out string headline) ? headline ?? string.Empty : string.Empty;
            Image = GetParameterValue<Bild>("Bild", out Bild image) ? image ?? null : null;
            ImageId = GetParameterValue<string>("BildId", out string imageId) ? imageId ?? string.Empty : string.Empty;
            ButtonText = GetParameterValue<string>("ButtonText", out string buttonText) ? buttonText ?? string.Empty : string.Empty;

            // With no id passed, the id is taken from the passed Bild, and with neither, loading
            // fails. With an id but no Bild, the image is fetched from the database by obj_id.
            if (string.IsNullOrWhiteSpace(ImageId))
            {
                if (Image?.obj_id is string id)
                    ImageId = id;
                else
                    throw new Exception("No image to display");
            }
            else if (Image is null)
            {
                if (await Service<Database.IGeneralAccess>().GetObjectWhere<Bild>(x => x.obj_id == ImageId) is Bild loadedImage)
                    Image ??= loadedImage;                
            }

            if (Image is null)
                throw new Exception("No image found to display");

            // The file name serves as the headline only when no non-blank headline was passed.
            if (string.IsNullOrWhiteSpace(Headline))
                Headline = Image.Filename;
            

            // The factory builds a new stream over Daten each time it is invoked.
            ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Image.Daten));
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }

    [RelayCommand]
    protected async Task Button()
    {
        try
        {
            await ClosePopup(false);
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }
}
