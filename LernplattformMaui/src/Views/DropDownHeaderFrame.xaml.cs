/*
 * A reusable header control whose bindable properties drive the look of child elements declared in
 * its XAML markup: HeaderGrid, HeaderLabel, HeaderPfeil, TopLine and BottomLine. Each property
 * pairs a static BindableProperty with a property-changed callback that casts the bindable back to
 * this control and writes the new value onto one or more of those elements. A value is pushed only
 * when the property actually changes, so the markup's initial state stays in place until a
 * different value is assigned. The callbacks depend on the named elements being created by
 * InitializeComponent in the constructor.
 */
namespace Lernplattform.Maui.Views
{
    public partial class DropDownHeaderFrame : Microsoft.Maui.Controls.ContentView
    {
        /// <summary>
        /// The default of a Color is null, so an unset property leaves HeaderGrid's own background
        /// untouched.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty BackgroundColorValueProperty = Microsoft.Maui.Controls.BindableProperty.Create("BackgroundColorValue", typeof(Microsoft.Maui.Graphics.Color), typeof(DropDownHeaderFrame), default(Microsoft.Maui.Graphics.Color), Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: BackgroundColorValueChanged);

        private static void BackgroundColorValueChanged(Microsoft.Maui.Controls.BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as DropDownHeaderFrame;
            if (control is null)
                return;

            // A null Color is ignored rather than cleared, so setting null keeps the previous
            // background on HeaderGrid.
            var value = newValue as Microsoft.Maui.Graphics.Color;
            if (value is null)
                return;

            control.HeaderGrid.BackgroundColor = value;
        }

        public Microsoft.Maui.Graphics.Color BackgroundColorValue
        {
            get { return (Microsoft.Maui.Graphics.Color)GetValue(BackgroundColorValueProperty); }
            set { SetValue (BackgroundColorValueProperty, value); }
        }

        public static readonly Microsoft.Maui.Controls.BindableProperty HeaderTextProperty = Microsoft.Maui.Controls.BindableProperty.Create("HeaderText", typeof(string), typeof(DropDownHeaderFrame), default(string), Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: HeaderTextPropertyChanged);

        /// <summary>
        /// A null string returns early, so assigning null leaves the last text visible instead of
        /// blanking the label.
        /// </summary>
        private static void HeaderTextPropertyChanged(Microsoft.Maui.Controls.BindableObject binable, object oldValue, object newValue)
        {
            var control = binable as DropDownHeaderFrame;
            if (control is null)
                return;

            var value = newValue as string;
            if (value is null)
                return;

            control.HeaderLabel.Text = value;
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue (HeaderTextProperty, value); }
        }

        /// <summary>
        /// One color feeds both the label and HeaderPfeil, so the two always share a text color
        /// once this is set.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty HeaderTextColorProperty = Microsoft.Maui.Controls.BindableProperty.Create("HeaderTextColor", typeof(Microsoft.Maui.Graphics.Color), typeof(DropDownHeaderFrame), default(Microsoft.Maui.Graphics.Color), Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: HeaderTextColorPropertyChanged);

        private static void HeaderTextColorPropertyChanged(Microsoft.Maui.Controls.BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as DropDownHeaderFrame;
            if (control is null)
                return;
            
            // Skips a null Color, so resetting to default does not reset either element's color.
            var value = newValue as Microsoft.Maui.Graphics.Color;
            if (value is null)
                return;

            control.HeaderLabel.TextColor = value;
            control.HeaderPfeil.TextColor = value;
        }

        public Microsoft.Maui.Graphics.Color HeaderTextColor
        {
            get { return (Microsoft.Maui.Graphics.Color)GetValue(HeaderTextColorProperty); }
            set { SetValue(HeaderTextColorProperty, value); }
        }

        public static readonly Microsoft.Maui.Controls.BindableProperty HeaderPfeilTextProperty = Microsoft.Maui.Controls.BindableProperty.Create("HeaderPfeilText", typeof(string), typeof(DropDownHeaderFrame), default(string), Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: HeaderPfeilTextPropertyChanged);

        /// <summary>
        /// Same null handling as HeaderText: a null value keeps HeaderPfeil's current text.
        /// </summary>
        private static void HeaderPfeilTextPropertyChanged(Microsoft.Maui.Controls.BindableObject binable, object oldValue, object newValue)
        {
            var control = binable as DropDownHeaderFrame;
            if (control is null)
                return;

            var value = newValue as string;
            if (value is null)
                return;
            
            control.HeaderPfeil.Text = value;
        }

        public string HeaderPfeilText
        {
            get { return (string)GetValue(HeaderPfeilTextProperty); }
            set { SetValue(HeaderPfeilTextProperty, value); }
        }

        /// <summary>
        /// The default is false, and the callback runs only on a change, so TopLine keeps its
        /// markup visibility until the property is set to true.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty TopLineVisibleProperty = Microsoft.Maui.Controls.BindableProperty.Create("TopLineVisible", typeof(bool), typeof(DropDownHeaderFrame), false, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: TopLineVisiblePropertyChanged);

        private static void TopLineVisiblePropertyChanged(Microsoft.Maui.Controls.BindableObject binable, object oldValue, object newValue)
        {
            var control = binable as DropDownHeaderFrame;
            if (control is null)
                return;

            bool value;
            // Anything that is not a bool, including null, is ignored and leaves TopLine as it is.
            if (newValue is bool)
                value = (bool)newValue;
            else
                return;

            control.TopLine.IsVisible = value;
        }

        public bool TopLineVisible
        {
            get { return (bool)GetValue(TopLineVisibleProperty); }
            set { SetValue(TopLineVisibleProperty, value); }
        }

        /// <summary>
        /// With a default of true, assigning true first triggers no callback; BottomLine is only
        /// updated once the value moves to false or back.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty BottomLineVisibleProperty = Microsoft.Maui.Controls.BindableProperty.Create("BottomLineVisible", typeof(bool), typeof(DropDownHeaderFrame), true, Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: BottomLineVisiblePropertyChanged);

        private static void BottomLineVisiblePropertyChanged(Microsoft.Maui.Controls.BindableObject binable, object oldValue, object newValue)
        {
            var control = binable as DropDownHeaderFrame;
            if (control is null)
                return;

            bool value;
            // Non-bool values are skipped, the same as in the TopLine callback.
            if (newValue is bool)
                value = (bool)newValue;
            else
                return;

            control.BottomLine.IsVisible = value;
        }

        public bool BottomLineVisible
        {
            get { return (bool)GetValue(BottomLineVisibleProperty); }
            set { SetValue(BottomLineVisibleProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must stay first because every callback writes to named elements that
        /// exist only after it runs; a callback firing before that would hit unset fields.
        /// </summary>
        public DropDownHeaderFrame()
        {
            InitializeComponent();
        }
    }
}
