using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views
{
    /// <summary>
    /// Interaktion für LernometerView.xaml
    /// </summary>
    public partial class LernometerView : GraphicsView
    {
        /// <summary>
        /// Das Zeicheninstrument, mit welchen alles in Canvas geziechnet wird
        /// </summary>
        private LernometerDrawing Drawing = new();

        #region Dependency Properties
        /// <summary>
        /// Eine Dependency Property für die Hintergrundfarbe des Controls
        /// </summary>
        public static readonly BindableProperty ElementBackgroundColorProperty =
            BindableProperty.Create(nameof(ElementBackgroundColor), typeof(Color), typeof(LernometerView), default(Color?), BindingMode.TwoWay, null, ElementBackgroundColorPropertyChanged);
        

        /// <summary>
        /// Wenn sich die Farbe ändert, wird hier die Farbe auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void ElementBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not Color color)
                return;

            // Non-colour values, including null, are ignored and the drawing keeps its last
            // background colour.
            view.Drawing.ElementBackgroundColor = color;
            view.Invalidate();
        }

        /// <summary>
        /// Hier wird die Farbe hinzugefügt
        /// </summary>
        public Color ElementBackgroundColor
        {
            get => (Color)GetValue(ElementBackgroundColorProperty);
            set => SetValue(ElementBackgroundColorProperty, value);
        }


        /// <summary>
        /// Eine Dependency Property für den Prozentsatz des Controls
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(int), typeof(LernometerView), default(int?), BindingMode.TwoWay, null, ProgressPropertyChanged);


        /// <summary>
        /// Wenn sich der Prozentsatz ändert, wird hier der Prozentsatz auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void ProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not int progress)
                return;

            // Null or non-integer values leave the previous pointer position in place.
            view.Drawing.Progress = progress;
            view.Invalidate();
        }
        /// <summary>
        /// Hier wird der Prozentsatz hinzugefügt
        /// </summary>
        public int Progress
        {
            get => (int)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }


        /// <summary>
        /// Eine Dependency Property für den Titel des Controls
        /// </summary>
        public static readonly BindableProperty ProgressTextProperty =
            BindableProperty.Create(nameof(ProgressText), typeof(string), typeof(LernometerView), string.Empty, BindingMode.TwoWay, null, ProgressTextPropertyChanged);


        /// <summary>
        /// Wenn sich der Titel ändert, wird hier der Titel auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void ProgressTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not string text)
                return;

            // Null is ignored here, so the previous text stays; an empty string switches the
            // display back to the percentage.
            view.Drawing.ProgressText = text;
            view.Invalidate();
        }
        /// <summary>
        /// Hier wird der Titel hinzugefügt
        /// </summary>
        public string ProgressText
        {
            get => (string)GetValue(ProgressTextProperty);
            set => SetValue(ProgressTextProperty, value);
        }


        /// <summary>
        /// Eine Dependency Property für die Progressfarbe des Controls
        /// </summary>
        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(PaintGradientStop[]), typeof(LernometerView), null, BindingMode.TwoWay, null, ProgressColorPropertyChanged);


        /// <summary>
        /// Wenn sich die Progressfarbe ändert, wird hier die Progressfarbe auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void ProgressColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not PaintGradientStop[] color)
                return;

            // Null keeps the current gradient. Without a binding, the drawing's default stops run
            // from the first colour at the left end to the last colour at the right end.
            view.Drawing.ProgressColor = color;
            view.Invalidate();
        }

        /// <summary>
        /// Hier wird die Progressfarbe hinzugefügt
        /// </summary>
        public PaintGradientStop[] ProgressColor
        {
            get => (PaintGradientStop[])GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }


        /// <summary>
        /// Eine Dependency Property für die Textfarbe des Controls
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LernometerView), default(Color?), BindingMode.TwoWay, null, TextColorPropertyChanged);


        /// <summary>
        /// Wenn sich die Textfarbe ändert, wird hier die Textfarbe auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not Color color)
                return;

            view.Drawing.TextColor = color;
            view.Invalidate();
        }

        /// <summary>
        /// Hier wird der Textfarbe hinzugefügt
        /// </summary>
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }


        /// <summary>
        /// Eine Dependency Property für die Text des Controls
        /// </summary>
        public static readonly BindableProperty DescriptionTextProperty =
            BindableProperty.Create(nameof(DescriptionText), typeof(string), typeof(LernometerView), null, BindingMode.TwoWay, null, DescriptionTextPropertyChanged);


        /// <summary>
        /// Wenn sich der Fusstext ändert, wird hier der Text auf die Zeichnung übertragen
        /// </summary>
        /// <param name="bindable">Das Objekt zu welchem gehört gerade ausgeführt wird</param>
        /// <param name="oldValue">Der alte Wert</param>
        /// <param name="newValue">Der neue Wert</param>
        private static void DescriptionTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not LernometerView view)
                return;
            if (newValue is not string text)
                return;

            // A null caption is ignored, so the last caption stays on screen.
            view.Drawing.DescriptionText = text;
            view.Invalidate();
        }
        /// <summary>
        /// Hier wird der Text hinzugefügt
        /// </summary>
        public string DescriptionText
        {
            get => (string)GetValue(DescriptionTextProperty);
            set => SetValue(DescriptionTextProperty, value);
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Initialisiert das Lernometer
        /// </summary>
        public LernometerView()
        {
            InitializeComponent();
            Drawable = Drawing;
        }
        /// <summary>
        /// Hier wird das Lernometer-Diagramm gezeichnet
        /// </summary>
        public class LernometerDrawing : IDrawable
        {
            /// <summary>
            /// Die Farbe des Hintergrundes
            /// </summary>
            public Color ElementBackgroundColor = Color.FromInt(0);
            /// <summary>
            /// Der Statistik Prozentanteil
            /// </summary>
            public int Progress = 0;
            /// <summary>
            /// Der Titel
            /// </summary>
            public string ProgressText = string.Empty;
            /// <summary>
            /// Die Farbe der Statistik
            /// </summary>
            public PaintGradientStop[] ProgressColor = new[]{
                new PaintGradientStop(0f, Color.FromArgb("#9BB83A")),
                new PaintGradientStop(0.5f, Color.FromArgb("#E8E246")),
                new PaintGradientStop(1f, Color.FromArgb("#BB392C"))
            };
            /// <summary>
            /// Die Farbe des Textes
            /// </summary>
            public Color TextColor = Color.FromInt(0);
            /// <summary>
            /// Der Beschreibungstext
            /// </summary>
            public string DescriptionText = string.Empty;
            /// <summary>
            /// Die Methode, mit welcher das Bild gezeichnet wird
            /// </summary>
            /// <param name="canvas">Einige Zeicheninstrumente</param>
            /// <param name="dirtyRect">Die Fläche in welcher gezeichnet werden soll</param>
            public void Draw(ICanvas canvas, RectF dirtyRect)
            {
                // The gauge is a half circle, so it needs a box twice as wide as it is high.
                // arcSize is the largest diameter that fits. Example: a 300 by 100 area gives 200,
                // and a 300 by 200 area gives 300.
                float arcSize = dirtyRect.Height*2 > dirtyRect.Width ? dirtyRect.Width : (dirtyRect.Height * 2);
                // Any height beyond the radius is added as top offset, so the half circle sits at
                // the bottom of the area. Example: height 200 with arcSize 300 gives an offset of
                // 50.
                float heightspace = ((arcSize / 2) < dirtyRect.Height) ? dirtyRect.Height - (arcSize / 2) : 0;

                //Das erste Rechteck
                canvas.FillArc(7, heightspace -3, arcSize - 14, arcSize - 14, 190, -10, new SolidPaint { Color = ElementBackgroundColor }, true);

                //Die Farblinie
                canvas.FillArc(17, heightspace + 6, arcSize - 33, arcSize - 33, 180, 0, new LinearGradientPaint
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = ProgressColor
                }, true);

                //Das zweite Rechteck (Licht auf der anderen Seite)
                canvas.FillArc(32, heightspace + 22, arcSize - 64, arcSize - 64, 180, 0, new SolidPaint { Color = ElementBackgroundColor }, true);

                //Der Zeiger
                var arrow = new PathF();
                // The pointer is built as a small triangle at the left end of the gauge, level
                // with the pivot 10 points above the bottom edge. Rotation then moves it to its
                // position.
                arrow.MoveTo(17 + 0.5f, dirtyRect.Height - 10);
                arrow.LineTo(32, dirtyRect.Height - 10 - 5.5f);
                arrow.LineTo(32, dirtyRect.Height - 10 + 5.5f);
                arrow.Close();
                canvas.FillColor = TextColor;
                // The pointer is rotated by 1.8 degrees per percent, so 0 leaves it on the left,
                // 50 turns it 90 degrees to the top, and 100 turns it 180 degrees to the right.
                // Progress is not clamped, so values outside 0 to 100 swing past the ends of the
                // gauge.
                canvas.FillPath(arrow.Rotate((float)1.8 * Progress, new PointF(arcSize / 2, dirtyRect.Height - 10)));

                //Der Prozentsatz
                float textboxheigth = 500 / (7 * 2f);
                // The main text height is a fixed value of about 35.7, whatever the view's size.
                // Only its vertical position scales with arcSize, at about a quarter of the
                // diameter below the top offset.
                float boxcalculatedheight = (arcSize*0.24f) - textboxheigth / 2 + heightspace;
                canvas.FontColor = TextColor;
                canvas.FontSize = textboxheigth - 5;
                // If ProgressText is empty or only whitespace, the number is shown as a
                // percentage, for example 42 becomes "42%". Any other text replaces the number
                // completely.
                string text = string.IsNullOrWhiteSpace(ProgressText) ? Progress.ToString() + "%" : ProgressText;
                canvas.DrawString(text, 0, boxcalculatedheight, arcSize, arcSize / 4, HorizontalAlignment.Center, VerticalAlignment.Center);

                //Der Fusstext
                float smalltextboxheigth = textboxheigth * (float)0.4;
                // The caption uses 40 percent of the main text height and sits slightly below the
                // main text, at about 29 percent of the diameter.
                float smallboxcalculatedheight = (arcSize * 0.29f) + smalltextboxheigth / 2  + heightspace;
                canvas.FontColor = TextColor;
                canvas.FontSize = smalltextboxheigth;
                canvas.DrawString(DescriptionText, 0, smallboxcalculatedheight, arcSize, arcSize / 4, HorizontalAlignment.Center, VerticalAlignment.Center);
            }
        }
        #endregion
    }
}
