/*
 * Holds a headline, an HTML source and two command slots for the popup to bind to. Query
 * attributes are not read, and Cleanup clears both commands after the base cleanup so the popup no
 * longer holds them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;

public partial class HtmlPopupViewModel : BaseViewModel
{
    [ObservableProperty]
    string headline;

    [ObservableProperty]
    WebViewSource html;

    [ObservableProperty]
    IAsyncRelayCommand<(string, string, string)> reciveJavascriptCommand;

    [ObservableProperty]
    IAsyncRelayCommand okButtonClilckedCommand;

    public override Task ApplyQueryAttributes()
    {
        return Task.CompletedTask;
    }

    protected override async Task Cleanup()
    {
        await base.Cleanup();

        ReciveJavascriptCommand = null;
        OkButtonClilckedCommand = null;
    }
}
