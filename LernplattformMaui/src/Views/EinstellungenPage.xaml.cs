/*
 * Builds a settings page entirely in code: a navigation bar hosts a four-row grid with one
 * collapsible section per row, bound to view-model members for fold state, visibility, tap command
 * and content. Helpers make row definitions whose heights follow each section's fold state and
 * header frames whose text, arrow and colours follow the same state. Other helpers resolve
 * colours, translations and styles by key. The expander properties are only assigned inside
 * InitializeComponent, so the constructor must call it before anything reads them.
 */
using CommunityToolkit.Maui.Views;
using Mopups.Interfaces;
using Mopups.Services;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Xaml;
using Color = Microsoft.Maui.Graphics.Color;
using Lernplattform.Core;

namespace Lernplattform.Maui.Views;


public partial class EinstellungenPage : BasePage
{
    #region constructor
    public EinstellungenPage()
	{
		// This calls the page's own InitializeComponent, which builds the whole visual tree, so no
		// XAML markup is loaded.
		InitializeComponent();
    }
    #endregion

    /// <summary>
    /// Builds the page in code: each section's bindings resolve against the BindingContext, using
    /// paths such as "Allgemein.IsUnfolded", so the view model must expose those members.
    /// </summary>
    private void InitializeComponent()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        AllgemeinExpaner = new DropDownView() { StyleId = "AllgemeinExpaner" };
        ThemenspezifischExpander = new DropDownView() { StyleId = "ThemenspezifischExpander" };
        KapitelauswahlExpander = new DropDownView() { StyleId = "KapitelauswahlExpander" };
        LernstandresetExpander = new DropDownView() { StyleId = "LernstandresetExpander" };

        var mainGrid = new Grid()
        {
            RowDefinitions =
            {
                CreateExpanderRow(AllgemeinExpaner),
                CreateExpanderRow(ThemenspezifischExpander),
                CreateExpanderRow(KapitelauswahlExpander),
                CreateExpanderRow(LernstandresetExpander),
            }
        };

        #region Allgemein

        AllgemeinExpaner.SetBinding(DropDownView.TapGestureRecognizerProperty, new Binding("OpenHeadCommand"));
        AllgemeinExpaner.SetBinding(DropDownView.TapGestureParameterProperty, new Binding("Allgemein"));
        AllgemeinExpaner.SetBinding(DropDownView.IsUnfoldedProperty, new Binding("Allgemein.IsUnfolded"));
        AllgemeinExpaner.SetValue(DropDownView.HeaderViewProperty, CreateHeader("Allgemein"));

        var allgemeinList = new CollectionView()
        {
            ItemTemplate = new SettingsOptionSelector()
        };
        allgemeinList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("AllgemeineSettings"));
        AllgemeinExpaner.SetValue(DropDownView.ContentViewProperty, allgemeinList);

        mainGrid.Children.Add(AllgemeinExpaner);

        #endregion

        #region Themenspezifisch

        Grid.SetRow(ThemenspezifischExpander, 1);
        ThemenspezifischExpander.SetBinding(DropDownView.IsUnfoldedProperty, new Binding("Themenspezifisch.IsUnfolded"));
        ThemenspezifischExpander.SetBinding(VisualElement.IsVisibleProperty, new Binding("Themenspezifisch.IsVisible"));
        ThemenspezifischExpander.SetBinding(DropDownView.TapGestureRecognizerProperty, new Binding("OpenHeadCommand"));
        ThemenspezifischExpander.SetBinding(DropDownView.TapGestureParameterProperty, new Binding("Themenspezifisch"));
        ThemenspezifischExpander.SetValue(DropDownView.HeaderViewProperty, CreateHeader("Themenspezifisch"));

        var themenspezifischList = new CollectionView()
        {
            ItemTemplate = new SettingsOptionSelector()
        };
        themenspezifischList.SetBinding(VisualElement.MinimumHeightRequestProperty, new Binding("MinHeight"));
        themenspezifischList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ThemenspezifischSettings"));
        ThemenspezifischExpander.SetValue(DropDownView.ContentViewProperty, themenspezifischList);

        mainGrid.Children.Add(ThemenspezifischExpander);

        #endregion

        #region Kapitelauswahl

        Grid.SetRow(KapitelauswahlExpander, 2);
        KapitelauswahlExpander.SetBinding(DropDownView.IsUnfoldedProperty, new Binding("Kapitelauswahl.IsUnfolded"));
        KapitelauswahlExpander.SetBinding(VisualElement.IsVisibleProperty, new Binding("Kapitelauswahl.IsVisible"));
        KapitelauswahlExpander.SetBinding(DropDownView.TapGestureRecognizerProperty, new Binding("OpenHeadCommand"));
        KapitelauswahlExpander.SetBinding(DropDownView.TapGestureParameterProperty, new Binding("Kapitelauswahl"));
        KapitelauswahlExpander.SetValue(DropDownView.HeaderViewProperty, CreateHeader("Kapitelauswahl"));

        var kapitelauswahlList = new CollectionView()
        {
            ItemTemplate = new SettingsOptionSelector()
        };
        kapitelauswahlList.SetBinding(VisualElement.MinimumHeightRequestProperty, new Binding("MinHeight"));
        kapitelauswahlList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("KapitelauswahlSettings"));
        KapitelauswahlExpander.SetValue(DropDownView.ContentViewProperty, kapitelauswahlList);

        mainGrid.Children.Add(KapitelauswahlExpander);

        #endregion

        #region Lernstandreset

        Grid.SetRow(LernstandresetExpander, 3);
        LernstandresetExpander.SetBinding(DropDownView.IsUnfoldedProperty, new Binding("Lernstandreset.IsUnfolded"));
        LernstandresetExpander.SetBinding(DropDownView.TapGestureRecognizerProperty, new Binding("OpenHeadCommand"));
        LernstandresetExpander.SetBinding(DropDownView.TapGestureParameterProperty, new Binding("Lernstandreset"));
        LernstandresetExpander.SetValue(DropDownView.HeaderViewProperty, CreateHeader("Lernstandreset"));

        var resetButton = new Button()
        {
            Margin = new Thickness(20, 0, 20, 20),
            Style = GetStyle("Normal"),
            BackgroundColor = GetColorValue("Selected"),
            Text = GetTranslationValue("EinstellungenPage_LernstandResetHeader"),
        };
        resetButton.SetBinding(Button.CommandProperty, new Binding("ResetLernstandCommand"));

        var resetLabel = new Label()
        {
            Text = GetTranslationValue("EinstellungenPage_LernstandResetText")
        };
        Grid.SetRow(resetLabel, 1);

        var emailButton = new Button()
        {
            Margin = new Thickness(20),
            Style = GetStyle("Normal"),
            BackgroundColor = GetColorValue("Selected"),
        };
        Grid.SetRow(emailButton, 2);
        emailButton.SetBinding(Button.TextProperty, new Binding("SupportEmail"));
        emailButton.SetBinding(Button.CommandProperty, new Binding("SendEmailCommand"));

        var resetContent = new VerticalStackLayout()
        {
            Margin = new Thickness(15),
            Children =
            {
                resetButton,
                resetLabel,
                emailButton,
            }
        };
        LernstandresetExpander.SetValue(DropDownView.ContentViewProperty, resetContent);

        mainGrid.Children.Add(LernstandresetExpander);

        #endregion

        var navigationBar = new NavigationBar();
        navigationBar.SetBinding(NavigationBar.LeftButtonIconProperty, new Binding("LeftNavBarIcon"));
        navigationBar.SetBinding(NavigationBar.LeftButtonCommandProperty, new Binding("LeftNavigationButtonPressedCommand"));
        navigationBar.SetValue(NavigationBar.HeadlineProperty, GetTranslationValue("EinstellungenPage_Title"));
        navigationBar.SetBinding(NavigationBar.RightButtonIconProperty, new Binding("RightNavBarIcon"));
        navigationBar.SetBinding(NavigationBar.RightButtonCommandProperty, new Binding("RightNavigationButtonPressedCommand"));
        navigationBar.SetBinding(NavigationBar.ContentHeightProperty, new Binding("PageHeight"));
        navigationBar.SetValue(NavigationBar.OverlapNavigationProperty, false);
        navigationBar.SetValue(NavigationBar.ContentViewProperty, mainGrid);

        Content = navigationBar;
    }

    private static RowDefinition CreateExpanderRow(DropDownView expander)
    {
        var row = new RowDefinition();
        // Row height follows the expander's own IsUnfolded through ExpandToGridHeightConverter, so
        // an unfolded section takes the space that collapsed sections release.
        row.SetBinding(RowDefinition.HeightProperty, new Binding("IsUnfolded", converter: new ExpandToGridHeightConverter(), source: expander));
        return row;
    }

    private static DropDownHeaderFrame CreateHeader(string itemPath)
    {
        var header = new DropDownHeaderFrame();
        // Each header reads its title from the section item named by itemPath, for example
        // "Allgemein.HeaderText".
        header.SetBinding(DropDownHeaderFrame.HeaderTextProperty, new Binding($"{itemPath}.HeaderText"));
        // The arrow glyph is bound to the same IsUnfolded path as the colours, so the header arrow
        // and highlight always change together with the section state.
        header.SetBinding(DropDownHeaderFrame.HeaderPfeilTextProperty, new Binding($"{itemPath}.IsUnfolded", converter: new BoolToObjectConverter() { TrueObject = "▲", FalseObject = "▼" }));
        header.SetBinding(DropDownHeaderFrame.BackgroundColorValueProperty, new Binding($"{itemPath}.IsUnfolded", converter: new BoolToColorConverter()
        {
            TrueLight = GetColorValue("Selected"),
            FalseLight = GetColorValue("Background"),
            TrueDark = GetColorValue("Selected"),
            FalseDark = GetColorValue("DMHighlitedBackground"),
        }));
        // In dark mode the text colours are the reverse of light mode, which keeps text readable
        // on the dark folded background.
        header.SetBinding(DropDownHeaderFrame.HeaderTextColorProperty, new Binding($"{itemPath}.IsUnfolded", converter: new BoolToColorConverter()
        {
            TrueLight = GetColorValue("TextColoredBackground"),
            FalseLight = GetColorValue("Text"),
            TrueDark = GetColorValue("Text"),
            FalseDark = GetColorValue("TextColoredBackground"),
        }));
        // The separator lines are bound per section, so the view model decides for each item
        // whether its top and bottom borders show.
        header.SetBinding(DropDownHeaderFrame.TopLineVisibleProperty, new Binding($"{itemPath}.TopLineVisible"));
        header.SetBinding(DropDownHeaderFrame.BottomLineVisibleProperty, new Binding($"{itemPath}.BottomLineVisible"));
        return header;
    }

    /// <summary>
    /// Resolves a colour key by running the GetColor markup extension directly, as XAML would when
    /// it loads.
    /// </summary>
    private static Color GetColorValue(string key)
    {
        // ProvideValue is called with a null service provider, so GetColor and GetTranslation must
        // not rely on it.
        return ((IMarkupExtension<Color>)new GetColor() { Key = key }).ProvideValue(null);
    }

    /// <summary>
    /// Translated text is read once while the page is built and set as a fixed value, so it does
    /// not change later with the binding context.
    /// </summary>
    private static string GetTranslationValue(string key)
    {
        return ((IMarkupExtension<string>)new GetTranslation() { Key = key }).ProvideValue(null);
    }

    private static Style? GetStyle(string key)
    {
        // Returns null when there is no current application or the key is missing; the button then
        // keeps its default style.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var style))
            return style as Style;
        return null;
    }

    #region MemberGetter

    /// <summary>
    /// These are assigned only in InitializeComponent. Each row definition binds to its expander as
    /// the binding source, so replacing an expander later would leave that row tracking the old
    /// instance.
    /// </summary>
    public DropDownView AllgemeinExpaner { get; private set; }
    public DropDownView LernstandresetExpander { get; private set; }
    public DropDownView KapitelauswahlExpander { get; private set; }
    public DropDownView ThemenspezifischExpander { get; private set; }

    #endregion

}
