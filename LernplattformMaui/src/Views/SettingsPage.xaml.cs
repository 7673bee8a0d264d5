/*
 * Picks a view template for each settings entry from its runtime type, so one list can mix switch,
 * select and mini-switch rows.
 */
using CommunityToolkit.Maui.Views;
using Lernplattform.API;
using Lernplattform.Core;
using Microsoft.Maui.Platform;

namespace Lernplattform.Maui.Views;

public class SettingsOptionSelector : DataTemplateSelector
{
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // Unmatched items, including null, get a DataTemplate built with no view type.
        return item switch
        {
            SettingsOptionSwitchItem => new(typeof(SettingsOptionSwitch)),
            SettingsOptionSelectItem => new(typeof(SettingsOptionSelect)),
            SettingsOptionMiniSwitchItem => new(typeof(SettingsOptionMiniSwitch)),
            _ => new()
        };
    }
}
