/*
 * Draws a horizontal progress bar with centred text on a GraphicsView. Four bindable properties
 * each forward their new value into one shared nested drawable and call Invalidate, so Draw runs
 * again with the updated state. The view itself holds no drawing logic. The drawable reads
 * Progress as a percentage of the available width.
 */
using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views;
public partial class ProgressBarView : GraphicsView
{
    #region Deps
    /// <summary>
    /// Values that are not a Brush, such as null, are ignored, so the drawable keeps the brush it
    /// already had.
    /// </summary>
    private static void BaseBarColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ProgressBarView control)
            return;
        if (newValue is not Brush barBrushValue)
            return;
        control.Drawing.BaseBarColor = barBrushValue;
        control.Invalidate();
    }

    public Brush BaseBarColor
    {
        get => (Brush)GetValue(BaseBarColorProperty);
        set => SetValue(BaseBarColorProperty, value);
    }
    public static readonly BindableProperty BaseBarColorProperty = BindableProperty.Create(
        propertyName: nameof(BaseBarColor),
        returnType: typeof(Brush),
        declaringType: typeof(ProgressBarView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: BaseBarColorPropertyChanged);


    private static void FillBarColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ProgressBarView control)
            return;
        if (newValue is not Brush barBrushValue)
            return;
        control.Drawing.FillBarColor = barBrushValue;
        control.Invalidate();
    }

    public Brush FillBarColor
    {
        get => (Brush)GetValue(FillBarColorProperty);
        set => SetValue(FillBarColorProperty, value);
    }
    public static readonly BindableProperty FillBarColorProperty = BindableProperty.Create(
        propertyName: nameof(FillBarColor),
        returnType: typeof(Brush),
        declaringType: typeof(ProgressBarView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: FillBarColorPropertyChanged);


    private static void DescriptionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ProgressBarView control)
            return;
        // A null Description fails the string pattern, so the previously drawn text stays in
        // place.
        if (newValue is not string description)
            return;
        control.Drawing.Description = description;
        control.Invalidate();
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
    propertyName: nameof(Description),
    returnType: typeof(string),
    declaringType: typeof(ProgressBarView),
    defaultBindingMode: BindingMode.TwoWay,
    propertyChanged: DescriptionPropertyChanged);


    private static void ProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ProgressBarView control)
            return;
        // Only boxed float values are forwarded; any other type leaves the drawn progress
        // unchanged.
        if (newValue is not float barProgressValue)
            return;
        control.Drawing.Progress = barProgressValue;
        control.Invalidate();
    }

    public float Progress
    {
        get => (float)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
        propertyName: nameof(Progress),
        returnType: typeof(float),
        declaringType: typeof(ProgressBarView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: ProgressPropertyChanged);
    #endregion

    /// <summary>
    /// Shared state read by Draw. The field initializer runs before the constructor body, so the
    /// instance already exists when it is assigned to Drawable.
    /// </summary>
    ProgressBar Drawing = new();

    #region Constructor
    public ProgressBarView()
    {
        InitializeComponent();

        // Property callbacks write into this same instance, so later changes reach the canvas
        // without reassigning Drawable.
        Drawable = Drawing;
    }
    #endregion

    #region Drawable Class
    public class ProgressBar : IDrawable
    {
        /// <summary>
        /// Defaults apply until the matching bindable property first receives a value of the right
        /// type.
        /// </summary>
        public Brush BaseBarColor = Brush.Default;
        public Brush FillBarColor = Brush.Default;
        public float Progress = 0f;
        public string Description = string.Empty;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // Background
            canvas.SetFillPaint(BaseBarColor, dirtyRect);
            // The background covers the whole area first, so the fill and text that follow are
            // painted over it.
            canvas.FillRectangle(dirtyRect);

            // Foreground
            var targetRect = new Rect(dirtyRect.X, dirtyRect.Y, (dirtyRect.Width / 100) * Progress, dirtyRect.Height);
            // Fill width is Width / 100 * Progress, so Progress runs on a 0–100 scale. For
            // example, a width of 300 with Progress 40 gives a 120-wide fill starting at the left
            // edge.
            canvas.SetFillPaint(FillBarColor, targetRect);
            canvas.FillRectangle(targetRect);

            // Text size follows the bar height; a 26-high bar gives a font size of 10.
            canvas.FontSize = dirtyRect.Height / 2.6f;
            // Drawn last, so the text stays visible above both the background and the fill.
            canvas.DrawString(Description, dirtyRect, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
    #endregion
}
