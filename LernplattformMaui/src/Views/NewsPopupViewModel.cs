/*
 * Shows one news item in a popup. ApplyQueryAttributes takes the "News" navigation parameter,
 * keeps it in NewsData and copies its title and text into the bound headline and message. It also
 * turns on the second button when the item has a link. The "more" command later reads that same
 * NewsData to open the link in the system browser, and the OK command closes the popup. Each of
 * these three methods catches its exceptions and shows them in an ExceptionPopup instead of
 * letting them escape.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;

namespace Lernplattform.Maui.Views;

public partial class NewsPopupViewModel : BaseViewModel
{
	//properties
    [ObservableProperty]
    public bool twoButton;

    [ObservableProperty]
    public string headline = string.Empty;

    [ObservableProperty]
    public string message = string.Empty;

	// fields
    protected Core.News? NewsData;


    public override async Task ApplyQueryAttributes()
    {
        try
        {
            Core.News? news = null;
            // NewsData stays null unless the lookup succeeds and returns a non-null item, so
            // MehrButtonClicked can rely on one null check.
            NewsData = GetParameterValue("News", out news, true) && news != null ? news : null;

            if(news != null)
            {
                Headline = news.Titeltext;
                Message = news.Text;

                // A link that is null, empty or only whitespace leaves just the OK button.
                TwoButton = !string.IsNullOrWhiteSpace(news.Link);
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task MehrButtonClicked()
    {
        try
        {
            if (NewsData is null)
                await Helper.Context.ReportException(new Exception("NewsData is null"), true);
            else if (NewsData.Link.StartsWith("https://") || NewsData.Link.StartsWith("http://"))
                await Browser.Default.OpenAsync(new Uri(NewsData.Link));
            else
                await Browser.Default.OpenAsync(new Uri("http://" + NewsData.Link));
		}
		catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?> { { "Exception", ex } });
        }
	}

    [RelayCommand]
    public async Task OkButtonClilcked()
    {
        try
        {
            await ClosePopup(true);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?> { { "Exception", ex } });
        }
	}

    
}
