/*
 * Lets a caller place any View into the RightContentContainer element from the XAML through the
 * bindable RightContentView property. The change callback does the copy, after InitializeComponent
 * has built the container.
 */
using CommunityToolkit.Maui.Converters;
using Lernplattform.Logic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace Lernplattform.Maui.Views;

public partial class FrageItemView : ContentView
{

    public static readonly BindableProperty RightContentViewProperty =
        BindableProperty.Create(nameof(RightContentView), typeof(View), typeof(FrageItemView), null, propertyChanged: RightContentViewChanged);

    public View RightContentView
    {
        get => (View)GetValue(RightContentViewProperty);
        set => SetValue(RightContentViewProperty, value);
    }
    /// <summary>
    /// Runs only when the value changes. A null or non-View value returns early, so the container
    /// keeps its last content instead of being emptied.
    /// </summary>
    private static void RightContentViewChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not FrageItemView frageItem) return;
        if (newValue is not View view) return;

        frageItem.RightContentContainer.Content = view;
    }

    public FrageItemView()
    {
        InitializeComponent();
    }
}
