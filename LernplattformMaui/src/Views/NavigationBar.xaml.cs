/*
 * A reusable header view: it shows a headline label and optional left and right image buttons,
 * with a content area below them, and is driven entirely through bindable properties. Each
 * property has a static change callback. The callback checks that the target is a NavigationBar
 * and that the new value has the expected type, then copies it onto an element created by
 * InitializeComponent. Values of the wrong type, including null, are ignored, so the element keeps
 * its previous state. OverlapNavigation and ContentHeight together shape MainGrid: one moves the
 * content in or out of the header row, the other rebuilds the row heights.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;

namespace Lernplattform.Maui.Views;

public partial class NavigationBar : ContentView
{
    /// <summary>
    /// One-way by default, so a binding source can set the headline but the view never writes it
    /// back.
    /// </summary>
    public static readonly BindableProperty HeadlineProperty =
        BindableProperty.Create(
            propertyName: "Headline",
            returnType: typeof(string),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: HeadlinePropertyChanged);

    private static void HeadlinePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The same callback can only be reached through this property, but the pattern match also
        // gives a typed reference to reach the named child elements.
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        // Setting Headline to null returns here, so the label keeps showing the last text instead
        // of being cleared.
        if (newValue is not string headline)
        {
            return;
        }

        navigationBar.HeadlineLabel.Text = headline;
    }
    /// <summary>
    /// The CLR wrapper only reads and writes the bindable store, so the callback above does the
    /// actual UI work whether the value comes from code, XAML or a binding.
    /// </summary>
    public string Headline
    {
        get => (string)GetValue(HeadlineProperty);
        set => SetValue(HeadlineProperty, value);
    }

    public static readonly BindableProperty RightButtonVisibleProperty =
        BindableProperty.Create(
            propertyName: "RightButtonVisible",
            returnType: typeof(bool),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: RightButtonVisiblePropertyChanged);

    private static void RightButtonVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        // A non-bool value, such as a null default, is skipped, so the button keeps the visibility
        // declared in markup until a real bool arrives.
        if (newValue is not bool rightButtonVisible)
        {
            return;
        }

        navigationBar.RightButton.IsVisible = rightButtonVisible;
    }
    public bool RightButtonVisible
    {
        get => (bool)GetValue(RightButtonVisibleProperty);
        set => SetValue(RightButtonVisibleProperty, value);
    }

    public static readonly BindableProperty RightButtonIconProperty =
        BindableProperty.Create(
            propertyName: "RightButtonIcon",
            returnType: typeof(string),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: RightButtonIconPropertyChanged);

    private static void RightButtonIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        if (newValue is not string rightButtonIcon)
        {
            return;
        }

        // The string is converted implicitly to an image source. A null icon is ignored rather
        // than removing the current image.
        navigationBar.RightButton.Source = rightButtonIcon;
    }
    public string RightButtonIcon
    {
        get => (string)GetValue(RightButtonIconProperty);
        set => SetValue(RightButtonIconProperty, value);
    }

    public static readonly BindableProperty RightButtonCommandProperty =
        BindableProperty.Create(
            propertyName: "RightButtonCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: RightButtonCommandPropertyChanged);

    private static void RightButtonCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        // Assigning null to RightButtonCommand stops here, so the recognizer keeps the previous
        // command and taps still run it.
        if (newValue is not ICommand rightButtonCommand)
        {
            return;
        }

        // The command goes on the tap gesture recognizer, not on the image, so a tap on the right
        // button area calls its Execute.
        navigationBar.RightTapGestureRecognizer.Command = rightButtonCommand;
    }
    public ICommand RightButtonCommand
    {
        get => (ICommand)GetValue(RightButtonCommandProperty);
        set => SetValue(RightButtonCommandProperty, value);
    }

    public static readonly BindableProperty LeftButtonVisibleProperty =
        BindableProperty.Create(
            propertyName: "LeftButtonVisible",
            returnType: typeof(bool),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: LeftButtonVisiblePropertyChanged);

    private static void LeftButtonVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        if (newValue is not bool leftButtonVisible)
        {
            return;
        }

        // Works like the right-button visibility callback, applied to LeftButton.
        navigationBar.LeftButton.IsVisible = leftButtonVisible;
    }
    public bool LeftButtonVisible
    {
        get => (bool)GetValue(LeftButtonVisibleProperty);
        set => SetValue(LeftButtonVisibleProperty, value);
    }

    public static readonly BindableProperty LeftButtonIconProperty =
        BindableProperty.Create(
            propertyName: "LeftButtonIcon",
            returnType: typeof(string),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: LeftButtonIconPropertyChanged);

    private static void LeftButtonIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        if (newValue is not string leftButtonIcon)
        {
            return;
        }

        // Works like the right icon callback: a null icon leaves the current left image in place.
        navigationBar.LeftButton.Source = leftButtonIcon;
    }
    public string LeftButtonIcon
    {
        get => (string)GetValue(LeftButtonIconProperty);
        set => SetValue(LeftButtonIconProperty, value);
    }

    public static readonly BindableProperty LeftButtonCommandProperty =
        BindableProperty.Create(
            propertyName: "LeftButtonCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: LeftButtonCommandPropertyChanged);

    private static void LeftButtonCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        if (newValue is not ICommand leftButtonCommand)
        {
            return;
        }

        // The left button's taps run this command through LeftTapGestureRecognizer, which mirrors
        // the right-hand wiring.
        navigationBar.LeftTapGestureRecognizer.Command = leftButtonCommand;
    }
    public ICommand LeftButtonCommand
    {
        get => (ICommand)GetValue(LeftButtonCommandProperty);
        set => SetValue(LeftButtonCommandProperty, value);
    }

    public static readonly BindableProperty ContentViewProperty =
        BindableProperty.Create(
            propertyName: "ContentView",
            returnType: typeof(View),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: ContentViewChanged);

    /// <summary>
    /// Hosts a caller-supplied view inside ContentContainer, so pages can place their own layout
    /// under the header.
    /// </summary>
    private static void ContentViewChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        // Setting ContentView to null does not empty the container, because only a View passes
        // this check.
        if (newValue is not View contentView)
        {
            return;
        }

        navigationBar.ContentContainer.Content = contentView;
    }
    public View ContentView
    {
        get => (View)GetValue(ContentViewProperty);
        set => SetValue(ContentViewProperty, value);
    }

    /// <summary>
    /// This is the only property here with a non-null default (false) and two-way binding. Its
    /// default is the non-overlapping layout, and a change can flow back to a bound source.
    /// </summary>
    public static readonly BindableProperty OverlapNavigationProperty =
        BindableProperty.Create(
            propertyName: "OverlapNavigation",
            returnType: typeof(bool),
            declaringType: typeof(NavigationBar),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OverlapNavigationPropertyChanged);

    private static void OverlapNavigationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }
        if (newValue is not bool overlapNavigation)
        {
            return;
        }

        // Example: with true, the container starts at row 0 and spans 2 rows, so the content fills
        // the whole grid and sits under the header row. With false, it occupies only row 1, below
        // the header.
        if (overlapNavigation)
        {
            Grid.SetRowSpan(navigationBar.ContentContainer, 2);
            Grid.SetRow(navigationBar.ContentContainer, 0);
            return;
        }

        Grid.SetRowSpan(navigationBar.ContentContainer, 1);
        Grid.SetRow(navigationBar.ContentContainer, 1);
    }
    public bool OverlapNavigation
    {
        get => (bool)GetValue(OverlapNavigationProperty);
        set => SetValue(OverlapNavigationProperty, value);
    }

    /// <summary>
    /// Two-way like OverlapNavigation. The value is meant to be the total grid height, from which
    /// the header row is subtracted.
    /// </summary>
    public static readonly BindableProperty ContentHeightProperty =
        BindableProperty.Create(
            propertyName: "ContentHeight",
            returnType: typeof(double),
            declaringType: typeof(NavigationBar),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ContentHeightPropertyChanged);

    private static void ContentHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not NavigationBar navigationBar)
        {
            return;
        }

        if (newValue is not double contentHeight)
        {
            return;
        }

        // The whole row list is replaced on every change, so any row definitions from markup are
        // discarded. The header row stays fixed at 55 and the second row gets the rest. For
        // example, a ContentHeight of 800 gives rows of 55 and 745. The row indices used by
        // OverlapNavigation assume these two rows.
        navigationBar.MainGrid.RowDefinitions =
        [
            new RowDefinition(55),
            new RowDefinition(contentHeight - 55)
        ];
    }
    public double ContentHeight
    {
        get => (double)GetValue(ContentHeightProperty);
        set => SetValue(ContentHeightProperty, value);
    }

    public NavigationBar()
    {
        // Builds the child elements that every callback writes to. Property values can then be
        // applied to this instance and reach HeadlineLabel, the buttons, ContentContainer and
        // MainGrid.
        InitializeComponent();
    }
}
