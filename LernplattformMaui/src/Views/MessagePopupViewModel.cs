/*
 * Holds the text, button labels and result values of a message popup, filled from popup parameters
 * in ApplyQueryAttributes. Each button command closes the popup and hands back its configured
 * value, which is true for the left button and false for the right unless parameters override
 * them. Errors while reading parameters or while closing are shown in an exception popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;
using System;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views;

public partial class MessagePopupViewModel : BaseViewModel
{
    [ObservableProperty]
    public string headline = string.Empty;

    [ObservableProperty]
    public string message = string.Empty;

    [ObservableProperty]
    public string buttonLeftText = string.Empty;

    [ObservableProperty]
    public string buttonRightText = string.Empty;

    [ObservableProperty]
    public bool twoButton = true;

    [ObservableProperty]
    public bool showKonfetti;

    public object ButtonLeftValue { get; private set; } = true;

    public object ButtonRightValue { get; private set; } = false;

    public override async Task ApplyQueryAttributes()
    {
        try
        {
            Headline = GetParameterValue<string>("Headline", out string headline) ? headline ?? string.Empty : string.Empty;
            Message = GetParameterValue<string>("Message", out string msg) ? msg ?? string.Empty : string.Empty;
            // A missing or null label falls back to a translated default.
            ButtonLeftText = GetParameterValue<string>("ButtonLeftText", out string leftBtn) ? leftBtn ?? Translation("MessagePopup_Ok") : Translation("MessagePopup_Ok");
            ButtonRightText = GetParameterValue<string>("ButtonRightText", out string rightBtn) ? rightBtn ?? Translation("MessagePopup_Cancel") : Translation("MessagePopup_Cancel");
            ButtonLeftValue = GetParameterValue<object>("ButtonLeftValue", out object leftValue) ? leftValue : true;
            ButtonRightValue = GetParameterValue<object>("ButtonRightValue", out object rightValue) ? rightValue : false;
            // Without an explicit TwoButton parameter, the second button shows only if the
            // rightBtn out value is non-blank. The translated fallback assigned to ButtonRightText
            // does not count toward this.
            TwoButton = GetParameterValue<bool>("TwoButton", out bool twoButton) ? twoButton : !string.IsNullOrWhiteSpace(rightBtn);

            // Confetti is shown only when the parameter exists and is true.
            ShowKonfetti = GetParameterValue<bool>("ShowKonfetti", out bool value) && value;

        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }

    [RelayCommand]
    private async Task ButtonLeft()
    {
        try
        {
            // ButtonLeftValue can be any object and is passed to ClosePopup as the popup's result.
            await ClosePopup(ButtonLeftValue);
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }

    [RelayCommand]
    private async Task ButtonRight()
    {
        try
        {
            await ClosePopup(ButtonRightValue);
        }
        catch (Exception e)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new() { { "Exception", e } });
        }
    }
}
