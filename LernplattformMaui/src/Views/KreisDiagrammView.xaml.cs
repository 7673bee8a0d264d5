using Microsoft.Maui.Graphics;
namespace Lernplattform.Maui.Views;

/// <summary>
/// Eine View, um ein Kreisdiagramm anzuzeigen
/// </summary>
public partial class KreisDiagrammView : GraphicsView
{
    /// <summary>
    /// Das Darstellungsobjekt (KreisDiagrammDrawing), das an den View weitergegeben wird
    /// </summary>
    private readonly KreisDiagrammDrawing Drawing = new();

    #region DependencyProperties für die Bindings
    /// <summary>
    /// Eine DependencyProperty für die Farbe des Randes
    /// </summary>
    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(KreisDiagrammView), default(Color?), BindingMode.TwoWay, null, BorderColorPropertyChanged);

    /// <summary>
    /// Die DependencyPropertyChanged für die BorderColor
    /// </summary>
    /// <param name="bindable">Das aktuelle Objekt</param>
    /// <param name="oldValue">Das alte Objekt</param>
    /// <param name="newValue">Das neue Objekt</param>
    private static void BorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        //Den Wert ändern und das Drawing neu zeichnen
        if (bindable is KreisDiagrammView view && newValue is Color color)
        {
            // Null or non-colour values are ignored, so the drawing keeps its previous colour
            // instead of being cleared.
            view.Drawing.BorderColor = color;
            view.Invalidate();
        }
    }

    /// <summary>
    /// Gibt der Darzustellenden Statistik an, was die Farbe für den Rand haben soll
    /// </summary>
    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }


    /// <summary>
    /// Eine DependencyProperty für die Farbe der Kategorie richtig
    /// </summary>
    public static readonly BindableProperty CorrectColorProperty =
        BindableProperty.Create(nameof(CorrectColor), typeof(Color), typeof(KreisDiagrammView), default(Color?), BindingMode.TwoWay, null, CorrectColorPropertyChanged);

    /// <summary>
    /// Die DependencyPropertyChanged für die CorrectColor
    /// </summary>
    /// <param name="bindable">Das aktuelle Objekt</param>
    /// <param name="oldValue">Das alte Objekt</param>
    /// <param name="newValue">Das neue Objekt</param>
    private static void CorrectColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        //Den Wert ändern und das Drawing neu zeichnen
        if (bindable is KreisDiagrammView view && newValue is Color color)
        {
            view.Drawing.CorrectColor = color;
            view.Invalidate();
        }
    }

    /// <summary>
    /// Gibt der Darzustellenden Statistik an, was die Farbe für Richtig haben soll
    /// </summary>
    public Color CorrectColor
    {
        get => (Color)GetValue(CorrectColorProperty);
        set => SetValue(CorrectColorProperty, value);
    }


    /// <summary>
    /// Eine DependencyProperty für die Farbe der Kategorie falsch
    /// </summary>
    public static readonly BindableProperty IncorrectColorProperty =
        BindableProperty.Create(nameof(IncorrectColor), typeof(Color), typeof(KreisDiagrammView), default(Color?), BindingMode.TwoWay, null, IncorrectColorPropertyChanged);

    /// <summary>
    /// Die DependencyPropertyChanged für die IncorrectColor
    /// </summary>
    /// <param name="bindable">Das aktuelle Objekt</param>
    /// <param name="oldValue">Das alte Objekt</param>
    /// <param name="newValue">Das neue Objekt</param>
    private static void IncorrectColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        //Den Wert ändern und das Drawing neu zeichnen
        if (bindable is KreisDiagrammView view && newValue is Color color)
        {
            view.Drawing.IncorrectColor = color;
            view.Invalidate();
        }
    }

    /// <summary>
    /// Gibt der Darzustellenden Statistik an, was die Farbe für "Falsch" haben soll
    /// </summary>
    public Color IncorrectColor
    {
        get => (Color)GetValue(IncorrectColorProperty);
        set => SetValue(IncorrectColorProperty, value);
    }


    /// <summary>
    /// Eine DependencyProperty für die Farbe der Kategorie teilweise richtig
    /// </summary>
    public static readonly BindableProperty PartlyCorrectColorProperty =
        BindableProperty.Create(nameof(PartlyCorrectColor), typeof(Color), typeof(KreisDiagrammView), default(Color?), BindingMode.TwoWay, null, PartlyCorrectColorPropertyChanged);

    /// <summary>
    /// Die DependencyPropertyChanged für die PartlyCorrectColor
    /// </summary>
    /// <param name="bindable">Das aktuelle Objekt</param>
    /// <param name="oldValue">Das alte Objekt</param>
    /// <param name="newValue">Das neue Objekt</param>
    private static void PartlyCorrectColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        //Den Wert ändern und das Drawing neu zeichnen
        if (bindable is KreisDiagrammView view && newValue is Color color)
        {
            view.Drawing.PartlyCorrectColor = color;
            view.Invalidate();
        }
    }

    /// <summary>
    /// Gibt der Darzustellenden Statistik an, was die Farbe für teilweise richtig haben soll
    /// </summary>
    public Color PartlyCorrectColor
    {
        get => (Color)GetValue(PartlyCorrectColorProperty);
        set => SetValue(PartlyCorrectColorProperty, value);
    }


    /// <summary>
    /// Eine DependencyProperty für eine fertige Statistik. Hierfür müssen noch die Kategorien richtig, falsch und teilweise erfüllt abhängig vom Score berechnet werden (in der PropertyChanged Methode)
    /// </summary>
    public static readonly BindableProperty KreisDiaStatistikProperty =
        BindableProperty.Create(nameof(KreisDiaStatistik), typeof(StatistikKreisDiaItem), typeof(KreisDiagrammView), default(StatistikKreisDiaItem?), BindingMode.TwoWay, null, KreisDiaStatistikPropertyChanged);

    /// <summary>
    /// Die DependencyPropertyChanged für die Richtigskeit der Statistik
    /// </summary>
    /// <param name="bindable">Das aktuelle Objekt</param>
    /// <param name="oldValue">Das alte Objekt</param>
    /// <param name="newValue">Das neue Objekt</param>
    private static void KreisDiaStatistikPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        //Den Wert ändern und das Drawing neu zeichnen
        if (bindable is KreisDiagrammView view && newValue is StatistikKreisDiaItem item)
        {
            // Setting the statistic back to null does not clear the drawing; the last statistic
            // stays visible.
            view.Drawing.Statistik = item;
            view.Invalidate();
        }
    }

    /// <summary>
    /// Gibt der Darzustellenden Statistik das StatistikKreisDiaItem, mit der es die Statistik zeichnet
    /// </summary>
    public StatistikKreisDiaItem KreisDiaStatistik
    {
        get => (StatistikKreisDiaItem)GetValue(KreisDiaStatistikProperty);
        set => SetValue(KreisDiaStatistikProperty, value);
    }
    #endregion
    /// <summary>
    /// Initialisiert die Component
    /// </summary>
    public KreisDiagrammView()
	{
		InitializeComponent();
        // The view keeps one drawing object for its whole lifetime; the property callbacks only
        // change its fields and request a redraw.
        Drawable = Drawing;
    }

    public class KreisDiagrammDrawing : IDrawable
    {
        /// <summary>
        /// Gibt die Farbe des Randes an
        /// </summary>
        public Microsoft.Maui.Graphics.Color BorderColor = Microsoft.Maui.Graphics.Color.FromInt(0);
        /// <summary>
        /// Gibt die Farbe der Kategorie richtig an
        /// </summary>
        public Microsoft.Maui.Graphics.Color CorrectColor = Microsoft.Maui.Graphics.Color.FromInt(0);
        /// <summary>
        /// Gibt die Farbe der Kategorie teilweise richtig an
        /// </summary>
        public Microsoft.Maui.Graphics.Color PartlyCorrectColor = Microsoft.Maui.Graphics.Color.FromInt(0);
        /// <summary>
        /// Gibt die Farbe der Kategorie falsch an
        /// </summary>
        public Microsoft.Maui.Graphics.Color IncorrectColor = Microsoft.Maui.Graphics.Color.FromInt(0);

        #region Darzustellende Werte
        /// <summary>
        /// Die aktuelle Statistik
        /// </summary>
        public StatistikKreisDiaItem Statistik;
        /// <summary>
        /// Der bereits gezeichnete teil des Kreises
        /// </summary>
        private float aktuellerWinkel;
        /// <summary>
        /// Der Anteil, welcher für Richtigkeit steht
        /// </summary>
        private float richtig;
        /// <summary>
        /// Der Anteil, welcher für Teilweise Richtigkeit steht
        /// </summary>
        private float teilweiseRichtig;
        /// <summary>
        /// Der Anteil, welcher für Falschheit steht
        /// </summary>
        private float falsch;
        /// <summary>
        /// Der Anteil, der für nicht gelernt steht
        /// </summary>
        private float nichtGelernt;
        #endregion
        /// <summary>
        /// Die Methode, die den View zeichnet
        /// </summary>
        /// <param name="canvas">Das Canvas, eine schon vorhandene Zeichnfläche</param>
        /// <param name="dirtyRect">Die Größe auf der gezeichnet werden kann</param>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // Any exception thrown while drawing is swallowed, so bad statistics leave the view
            // blank or half drawn instead of crashing the page.
            try
            {
                //Überprüfen, dass kein Fehler entstehen kann
                if (Statistik is null) return;
                // Both the statistic and its score part must be set; until the binding supplies
                // them nothing is drawn, not even the border circle.
                if (Statistik.Score_Statistik is null) return;
                //Die Winkel
                aktuellerWinkel = 90;
                //Die Werte holen
                richtig = Statistik.Score_Statistik.FragenCount_Richtig;
                teilweiseRichtig = Statistik.Score_Statistik.FragenCount_TeilweiseRichtig;
                falsch = Statistik.Score_Statistik.FragenCount_Falsch;
                // Questions not yet learned are whatever is left of CountFragen after the three
                // answered categories. If the answered counts exceed CountFragen this share turns
                // negative and DrawPie skips it.
                nichtGelernt = Statistik.CountFragen - (Statistik.Score_Statistik.FragenCount_Richtig + Statistik.Score_Statistik.FragenCount_TeilweiseRichtig + Statistik.Score_Statistik.FragenCount_Falsch);
                //Den Mittelpunkt des Kreises
                float x = dirtyRect.Width / 2;
                // The radius comes from the width only, so the view should be at least as tall as
                // it is wide or the circle is cut off at top and bottom.
                float y = dirtyRect.Height / 2;
                //Den Radius
                float radius = dirtyRect.Width / 2;
                //Berechne die Prozentanteile
                BerechneProzent();
                //Zeichne erst den Rand
                canvas.StrokeColor = BorderColor;
                // The stroke colour and size set here are still active for the DrawPieBorder calls
                // below, which set no stroke of their own.
                canvas.StrokeSize = 2f;
                canvas.DrawCircle(x, y, radius);
                //Dann die einzelnen Teile
                DrawPie(canvas, x, y, radius, richtig, aktuellerWinkel, CorrectColor);
                // Each DrawPie call starts where the previous slice ended, because DrawPie moves
                // aktuellerWinkel forward. The order correct, partly correct, wrong, not learned
                // therefore fixes the slice order clockwise from the top (90 degrees).
                DrawPie(canvas, x, y, radius, teilweiseRichtig, aktuellerWinkel, PartlyCorrectColor);
                DrawPie(canvas, x, y, radius, falsch, aktuellerWinkel, IncorrectColor);
                // Not yet learned questions are filled in the border colour, so that slice blends
                // into the outline.
                DrawPie(canvas, x, y, radius, nichtGelernt, aktuellerWinkel, BorderColor);
                //Und dann die Ränder
                aktuellerWinkel = 90;
                // The outlines are drawn after all fills so that a later slice cannot paint over
                // the edge of an earlier one.
                DrawPieBorder(canvas, x, y, radius, richtig, aktuellerWinkel);
                DrawPieBorder(canvas, x, y, radius, teilweiseRichtig, aktuellerWinkel);
                DrawPieBorder(canvas, x, y, radius, falsch, aktuellerWinkel);
                DrawPieBorder(canvas, x, y, radius, nichtGelernt, aktuellerWinkel);
            }
            catch (Exception)
            {
                //Hier wird ignoriert, wenn ein Fehler passiert
            }
        }
        /// <summary>
        /// Zeichnet das eigentliche Kreiteil
        /// </summary>
        /// <param name="canvas">Die Zeichenuntergründe</param>
        /// <param name="x">Der Mittelpunkt des Kreises (X)</param>
        /// <param name="y">Der Mittelpunkt des Kreises (Y)</param>
        /// <param name="radius">Der Radiuss des Kreises</param>
        /// <param name="prozent">Der Prozentanteil, welcher gezeichnet wird</param>
        /// <param name="startWinkel">Der Winkel, um den gewechselt werden soll</param>
        /// <param name="color">Die Farbe des Kreisteiles</param>
        public void DrawPie(ICanvas canvas, float x, float y, float radius, float prozent, float startWinkel, Microsoft.Maui.Graphics.Color color)
        {
            //Wenn der Prozentsatz etwas hat und er nicht 100 ist
            if (prozent > 0 && prozent != 100)
            {
                //Den Winkel veringern
                var section = prozent / 100;
                // The slice runs clockwise, so its end angle is the start minus its share of 360
                // degrees, rounded to a tenth of a degree. Example: 25 percent starting at 90
                // gives an end angle of 0.
                var lastWinkel = startWinkel - (float)Math.Round((double)(section * 360), 1);
                //Einen PFrad zeichnen
                var path = new PathF();
                path.MoveTo(x, y);
                // Starting the path at the centre before the arc turns the arc into a closed wedge
                // instead of a bare circle segment.
                path.AddArc(x - radius, y - radius, radius * 2, radius * 2, startWinkel, lastWinkel, true);
                //Die Kategorie ausfüllen und zeichnen
                canvas.FillColor = color;
                canvas.FillPath(path);
                //Den aktuellen Winkel weiterstellen
                aktuellerWinkel = lastWinkel;
            }
            //Sonst bei 100 Prozent den ganzen Kreis ausfüllen
            else if (prozent == 100)
            {
                canvas.FillColor = color;
                // A share of exactly 100 is drawn as a full circle, since an arc from one angle
                // back to the same angle would enclose nothing. aktuellerWinkel is not moved here,
                // but every other share must then be 0.
                canvas.FillCircle(x, y, radius);
            }
        }
        /// <summary>
        /// Zeichnet das den Rand des Kreisteiles neu, damit man sie später noch erkennt (Am Ende aufrufen)
        /// </summary>
        /// <param name="canvas">Die Zeichenuntergründe</param>
        /// <param name="x">Der Mittelpunkt des Kreises (X)</param>
        /// <param name="y">Der Mittelpunkt des Kreises (Y)</param>
        /// <param name="radius">Der Radiuss des Kreises</param>
        /// <param name="prozent">Der Prozentanteil, welcher gezeichnet wird</param>
        /// <param name="startWinkel">Der Winkel, um den gewechselt werden soll</param>
        public void DrawPieBorder(ICanvas canvas, float x, float y, float radius, float prozent, float startWinkel)
        {
            //Wenn es etwas zu zeichnen gibt und es kein voller Kreis ist

            if (prozent > 0 && prozent != 100)
            {
                //Den Winkel ändern
                var section = prozent / 100;
                // Must match the angle calculation in DrawPie exactly, otherwise outlines and
                // fills drift apart.
                var lastWinkel = startWinkel - (float)Math.Round((double)(section * 360), 1);
                //Den Pfad zeichnen
                var path = new PathF();
                path.MoveTo(x, y);
                path.AddArc(x - radius, y - radius, radius * 2, radius * 2, startWinkel, lastWinkel, true);
                //Den Kreisteil zeichnen
                canvas.DrawPath(path);
                //Den aktuellen Winkel ändern
                aktuellerWinkel = lastWinkel;
            }
            //Sonst bei vollem Kreis, den ganzen Kreis zeichnen
            else if (prozent == 100)
            {
                // Mirrors the full circle case of DrawPie so a single 100 percent category still
                // gets an outline.
                canvas.DrawCircle(x, y, radius);
            }
        }
        /// <summary>
        /// Berechnet die Prozentanteile und setzt sie neu
        /// </summary>
        public void BerechneProzent()
        {
            //Die Summer der Prozentanteile
            var zählen = richtig + teilweiseRichtig + falsch + nichtGelernt;
            //Berechne wie groß ein Prozent ist
            zählen = zählen / 100;
            //Ändere die Anteile
            richtig /= zählen;
            // If all four counts are zero, zählen is zero and every share becomes NaN. NaN fails
            // both the greater than 0 and the equals 100 tests, so no slice is drawn.
            teilweiseRichtig /= zählen;
            falsch /= zählen;
            nichtGelernt /= zählen;
        }
    }
}
