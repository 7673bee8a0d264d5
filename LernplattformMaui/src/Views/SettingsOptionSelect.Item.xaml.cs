/*
 * Lets a settings row pick one item from a list through a popup. OpenPopup resolves the navigation
 * service, hands the popup the title, items, current selection and SelectedActions, then applies
 * the returned item unless ValueChangedAction vetoes it.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Maui.Builder;
using Lernplattform.Maui.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace Lernplattform.Maui.Views;

public partial class SettingsOptionSelectItem : SettingsOptionItem
{
    [ObservableProperty]
    public ObservableCollection<SelectItem> selectionItems;

    [ObservableProperty]
    public SelectItem? selectedItem;
    public Dictionary<object, Func<Task<bool>>> SelectedActions = [];

    [RelayCommand]
    public async Task OpenPopup()
    {
        try
        {
            var service = MauiHelper.Context.GetService<INavigationFunc>();
            var result = await service.ShowPopupAsync<SelectionPopup, SelectionPopupViewModel>(new Dictionary<string, object> { { "HeaderText", Title }, { "ObservableCollection", SelectionItems }, { "SelectItem", SelectedItem }, { "Dictionary", SelectedActions } });

            // Any other result, including null, leaves SelectedItem unchanged.
            if (result is SelectItem itemResult)
            {
                // If ValueChangedAction returns false, the change is cancelled. With no action
                // set, the item is applied directly.
                if (ValueChangedAction is not null)
                    if (!await ValueChangedAction(itemResult))
                        return;

                SelectedItem = itemResult;
            }
        }
        catch (Exception ex)
        {
            // Errors from resolving the service or showing the popup are reported here rather than
            // escaping the command.
            await Helper.Context.ReportException(ex, true);
        }
    }
}
