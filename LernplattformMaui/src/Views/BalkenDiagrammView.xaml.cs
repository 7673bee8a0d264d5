/*
 * Draws a weekly learning chart with one stacked bar per entry showing correct and wrong answers
 * against a left axis, plus a score line against a right axis and date labels under each column.
 * Each bindable property's change callback copies the new value into the single nested drawing
 * object and calls Invalidate, so the GraphicsView repaints through Draw. Draw works out both axis
 * maxima from the current list first, then draws grid and axis labels, then bars, score points and
 * day labels in that order, using fixed coordinates: a plot 350 units wide and 500 tall between y
 * 15 and 515, centered horizontally.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views;

public partial class BalkenDiagrammView : GraphicsView
{
    /// <summary>
    /// StandardColor is used for the grid lines, the left axis with its labels, the total above
    /// each bar and the day labels.
    /// </summary>
    public static readonly BindableProperty StandardColorProperty = BindableProperty.Create("StandardColor", typeof(Color), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: StandardColorPropertyChanged);
    private static void StandardColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        // A null or non-Color value returns early, so clearing the property leaves the drawing's
        // last color in place; every callback below follows the same pattern.
        if (newValue is not Color value) return;
        balkenDiagrammView.Drawing.StandardColor = value;
        balkenDiagrammView.Invalidate();
    }
    public Color StandardColor
    {
        get => (Color)GetValue(StandardColorProperty); 
        set => SetValue(StandardColorProperty, value);
    }

    /// <summary>
    /// WrongColor fills the upper segment of each stacked bar, which stands for the False count.
    /// </summary>
    public static readonly BindableProperty WrongColorProperty = BindableProperty.Create("WrongColor", typeof(Color), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: WrongColorPropertyChanged);
    private static void WrongColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        if (newValue is not Color value) return;
        balkenDiagrammView.Drawing.WrongColor = value;
        balkenDiagrammView.Invalidate();
    }
    public Color WrongColor
    {
        get => (Color)GetValue(WrongColorProperty);
        set => SetValue(WrongColorProperty, value);
    }

    /// <summary>
    /// CorrectColor fills the lower segment of each bar, which starts at the baseline and stands
    /// for the Correct count.
    /// </summary>
    public static readonly BindableProperty CorrectColorProperty = BindableProperty.Create("CorrectColor", typeof(Color), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: CorrectColorPropertyChanged);
    private static void CorrectColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        if (newValue is not Color value) return;
        balkenDiagrammView.Drawing.CorrectColor = value;
        balkenDiagrammView.Invalidate();
    }
    public Color CorrectColor
    {
        get => (Color)GetValue(CorrectColorProperty); 
        set => SetValue(CorrectColorProperty, value);
    }

    public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create("BackgroundImage", typeof(string), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: BackgroundImagePropertyChanged);
    private static void BackgroundImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        if (newValue is not string value) return;
        balkenDiagrammView.Drawing.GraphBackgroundImage = value;
        balkenDiagrammView.Invalidate();
    }
    public string BackgroundImage
    {
        get => (string)GetValue(BackgroundImageProperty); 
        set => SetValue(BackgroundImageProperty, value);
    }

    /// <summary>
    /// LernstandColor is used for the right axis, its labels, the score dots and the lines that
    /// join them.
    /// </summary>
    public static readonly BindableProperty LernstandColorProperty = BindableProperty.Create("LernstandColor", typeof(Color), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: LernstandColorPropertyChanged);
    private static void LernstandColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        if (newValue is not Color value) return;
        balkenDiagrammView.Drawing.LernstandColor = value;
        balkenDiagrammView.Invalidate();
    }
    public Color LernstandColor
    {
        get => (Color)GetValue(LernstandColorProperty); 
        set => SetValue(LernstandColorProperty, value);
    }

    /// <summary>
    /// A field initializer runs before the constructor body, so callbacks fired while
    /// InitializeComponent applies XAML values already find this instance.
    /// </summary>
    private readonly BalkenDiagrammDrawing Drawing = new();

    public static readonly BindableProperty WochenStatistikProperty = BindableProperty.Create("WochenStatistik", typeof(List<Tageswert>), typeof(BalkenDiagrammView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: WochenStatistikPropertyChanged);
    private static void WochenStatistikPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BalkenDiagrammView balkenDiagrammView = bindable as BalkenDiagrammView;
        if (balkenDiagrammView == null) return;

        // The drawing keeps the assigned list itself rather than a copy.
        if (newValue is not List<Tageswert> value) return;
        balkenDiagrammView.Drawing.CurrentStats = value;
        balkenDiagrammView.Invalidate();
    }
    public List<Tageswert> WochenStatistik
    {
        get => (List<Tageswert>)GetValue(WochenStatistikProperty);
        set => SetValue(WochenStatistikProperty, value);
    }

    public BalkenDiagrammView()
    {
        InitializeComponent();
        // With this assignment, every Invalidate from the callbacks makes the GraphicsView call
        // Drawing.Draw.
        Drawable = Drawing;
    }

    /// <summary>
    /// Holds plain public fields that the view's callbacks write and Draw reads; until a property
    /// is set, the field's initial value is used.
    /// </summary>
    public class BalkenDiagrammDrawing : IDrawable
    {

        /// <summary>
        /// With the empty default, Draw still runs: the question axis comes out as 10, the score
        /// axis as 0, and the loops draw no bars, points or labels.
        /// </summary>
        public List<Tageswert> CurrentStats = new();
        public Color LernstandColor = Color.FromInt(0);
        public string GraphBackgroundImage = string.Empty;
        public Color StandardColor = Color.FromInt(0);
        public Color WrongColor = Color.FromInt(0);
        public Color CorrectColor = Color.FromInt(0);

        /// <summary>
        /// When non-null, this image is drawn below the chart at the end of Draw.
        /// </summary>
        public Microsoft.Maui.Graphics.IImage image;

        /// <summary>
        /// The method is async only for the await in the catch; all drawing runs synchronously
        /// before it returns.
        /// </summary>
        public async void Draw(ICanvas canvas, RectF dirtyRect)
        {
            try
            {
                // Example: if the largest Correct+False total is 23, the axis top is 30 and
                // displayIntervall is 6, giving left labels 30, 24, 18, 12, 6 and 0.
                var maxFraegen = BearbeiteteFragenLinie(CurrentStats);
                var displayIntervall = maxFraegen / 5;
                var maxlernstand = LernstandAchseBerechnen(CurrentStats);
                var maxlernstandIntervall = maxlernstand / 5;

                // 350 / 8 = 43.75, so the plot width holds eight column slots and column i is
                // centered at offset + 43.75 * (i + 1).
                var columnSpacing = 43.75f;

                // This is the left edge of the 350-wide plot when it is centered in the available
                // width.
                var mitte = (dirtyRect.Width - 350) / 2;

                // These values are pixels per unit: with an axis top of 30 each question is about
                // 16.7 units tall, and with a score axis of 50 each score point is 10 units.
                float maxFragenSize = 500 / maxFraegen;
                float maxlernstandSize = 500 / maxlernstand;

                canvas.StrokeColor = StandardColor;
                canvas.FontColor = StandardColor;
                canvas.StrokeSize = 1;
                canvas.FontSize = 7.8f;

                #region Hintergrund
                // The five grid lines sit 100 units apart, matching the five label steps; the top
                // of the plot at 15 has only the axis ends.
                canvas.DrawLine(mitte, 115, 350 + mitte, 115);
                canvas.DrawLine(mitte, 215, 350 + mitte, 215);
                canvas.DrawLine(mitte, 315, 350 + mitte, 315);
                canvas.DrawLine(mitte, 415, 350 + mitte, 415);
                canvas.DrawLine(mitte, 515, 350 + mitte, 515);

                canvas.DrawLine(mitte, 15, mitte, 515);

                // Labels sit at 15, 100, 200, 300 and 400, and the bottom "0" is top-aligned at
                // 500 so it lands near the baseline.
                canvas.DrawString(maxFraegen.ToString(), mitte, 15, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxFraegen - displayIntervall * 1).ToString(), mitte, 100, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxFraegen - displayIntervall * 2).ToString(), mitte, 200, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxFraegen - displayIntervall * 3).ToString(), mitte, 300, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxFraegen - displayIntervall * 4).ToString(), mitte, 400, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString("0", mitte, 500, 22, 22, HorizontalAlignment.Center, VerticalAlignment.Top);

                canvas.StrokeColor = LernstandColor;
                canvas.FontColor = LernstandColor;

                canvas.DrawLine(350 + mitte, 15, 350 + mitte, 515);

                // The right-axis labels sit at mitte + 330, just left of the right axis line at
                // mitte + 350.
                canvas.DrawString(maxlernstand.ToString(), 315 + mitte + 15, 15, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxlernstand - maxlernstandIntervall * 1).ToString(), 315 + mitte + 15, 100, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxlernstand - maxlernstandIntervall * 2).ToString(), 315 + mitte + 15, 200, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxlernstand - maxlernstandIntervall * 3).ToString(), 315 + mitte + 15, 300, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString((maxlernstand - maxlernstandIntervall * 4).ToString(), 315 + mitte + 15, 400, 20, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString("0", 315 + mitte + 15, 500, 22, 22, HorizontalAlignment.Center, VerticalAlignment.Top);
                #endregion

                // StandardColor is restored so the bar totals and day labels use it; DrawLernstand
                // sets its own stroke and fill, and the font color stays StandardColor through all
                // three calls.
                canvas.StrokeColor = StandardColor;
                canvas.FontColor = StandardColor;
                // Bars are drawn before the score, so the score dots and line appear on top of
                // them.
                DrawFragenStatistic(canvas, CurrentStats, columnSpacing, maxFragenSize, mitte + 20);
                DrawLernstand(canvas, CurrentStats, columnSpacing, maxlernstandSize, mitte + 20);
                DrawWochenTage(canvas, CurrentStats, columnSpacing, maxFragenSize, mitte + 20);

                if (image != null)
                {
                    // The image starts at y 510, near the baseline, and is stretched to the full
                    // width.
                    canvas.DrawImage(image, 0, 510, dirtyRect.Width, dirtyRect.Height);
                }
            }
            catch (Exception e)
            {
                // Any exception from drawing is passed to Context.ReportException instead of
                // leaving Draw.
                await Context.ReportException(e, true);
            }
        }
        /// <summary>
        /// Here x is the column spacing, y is the pixel height per question and offset is the x of
        /// the first slot's left edge.
        /// </summary>
        public void DrawFragenStatistic(ICanvas canvas, IEnumerable<Tageswert> stats, float x, float y, float offset)
        {
            for (int i = 0; i < stats.Count(); i++)
            {
                var element = stats.ElementAt(i);

                canvas.FillColor = CorrectColor;
                // The negative height makes the rectangle grow upward from the baseline at 515;
                // its width is three quarters of the spacing, centered on the column.
                canvas.FillRectangle(x * (i + 1) + offset - x * 3 / 8, 515, x * 3 / 4, -(y * element.Correct));
                canvas.FillColor = WrongColor;
                // The wrong segment starts where the correct one ends; example: Correct 6 and
                // False 3 on a 10-question axis (y 50) fill 515 to 215 for correct and 215 to 65
                // for wrong.
                canvas.FillRectangle(x * (i + 1) + offset - x * 3 / 8, 515 - y * element.Correct, x * 3 / 4, -(y * (float)element.False));

                // The total's label box spans from 15 units above the stack top to 5 below it, so
                // its text is centered 5 units above the top (at 60 in the example).
                canvas.DrawString((element.Correct + element.False).ToString(), x * (i + 1) + offset - x * 3 / 8, 500 - y * element.Correct - y * element.False, x * 3 / 4, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
            }
        }
        public void DrawLernstand(ICanvas canvas, IEnumerable<Tageswert> stats, float x, float y, float offset)
        {
            canvas.StrokeColor = LernstandColor;

            for (int i = 0; i < stats.Count(); i++)
            {
                var element = stats.ElementAt(i);

                canvas.FillColor = LernstandColor;
                // The dot's height uses the score scale: with a score axis of 50 (y 10), a score
                // of 30 places the dot at 515 - 300 = 215.
                canvas.FillCircle(x * (i + 1) + offset, 515 - y * (float)element.Score, 4);

                canvas.StrokeSize = 3;
                // The last entry has no next point, so it gets a dot but no line; the stroke size
                // of 3 stays set until the next Draw resets it to 1.
                if (i + 1 + 1 > stats.Count()) continue;
                // The segment runs from this day's score to the next day's score, which draws the
                // score as a sloped line between the dots.
                canvas.DrawLine(x * (i + 1) + offset, 515 - y * (float)element.Score, x * (i + 1 + 1) + offset, 515 - y * (float)stats.ElementAt(i + 1).Score);
            }
        }
        public static void DrawWochenTage(ICanvas canvas, IEnumerable<Tageswert> stats, float x, float y, float offset)
        {
            for (int i = 0; i < stats.Count(); i++)
            {
                var element = stats.ElementAt(i);

                // The abbreviated day name ("ddd") goes at y 525 and the day.month date just below
                // it at 535, both from the entry's time converted to local time.
                canvas.DrawString(element.Savetime.ToDateTime().ToLocalTime().ToString("ddd"), x * (i + 1) + offset - x * 3 / 8, 525, x * 3 / 4, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
                canvas.DrawString(element.Savetime.ToDateTime().ToLocalTime().ToString("dd.MM"), x * (i + 1) + offset - x * 3 / 8, 535, x * 3 / 4, 20, HorizontalAlignment.Center, VerticalAlignment.Center);
            }
        }
        /// <summary>
        /// Returns an axis top that is a multiple of 10 and strictly greater than the largest
        /// Correct+False total.
        /// </summary>
        public static float BearbeiteteFragenLinie(IEnumerable<Tageswert> stats)
        {
            float max = 0;

            // Ermittelt die Maximal erstellten Fragen aus der liste
            for (int i = 0; i < stats.Count(); i++)
            {
                var element = stats.ElementAt(i);

                if (element.Correct + element.False > max)
                {
                    max = element.Correct + element.False;
                }
            }
            // The increment before rounding leaves headroom for the total label: 23 becomes 24 and
            // then 30, 30 becomes 40, and an empty list gives 10.
            max++;
            for (; max % 10 != 0; max++)
            { }

            return max;
        }
        public static float LernstandAchseBerechnen(IEnumerable<Tageswert> stats)
        {
            // An empty or null list yields 0, which the drawing methods accept because their loops
            // then do nothing.
            if (stats == null || !stats.Any()) return 0;

            // The highest Score picks the smallest bucket that holds it: 20 gives 25, 60 gives 75,
            // and anything above 75 gives 100.
            switch (stats?.MaxBy(x => x.Score)?.Score)
            {
                case <= 25: return 25;
                case <= 50: return 50;
                case <= 75: return 75;
                default:    return 100;
            }
        }
    }
}
