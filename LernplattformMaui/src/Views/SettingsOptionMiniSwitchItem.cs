/*
 * Holds a settings switch's on/off state; toggling passes the new state to the item's change
 * callback and reverts it if declined.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;


public partial class SettingsOptionMiniSwitchItem : SettingsOptionItem
{
    [ObservableProperty]
    public bool isAktiv;

    public object Value;

    [RelayCommand]
    public async Task Toggled()
    {
        try
        {
            if (ValueChangedAction != null && !await ValueChangedAction.Invoke(IsAktiv))
            {
                // The callback returned false, so flip back; with no callback the toggle stands.
                IsAktiv = !IsAktiv;
            }
        }
        catch (Exception ex)
        {
            await Core.Helper.Context.ReportException(ex, true);
        }
    }
}
