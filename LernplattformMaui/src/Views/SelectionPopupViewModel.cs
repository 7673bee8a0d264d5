/*
 * Backs a selection popup: navigation parameters supply the header, the items, a preselected item
 * and optional per-value actions, and picking an item closes the popup with that item as its
 * result. Exceptions in either step are shown in an exception popup rather than propagated.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views;


public partial class SelectionPopupViewModel : BaseViewModel
{
    [ObservableProperty]
    public string headerText = string.Empty;

    [ObservableProperty]
    public ObservableCollection<SelectItem> selectionItems = [];


    [ObservableProperty]
    public SelectItem? selectedItem;
    /// <summary>
    /// Maps an item's Value to an async check that must return true before the popup closes.
    /// </summary>
    protected Dictionary<object, Func<Task<bool>>>? SelectedActions;

    public override async Task ApplyQueryAttributes()
    {
        try
        {
            // Each parameter falls back to an empty or null default when missing or null.
            HeaderText = GetParameterValue<string>("HeaderText", out var headerText, true) && headerText != null ? headerText : string.Empty;
            SelectionItems = GetParameterValue<ObservableCollection<SelectItem>>("ObservableCollection", out var selectionItems, true) && selectionItems != null ? selectionItems : [];
            SelectedItem = GetParameterValue<SelectItem>("SelectItem", out var selectItem, true) && selectItem != null ? selectItem : null;
            SelectedActions = GetParameterValue<Dictionary<object, Func<Task<bool>>>>("Dictionary", out var actions, true) && actions != null ? actions : [];
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task SelectionChanged(object? selectedItem)
    {
        try
        {
            if (selectedItem is not SelectItem item)
                return;

            // A null Value cannot be a dictionary key, so such items are ignored.
            if (item.Value == null)
                return;

            if (SelectedActions?.TryGetValue(item.Value, out var action) ?? false)
            {
                if (action == null) return;
                // A false result leaves the popup open and the previous selection unchanged.
                if (!(await action()))
                    return;
                await Task.Delay(100);
            }

            // Items whose Value has no action close the popup immediately.
            SelectedItem = item;
            await ClosePopup(SelectedItem);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }

}
