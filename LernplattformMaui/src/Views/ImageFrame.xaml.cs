/*
 * Defines a framed image view whose look is controlled through bindable properties. Only
 * Background and BackgroundColor have a change handler here, and it copies the new value onto
 * MainBorder. The other properties have no handler in this class. Their values are stored in the
 * bindable-property system and read back through the typed getters. The constructor must run
 * InitializeComponent before any handler can reach MainBorder.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views;

public partial class ImageFrame : ContentView
{
    /// <summary>
    /// Shares BackgroundPropertyChanged with BackgroundColorProperty, so both routes end up styling
    /// the same border.
    /// </summary>
    public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(
        nameof(Background), typeof(Brush), typeof(ImageFrame),
        null, BindingMode.OneWay,
        propertyChanged: BackgroundPropertyChanged);

    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(
        nameof(BackgroundColor), typeof(Color), typeof(ImageFrame),
        null, BindingMode.OneWay,
        propertyChanged: BackgroundPropertyChanged);

    public static readonly BindableProperty ImageBackgroundColorProperty = BindableProperty.Create(
        nameof(ImageBackgroundColor), typeof(Color), typeof(ImageFrame),
        null, BindingMode.OneWay);

    /// <summary>
    /// The default of 0.2 applies until a value is set or bound.
    /// </summary>
    public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
        nameof(BorderThickness), typeof(double), typeof(ImageFrame),
        0.2, BindingMode.OneWay);

    public static readonly BindableProperty MarginProperty = BindableProperty.Create(
        nameof(Margin), typeof(Thickness), typeof(ImageFrame),
        null, BindingMode.OneWay);

    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(ImageFrame),
        null, BindingMode.OneWay);
    
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
        nameof(TextColor), typeof(Color), typeof(ImageFrame),
        null, BindingMode.OneWay);
    
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
        nameof(ImageSource), typeof(ImageSource), typeof(ImageFrame),
        null, BindingMode.OneWay);

    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
        nameof(IsChecked), typeof(bool), typeof(ImageFrame),
        false, BindingMode.OneWay);

    public static readonly BindableProperty OverlapRightContentViewProperty = BindableProperty.Create(
        nameof(OverlapRightContentView), typeof(bool), typeof(ImageFrame),
        false, BindingMode.OneWay);

    public static readonly BindableProperty RightContentViewProperty = BindableProperty.Create(
        nameof(RightContentView), typeof(View), typeof(ImageFrame),
        null, BindingMode.OneWay);

    /// <summary>
    /// Uses the same name as the inherited VisualElement member, so it hides that member. Code
    /// typed as ImageFrame reaches this bindable property rather than the base one.
    /// </summary>
    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    /// <summary>
    /// Picks the border property by the runtime type of newValue. For example, setting
    /// BackgroundColor to a Color takes the Color branch and sets MainBorder.BackgroundColor. A
    /// null value, or one of any other type, matches neither branch, so the border keeps its
    /// previous background.
    /// </summary>
    private static void BackgroundPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
        if (bindable is not ImageFrame Frame) return;

        if (newValue is Brush Brush) Frame.MainBorder.Background = Brush;
        else if (newValue is Color Color) Frame.MainBorder.BackgroundColor = Color;
    }

    public Color ImageBackgroundColor
    {
        get => (Color)GetValue(ImageBackgroundColorProperty);
        set => SetValue(ImageBackgroundColorProperty, value);
    }

    public double BorderThickness
    {
        get => (double)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }

    /// <summary>
    /// Hides the inherited Margin in the same way as Background, so values set through ImageFrame
    /// go to MarginProperty.
    /// </summary>
    public Thickness Margin {
        get => (Thickness)GetValue(MarginProperty);
        set => SetValue(MarginProperty, value);
    }

    public string? Text {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Declared nullable because the property's default is null.
    /// </summary>
    public Color? TextColor {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public ImageSource? ImageSource {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }
    public bool IsChecked {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }
    public bool OverlapRightContentView {
        get => (bool)GetValue(OverlapRightContentViewProperty);
        set => SetValue(OverlapRightContentViewProperty, value);
    }
    public View RightContentView {
        get => (View)GetValue(RightContentViewProperty);
        set => SetValue(RightContentViewProperty, value);
    }
    
    /// <summary>
    /// InitializeComponent creates MainBorder. Property-changed callbacks that fire before it has
    /// run would find no border to update.
    /// </summary>
    public ImageFrame() {
        InitializeComponent();
    }
}
