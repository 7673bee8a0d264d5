/*
 * Renders a round progress gauge as an open arc, with a large value label in the middle and a
 * smaller description line below it. Each bindable property has a change handler that copies the
 * new value into the matching field of the nested RoundProgressBar and then calls Invalidate, so
 * the view calls Draw again with the updated state. The RoundProgressBar instance holds all
 * drawing state; it is created with the view and assigned as its Drawable in the constructor. Draw
 * reads every field on each pass and may write computed font sizes back into it.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace Lernplattform.Maui.Views;

public partial class LernstandView : GraphicsView
{
    /// <summary>
    /// Draw scales this by 2.2 degrees per unit, so 0 to 100 spans the full 220-degree background
    /// track; the handler passes any int through unchanged.
    /// </summary>
    public static readonly BindableProperty ProgressProperty =
    BindableProperty.Create(nameof(Progress), typeof(int), typeof(LernstandView), null, propertyChanged: ProgressPropertyChanged);

    /// <summary>
    /// Same pattern as every handler in this class: a bindable that isn't a LernstandView, or a
    /// value of the wrong type, is ignored and the previous drawing field stays in place. Otherwise
    /// the value is copied into Drawing and Invalidate schedules a redraw.
    /// </summary>
    private static void ProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        if (newValue is not int newProgress)
        {
            return;
        }

        view.Drawing.ProgressInt = newProgress;

        view.Invalidate();
    }

    public int Progress
    {
        get { return (int)GetValue(ProgressProperty); }
        set { SetValue(ProgressProperty, value); }
    }

    /// <summary>
    /// A non-blank string replaces the computed "N%" label. A null value is ignored by the handler,
    /// so the earlier text stays; an empty string is copied and makes Draw fall back to the
    /// percentage.
    /// </summary>
    public static readonly BindableProperty ProgressTextProperty =
    BindableProperty.Create(nameof(ProgressText), typeof(string), typeof(LernstandView), null, propertyChanged: ProgressTextPropertyChanged);

    private static void ProgressTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newText = newValue as string;
        if (newText == null)
        {
            return;
        }

        view.Drawing.ProgressText = newText;

        view.Invalidate();
    }

    public string ProgressText
    {
        get { return (string)GetValue(ProgressTextProperty); }
        set { SetValue(ProgressTextProperty, value); }
    }

    /// <summary>
    /// Used both as stroke width and as an inset: Draw subtracts it from the arc's bounding box and
    /// shifts the origin by half of it, using integer division, so 9 shifts by 4.
    /// </summary>
    public static readonly BindableProperty ThicknessProperty =
    BindableProperty.Create(nameof(Thickness), typeof(int), typeof(LernstandView), null, propertyChanged: ThicknessPropertyChanged);

    private static void ThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        if (newValue is not int newThickness)
        {
            return;
        }

        view.Drawing.Thickness = newThickness;

        view.Invalidate();
    }

    public int Thickness
    {
        get { return (int)GetValue(ThicknessProperty); }
        set { SetValue(ThicknessProperty, value); }
    }

    /// <summary>
    /// A value of 0 lets Draw derive the size from the arc height instead.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty =
    BindableProperty.Create(nameof(FontSize), typeof(float), typeof(LernstandView), null, propertyChanged: FontSizePropertyChanged);

    private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        if (newValue is not float newFontSize)
        {
            return;
        }

        view.Drawing.FontSize = newFontSize;

        view.Invalidate();
    }

    public float FontSize
    {
        get { return (float)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }

    /// <summary>
    /// Size of the description line; 0 again means Draw derives it from the arc height.
    /// </summary>
    public static readonly BindableProperty FontSizeDecriptionProperty =
    BindableProperty.Create(nameof(FontSizeDecription), typeof(float), typeof(LernstandView), null, propertyChanged: FontSizeDecriptionPropertyChanged);

    private static void FontSizeDecriptionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        if (newValue is not float newFontSize)
        {
            return;
        }

        view.Drawing.FontSizeDecription = newFontSize;

        view.Invalidate();
    }

    public float FontSizeDecription
    {
        get { return (float)GetValue(FontSizeDecriptionProperty); }
        set { SetValue(FontSizeDecriptionProperty, value); }
    }

    /// <summary>
    /// Start, middle and end colors are alternatives for the progress arc, picked by value band in
    /// Draw, while ProgressLeftColor paints the full background track beneath it.
    /// </summary>
    public static readonly BindableProperty ProgressStartColorProperty =
    BindableProperty.Create(nameof(ProgressStartColor), typeof(Color), typeof(LernstandView), null, propertyChanged: ProgressStartColorPropertyChanged);

    private static void ProgressStartColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newColor = newValue as Color;
        if (newColor == null)
        {
            return;
        }

        view.Drawing.ProgressStartColor = newColor;

        view.Invalidate();
    }

    public Color ProgressStartColor
    {
        get { return (Color)GetValue(ProgressStartColorProperty); }
        set { SetValue(ProgressStartColorProperty, value); }
    }

    public static readonly BindableProperty ProgressMiddleColorProperty =
    BindableProperty.Create(nameof(ProgressMiddleColor), typeof(Color), typeof(LernstandView), null, propertyChanged: ProgressMiddleColorPropertyChanged);

    private static void ProgressMiddleColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newColor = newValue as Color;
        if (newColor == null)
        {
            return;
        }

        view.Drawing.ProgressMiddleColor = newColor;

        view.Invalidate();
    }

    public Color ProgressMiddleColor
    {
        get { return (Color)GetValue(ProgressMiddleColorProperty); }
        set { SetValue(ProgressMiddleColorProperty, value); }
    }

    public static readonly BindableProperty ProgressEndColorProperty =
    BindableProperty.Create(nameof(ProgressEndColor), typeof(Color), typeof(LernstandView), null, propertyChanged: ProgressEndColorPropertyChanged);

    private static void ProgressEndColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newColor = newValue as Color;
        if (newColor == null)
        {
            return;
        }

        view.Drawing.ProgressEndColor = newColor;

        view.Invalidate();
    }

    public Color ProgressEndColor
    {
        get { return (Color)GetValue(ProgressEndColorProperty); }
        set { SetValue(ProgressEndColorProperty, value); }
    }

    public static readonly BindableProperty ProgressLeftColorProperty =
    BindableProperty.Create(nameof(ProgressLeftColor), typeof(Color), typeof(LernstandView), null, propertyChanged: ProgressLeftColorPropertyChanged);

    private static void ProgressLeftColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newColor = newValue as Color;
        if (newColor == null)
        {
            return;
        }

        view.Drawing.ProgressLeftColor = newColor;

        view.Invalidate();
    }

    public Color ProgressLeftColor
    {
        get { return (Color)GetValue(ProgressLeftColorProperty); }
        set { SetValue(ProgressLeftColorProperty, value); }
    }

    /// <summary>
    /// Used for both the value label and the description line.
    /// </summary>
    public static readonly BindableProperty TextColorProperty =
    BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LernstandView), null, propertyChanged: TextColorPropertyChanged);

    private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newColor = newValue as Color;
        if (newColor == null)
        {
            return;
        }

        view.Drawing.TextColor = newColor;

        view.Invalidate();
    }

    public Color TextColor
    {
        get { return (Color)GetValue(TextColorProperty); }
        set { SetValue(TextColorProperty, value); }
    }

    /// <summary>
    /// Drawn in the lower part of the gauge, below the value label.
    /// </summary>
    public static readonly BindableProperty DescriptionTextProperty =
    BindableProperty.Create(nameof(DescriptionText), typeof(string), typeof(LernstandView), null, propertyChanged: DescriptionTextPropertyChanged);

    private static void DescriptionTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = bindable as LernstandView;
        if (view == null)
        {
            return;
        }

        var newText = newValue as string;
        if (newText == null)
        {
            return;
        }

        view.Drawing.DescriptionText = newText;

        view.Invalidate();
    }

    public string DescriptionText
    {
        get { return (string)GetValue(DescriptionTextProperty); }
        set { SetValue(DescriptionTextProperty, value); }
    }

    /// <summary>
    /// Every property handler writes into this object and Draw reads from it. As a field
    /// initializer it already exists before the constructor body runs.
    /// </summary>
    private readonly RoundProgressBar Drawing = new();

    public LernstandView()
    {
        InitializeComponent();
        // Without this assignment the view has no drawable, and Invalidate would have nothing to
        // render.
        Drawable = Drawing;
    }

    /// <summary>
    /// Plain mutable fields set by the outer view's handlers. Colors and the description start with
    /// values so Draw has something to use before any property is set.
    /// </summary>
    public class RoundProgressBar : IDrawable
    {
        public Color ProgressStartColor = Color.FromInt(0);
        public Color ProgressMiddleColor = Color.FromInt(0);
        public Color ProgressEndColor = Color.FromInt(0);
        public Color ProgressLeftColor = Color.FromInt(0);
        public Color TextColor = Color.FromInt(0);
        public string DescriptionText = string.Empty;
        public int ProgressInt;
        public string ProgressText;
        public int Thickness;
        public float FontSizeDecription;
        public float FontSize;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // The shorter side sets the gauge size so the arc stays round, and the extra width
            // becomes a horizontal offset split on both sides. Example: 200x150 with Thickness 10
            // gives answerPercent 150, answeroffset 50, answerWidth and answerHeight 140, X = 5 +
            // 25 = 30 and Y = 5 + 2 = 7.
            float answerPercent = dirtyRect.Width < dirtyRect.Height ? dirtyRect.Width : dirtyRect.Height;
            float answeroffset = dirtyRect.Width - answerPercent;
            float answerWidth = (dirtyRect.Width - answeroffset) - Thickness;
            float answerHeight = answerPercent - Thickness;
            float X = (Thickness / 2) + (answeroffset / 2);
            float Y = (Thickness / 2) + 2;

            canvas.StrokeColor = this.ProgressLeftColor;
            canvas.StrokeSize = Thickness;

            // Background track: a clockwise arc from 200 to -20 degrees, 220 degrees long and open
            // at the bottom. It is drawn first so the progress arc paints over it.
            canvas.DrawArc(X, Y, answerWidth, answerHeight, 200, -20, true, false);

            // Values below 33 use the start color, 33 to 65 the middle color, and 66 or more,
            // including anything above 100, the end color. For example, 50 falls in the middle
            // band.
            if (ProgressInt < 33)
            {
                canvas.StrokeColor = this.ProgressStartColor;
            }
            else if (ProgressInt >= 33 && ProgressInt < 66)
            {
                canvas.StrokeColor = this.ProgressMiddleColor;
            }
            else
            {
                canvas.StrokeColor = this.ProgressEndColor;
            }
            
            canvas.StrokeSize = Thickness;

            // At 2.2 degrees per unit, 50 gives an end angle of 200 - 110 = 90 and 100 gives -20,
            // matching the track's end. The cast truncates, so 33 gives 72.6, then 72, and an end
            // angle of 128.
            double answerValue = 2.2 * ProgressInt;
            canvas.DrawArc(X, Y, answerWidth, answerHeight, 200, 200 - (int)answerValue, true, false);

            // A zero size is replaced by one derived from the arc height and written back to the
            // field. Later draws keep that first result even after a resize, until a nonzero
            // FontSize is set. With answerHeight 140 this is about 41.2.
            if (FontSize==0)
            {
                FontSize = answerHeight / 3.4f;
            }
            // Centers the label's font size on the gauge's vertical middle: 75 - 20.6 ≈ 54.4 in
            // the example.
            float FontY = (answerPercent*0.5f) - (FontSize/2);
            canvas.FontColor = TextColor;
            canvas.FontSize = FontSize;

            // A null or blank ProgressText falls back to the number with a percent sign, for
            // example "50%".
            var answerText = string.IsNullOrWhiteSpace(ProgressText) ? ProgressInt.ToString()+"%" : ProgressText;
            // The text box spans the full view width, so the label is centered horizontally even
            // when the arc is offset; its height is a quarter of the arc height, 35 in the
            // example.
            canvas.DrawString(answerText, 0, FontY, dirtyRect.Width, answerHeight / 4, HorizontalAlignment.Center, VerticalAlignment.Center);

            // Same write-back as for FontSize: 140 / 5 = 28 in the example.
            if (FontSizeDecription == 0) 
            {
                FontSizeDecription = answerHeight / 5;
            }
            // Places the description below center, at 65% of the gauge size plus half its font
            // size: 97.5 + 14 = 111.5 in the example.
            float FontYDecription = (answerPercent*0.65f) + (FontSizeDecription/2);

            canvas.FontColor = TextColor;
            canvas.FontSize = FontSizeDecription;

            canvas.DrawString(DescriptionText, 0, FontYDecription, dirtyRect.Width, answerHeight / 4, HorizontalAlignment.Center, VerticalAlignment.Center);

        }
    }
}
