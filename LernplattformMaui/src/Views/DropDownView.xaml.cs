/*
 * Builds a foldable view from XAML-named elements: bindable properties hold a header, a body, a
 * visibility flag, a tap command and its parameter. Each change callback copies the new value onto
 * one named element: HiddenView, HeaderContent or ClickAble. The state lives in the bindable store
 * and in those elements. Each callback returns early on a mistyped value, and all but IsUnfolded
 * also return early on null, so an earlier header, body, command or parameter stays in place
 * rather than being cleared.
 */
using Lernplattform.Logic;
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace Lernplattform.Maui.Views;
public partial class DropDownView : ContentView
{

    /// <summary>
    /// A null default does not fire the callback, so HiddenView keeps whatever content its XAML
    /// gives it until a View is assigned.
    /// </summary>
    public static readonly BindableProperty ContentViewProperty =
        BindableProperty.Create(nameof(ContentView), typeof(View), typeof(DropDownView), null, propertyChanged: ContentViewChanged);

    /// <summary>
    /// Defaults to false, and the callback runs only when the value changes, so the body's starting
    /// visibility comes from the XAML markup rather than from this default.
    /// </summary>
    public static readonly BindableProperty IsUnfoldedProperty =
        BindableProperty.Create(nameof(IsUnfolded), typeof(bool), typeof(DropDownView), false, propertyChanged: IsUnfoldedPropertyChanged);

    public static readonly BindableProperty HeaderViewProperty =
        BindableProperty.Create(nameof(HeaderView), typeof(View), typeof(DropDownView), null, propertyChanged: HeaderViewPropertyChanged);

    /// <summary>
    /// Has no change callback, so assigning it does not update any child element in this class.
    /// </summary>
    public static readonly BindableProperty SetCommandProperty =
        BindableProperty.Create(nameof(SetCommand), typeof(ICommand), typeof(DropDownView), null);

    public static readonly BindableProperty TapGestureRecognizerProperty =
        BindableProperty.Create(nameof(TapGestureRecognizer), typeof(ICommand), typeof(DropDownView), null, propertyChanged: TapGestureRecognizerPropertyChanged);

    public static readonly BindableProperty TapGestureParameterProperty =
        BindableProperty.Create(nameof(TapGestureParameter), typeof(object), typeof(DropDownView), null, propertyChanged: TapGestureParameterPropertyChanged);
    public View ContentView
    {
        get => (View)GetValue(ContentViewProperty);
        set => SetValue(ContentViewProperty, value);
    }

    /// <summary>
    /// Moves the new View into HiddenView. A null or non-View value returns early and leaves the
    /// previous body in place.
    /// </summary>
    private static void ContentViewChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DropDownView dropDownView) return;
        if (newValue is not View view) return;

        dropDownView.HiddenView.Content = view;
    }

    public bool IsUnfolded
    {
        get => (bool)GetValue(IsUnfoldedProperty);
        set => SetValue(IsUnfoldedProperty, value);
    }

    /// <summary>
    /// Assigning true makes HiddenView visible and false hides it; nothing else in the layout is
    /// touched here.
    /// </summary>
    static void IsUnfoldedPropertyChanged(BindableObject binable, object oldValue, object newValue)
    {
        if (binable is not DropDownView dropDownView) return;
        if (newValue is not bool isUnfolded) return;

        dropDownView.HiddenView.IsVisible = isUnfolded;
    }

    public View HeaderView
    {
        get => (View)GetValue(HeaderViewProperty);
        set => SetValue(HeaderViewProperty, value);
    }

    /// <summary>
    /// Puts the new View into HeaderContent. Null is ignored, so the old header cannot be removed
    /// by clearing the property.
    /// </summary>
    public static void HeaderViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DropDownView dropDownView) return;
        if (newValue is not View headerView) return;

        dropDownView.HeaderContent.Content = headerView;
    }



    public ICommand SetCommand
    {
        get => (ICommand)GetValue(SetCommandProperty);
        set => SetValue(SetCommandProperty, value);
    }

    public ICommand TapGestureRecognizer
    {
        get => (ICommand)GetValue(TapGestureRecognizerProperty);
        set => SetValue(TapGestureRecognizerProperty, value);
    }

    /// <summary>
    /// Hands the command to ClickAble. Assigning null returns early, so the previously set command
    /// stays attached.
    /// </summary>
    private static void TapGestureRecognizerPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DropDownView dropDownView) return;
        if (newValue is not ICommand command) return;

        dropDownView.ClickAble.Command = command;
    }

    public object TapGestureParameter
    {
        get => GetValue(TapGestureParameterProperty);
        set => SetValue(TapGestureParameterProperty, value);
    }

    /// <summary>
    /// Forwards any non-null value to ClickAble as its command parameter. Null is skipped, so
    /// ClickAble keeps the last parameter it was given.
    /// </summary>
    private static void TapGestureParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DropDownView dropDownView) return;
        if (newValue is null) return;

        dropDownView.ClickAble.CommandParameter = newValue;
    }

    /// <summary>
    /// InitializeComponent creates HiddenView, HeaderContent and ClickAble, which every change
    /// callback writes to, so it must run before any property is set.
    /// </summary>
    public DropDownView()
    {
        InitializeComponent();
    }

}
