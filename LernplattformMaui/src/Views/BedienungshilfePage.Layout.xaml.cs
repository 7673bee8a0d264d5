/*
 * Builds the help page entirely in code rather than XAML: a custom navigation bar wraps a
 * scrollable stack of seven collapsible sections, each made by CreateDropDown from translated text
 * labels, help images and, for statistics, a colour legend. Every section header and fold state is
 * bound to a property path on the page's binding context named after the section, so the view
 * model controls which section is open. Text, colours and image paths all come from markup
 * extensions that are called directly through small static helpers.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Xaml;

namespace Lernplattform.Maui.Views;

public partial class BedienungshilfePage : BasePage
{

    #region Construktor

    public BedienungshilfePage()
    {
        InitializeComponent();
    }

    #endregion

    #region Layout

    /// <summary>
    /// The system navigation bar is hidden so that only the custom NavigationBar shows; its
    /// buttons, icons and height are bound by name, while the headline is a fixed translated
    /// string.
    /// </summary>
    private void InitializeComponent()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        var navigationBar = new NavigationBar();
        navigationBar.SetBinding(NavigationBar.LeftButtonIconProperty, new Binding("LeftNavBarIcon"));
        navigationBar.SetBinding(NavigationBar.LeftButtonCommandProperty, new Binding("LeftNavigationButtonPressedCommand"));
        navigationBar.SetValue(NavigationBar.HeadlineProperty, Translate("BedienungshilfePage_Title"));
        navigationBar.SetBinding(NavigationBar.RightButtonIconProperty, new Binding("RightNavBarIcon"));
        navigationBar.SetBinding(NavigationBar.RightButtonCommandProperty, new Binding("RightNavigationButtonPressedCommand"));
        navigationBar.SetBinding(NavigationBar.ContentHeightProperty, new Binding("PageHeight"));
        navigationBar.SetValue(NavigationBar.OverlapNavigationProperty, false);

        var sections = new VerticalStackLayout();

        sections.Children.Add(CreateDropDown("GebieteFreischalten", "Text",
            TextLabel("BedienungshilfePage_GebieteFreischaltenText1"),
            HelpImage("bedienungshilfe_entdecken.png"),
            FormattedLabel(
                Translate("BedienungshilfePage_GebieteFreischaltenText2"),
                Translate("BedienungshilfePage_Link"),
                ","),
            HelpImage("bedienungshilfe_talvoranet.png")));

        var meineGebiete = CreateDropDown("MeineGebiete", "Text",
            TextLabel("BedienungshilfePage_MeineGebieteText1"),
            HelpImage("bedienungshilfe_lesezeichen.png"),
            TextLabel("BedienungshilfePage_MeineGebieteText2"));
        Grid.SetRow(meineGebiete, 1);
        sections.Children.Add(meineGebiete);

        var lernalgo = CreateDropDown("Lernalgo", "Text",
            TextLabel("BedienungshilfePage_lernalgoText1"),
            HelpImage("bedienungshilfe_lern_o_meter.png"),
            TextLabel("BedienungshilfePage_lernalgoText2"),
            HelpImage("bedienungshilfe_mini_lern_o_meter.png"),
            TextLabel("BedienungshilfePage_lernalgoText3"));
        Grid.SetRow(lernalgo, 2);
        sections.Children.Add(lernalgo);

        var statistik = CreateDropDown("Statistik", "Text",
            TextLabel("BedienungshilfePage_StatistikText1"),
            HelpImage("bedienungshilfe_statistik.png"),
            TextLabel("BedienungshilfePage_StatistikText2"),
            HelpImage("bedienungshilfe_statistik_rund.png"),
            TextLabel("BedienungshilfePage_StatistikText3"),
            HelpImage("bedienungshilfe_asf.png"),
            HelpImage("bedienungshilfe_afs_pop_up.png"),
            CreateColorLegend());
        Grid.SetRow(statistik, 3);
        sections.Children.Add(statistik);

        var fragesuche = CreateDropDown("Fragesuche", "TextColoredBackground",
            TextLabel("BedienungshilfePage_FragensucheText1"),
            HelpImage("bedienungshilfe_fragensuche.png"),
            TextLabel("BedienungshilfePage_FragensucheText2"),
            HelpImage("bedienungshilfe_fragensuche_full.png"));
        Grid.SetRow(fragesuche, 4);
        sections.Children.Add(fragesuche);

        var lernstand = CreateDropDown("Lernstand", "TextColoredBackground",
            FormattedLabel(
                Translate("BedienungshilfePage_LernstandText1"),
                Translate("BedienungshilfePage_Link"),
                Translate("BedienungshilfePage_LernstandText2")),
            HelpImage("bedienungshilfe_login.png"),
            TextLabel("BedienungshilfePage_LernstandText3"),
            HelpImage("bedienungshilfe_profil.png"),
            TextLabel("BedienungshilfePage_LernstandText4"),
            HelpImage("bedienungshilfe_synch.png"),
            TextLabel("BedienungshilfePage_LernstandText5"));
        Grid.SetRow(lernstand, 5);
        sections.Children.Add(lernstand);

        var schulmodus = CreateDropDown("Schulmodus", "TextColoredBackground",
            TextLabel("BedienungshilfePage_SchulmodusText"),
            HelpImage("bedienungshilfe_schul_modus.png"));
        Grid.SetRow(schulmodus, 6);
        sections.Children.Add(schulmodus);

        navigationBar.SetValue(NavigationBar.ContentViewProperty, new ScrollView { Content = sections });
        Content = navigationBar;
    }

    /// <summary>
    /// item is used as a binding path prefix, so "Statistik" binds the header to
    /// Statistik.HeaderText and the fold state to Statistik.IsUnfolded, and the section object
    /// itself is passed to OpenHeadCommand when tapped.
    /// </summary>
    private static DropDownView CreateDropDown(string item, string unfoldedDarkTextColorKey, params View[] content)
    {
        var header = new DropDownHeaderFrame();
        header.SetBinding(DropDownHeaderFrame.HeaderTextProperty, new Binding($"{item}.HeaderText"));
        // Shows ▲ when the section is unfolded and ▼ when it is folded.
        header.SetBinding(DropDownHeaderFrame.HeaderPfeilTextProperty, new Binding($"{item}.IsUnfolded",
            converter: new BoolToObjectConverter { TrueObject = "▲", FalseObject = "▼" }));
        header.SetBinding(DropDownHeaderFrame.BackgroundColorValueProperty, new Binding($"{item}.IsUnfolded",
            converter: new BoolToColorConverter
            {
                TrueLight = ThemeColor("Selected"),
                FalseLight = ThemeColor("Background"),
                TrueDark = ThemeColor("Selected"),
                FalseDark = ThemeColor("DMHighlitedBackground")
            }));
        // unfoldedDarkTextColorKey only changes the unfolded dark-theme text colour; the first
        // four sections pass "Text" and the last three pass "TextColoredBackground".
        header.SetBinding(DropDownHeaderFrame.HeaderTextColorProperty, new Binding($"{item}.IsUnfolded",
            converter: new BoolToColorConverter
            {
                TrueLight = ThemeColor("TextColoredBackground"),
                FalseLight = ThemeColor("Text"),
                TrueDark = ThemeColor(unfoldedDarkTextColorKey),
                FalseDark = ThemeColor("TextColoredBackground")
            }));
        header.SetBinding(DropDownHeaderFrame.TopLineVisibleProperty, new Binding($"{item}.TopLineVisible"));
        header.SetBinding(DropDownHeaderFrame.BottomLineVisibleProperty, new Binding($"{item}.BottomLineVisible"));

        var dropDown = new DropDownView();
        dropDown.SetBinding(DropDownView.IsUnfoldedProperty, new Binding($"{item}.IsUnfolded"));
        dropDown.SetBinding(DropDownView.TapGestureRecognizerProperty, new Binding("OpenHeadCommand"));
        dropDown.SetBinding(DropDownView.TapGestureParameterProperty, new Binding(item));
        dropDown.SetValue(DropDownView.HeaderViewProperty, header);

        // Views are added in argument order inside 15-unit padding; an empty params array gives an
        // empty padded body.
        var contentLayout = new VerticalStackLayout { Padding = new Thickness(15) };
        foreach (var view in content)
        {
            contentLayout.Children.Add(view);
        }
        dropDown.SetValue(DropDownView.ContentViewProperty, contentLayout);

        return dropDown;
    }

    private static Grid CreateColorLegend()
    {
        // The description column is four star units against one each for the box and name columns,
        // so it gets 4/6 of the width.
        var legend = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(4, GridUnitType.Star))
            },
            Margin = new Thickness(0, 10, 10, 0)
        };
        Grid.SetRow(legend, 6);

        // Each call fills one row with a colour box, a bold colour name and a translated
        // description.
        AddLegendRow(legend, 0, "NotLearnedYet", "Grau:", "BedienungshilfePage_StatistikTextGrau");
        AddLegendRow(legend, 1, "Incorrect", "Rot:", "BedienungshilfePage_StatistikTextRot");
        AddLegendRow(legend, 2, "Noted", "Gelb:", "BedienungshilfePage_StatistikTextGelb");
        AddLegendRow(legend, 3, "Selected", "Grün:", "BedienungshilfePage_StatistikTextGrün");

        return legend;
    }

    private static void AddLegendRow(Grid legend, int row, string colorKey, string colorName, string textKey)
    {
        // The fixed 10×10 box is aligned to the top so it stays level with the first line when the
        // description wraps.
        var colorBox = new Border
        {
            BackgroundColor = ThemeColor(colorKey),
            HeightRequest = 10,
            WidthRequest = 10,
            VerticalOptions = LayoutOptions.Start
        };
        legend.Add(colorBox, 0, row);

        var nameLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            Text = colorName
        };
        legend.Add(nameLabel, 1, row);

        legend.Add(new Label { Text = Translate(textKey) }, 2, row);
    }

    private static Label TextLabel(string key) => new Label { Text = Translate(key) };

    private static Image HelpImage(string key) => new Image
    {
        Margin = new Thickness(40, 20),
        Source = ImagePath(key)
    };

    private static Label FormattedLabel(params string[] spanTexts)
    {
        // Each string becomes one span, in order, so the second argument at both call sites is the
        // translated link text between its two neighbours.
        var formattedText = new FormattedString();
        foreach (var text in spanTexts)
        {
            formattedText.Spans.Add(new Span { Text = text });
        }
        // The label holds the link span, so a tap on it opens the operator's website.
        var label = new Label { FormattedText = formattedText };
        // The recognizer sits on the whole label, so a tap anywhere on its text runs
        // ClickLinkCommand, not only a tap on the link span.
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClickLinkCommand"));
        label.GestureRecognizers.Add(tap);
        return label;
    }

    /// <summary>
    /// The markup extensions are invoked directly with a null service provider, since no XAML
    /// parser is involved here.
    /// </summary>
    private static string Translate(string key) =>
        ((IMarkupExtension<string>)new GetTranslation { Key = key }).ProvideValue(null);

    private static Color ThemeColor(string key) =>
        ((IMarkupExtension<Color>)new GetColor { Key = key }).ProvideValue(null);

    private static string ImagePath(string key) =>
        ((IMarkupExtension<string>)new GetImage { Key = key }).ProvideValue(null);

    #endregion

}
