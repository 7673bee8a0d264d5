/*
 * Wires one collapsible help section to a drop-down item of the view model by building binding
 * paths from the item's property name. The header and each extra target follow the item's state,
 * and the header's command is shared across sections with the item as parameter.
 */
using Lernplattform.Maui.Services;
using Plugin.InAppBilling;
using Console = System.Console;

#nullable disable warnings
namespace Lernplattform.Maui.Views;

/// <summary>
/// Page with general information and tutorial
/// </summary>
public partial class BedienungshilfePage : BasePage
{
    /// <summary>
    /// Binds a help section (header, unfoldable content and divider lines) to a drop down item of the view model
    /// </summary>
    private static void BindDropDownSection(
        string item,
        BindableObject header,
        BindableProperty headerUnfoldedProperty,
        BindableProperty headerCommandProperty,
        BindableProperty headerCommandParameterProperty,
        BindableProperty headerTextProperty,
        IEnumerable<(BindableObject Target, BindableProperty Property)> unfoldedTargets,
        VisualElement topLine,
        VisualElement bottomLine)
    {
        // Paths are relative to the binding context, so an item named "Intro" binds to
        // "Intro.IsUnfolded".
        header.SetBinding(headerUnfoldedProperty, new Binding($"{item}.{nameof(DropDownItem.IsUnfolded)}"));
        header.SetBinding(headerCommandProperty, new Binding(nameof(BedienungshilfeViewModel.OpenHeadCommand)));
        header.SetBinding(headerCommandParameterProperty, new Binding(item));
        header.SetBinding(headerTextProperty, new Binding($"{item}.{nameof(DropDownItem.HeaderText)}"));

        // An empty sequence simply leaves only the header bound.
        foreach (var (target, property) in unfoldedTargets)
            target.SetBinding(property, new Binding($"{item}.{nameof(DropDownItem.IsUnfolded)}"));

        // The divider lines are optional; a null line gets no binding.
        topLine?.SetBinding(VisualElement.IsVisibleProperty, new Binding($"{item}.{nameof(DropDownItem.TopLineVisible)}"));
        bottomLine?.SetBinding(VisualElement.IsVisibleProperty, new Binding($"{item}.{nameof(DropDownItem.BottomLineVisible)}"));
    }
}
