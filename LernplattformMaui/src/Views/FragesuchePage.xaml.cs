/*
 * Builds a question search page entirely in code: a search field with a results list, busy
 * indicator and learn button, then three collapsible sections for wrongly answered, bookmarked and
 * updated questions, each followed by action buttons. Every list, command, selection and section
 * state is bound by path to the page's BindingContext, so the page itself keeps only the search
 * field. Static helpers build the lists, dropdowns, tappable labels and count-plus-flag
 * multi-bindings, and colours, texts and images come from markup extensions resolved once during
 * construction. SearchEntry has to be assigned before its behaviours are created, because they
 * bind through it.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lernplattform.Maui.Views;

[XamlFilePath("Views\\Pages\\FragensuchePage\\FragesuchePage.xaml")]
public partial class FragesuchePage : BasePage
{
    /// <summary>
    /// Kept as a field because the search behaviours take their BindingContext from it after it is
    /// created.
    /// </summary>
    private Entry SearchEntry;

    public FragesuchePage()
    {
        // Creates every control, binding and resource here, so the page has its full content as
        // soon as construction finishes.
        InitializeComponent();
    }

    /// <summary>
    /// Tells nullable analysis that SearchEntry is assigned here, so the constructor compiles
    /// without a warning on the non-nullable field.
    /// </summary>
    [MemberNotNull(nameof(SearchEntry))]
    private void InitializeComponent()
    {
        var frageTemplate = LoadDataTemplate();
        Resources = new ResourceDictionary { { "FrageTemplate", frageTemplate } };
        NavigationPage.SetHasNavigationBar(this, false);

        var navigationBar = new NavigationBar();
        navigationBar.SetBinding(NavigationBar.LeftButtonIconProperty, "LeftNavBarIcon");
        navigationBar.SetBinding(NavigationBar.LeftButtonCommandProperty, "LeftNavigationButtonPressedCommand");
        navigationBar.SetValue(NavigationBar.HeadlineProperty, GetTranslationValue("FragesuchePage_Title"));
        navigationBar.SetBinding(NavigationBar.RightButtonIconProperty, "RightNavBarIcon");
        navigationBar.SetBinding(NavigationBar.RightButtonCommandProperty, "RightNavigationButtonPressedCommand");
        navigationBar.SetBinding(NavigationBar.ContentHeightProperty, "PageHeight");
        navigationBar.SetValue(NavigationBar.OverlapNavigationProperty, false);

        var stack = new VerticalStackLayout();

        // Search field
        var searchGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star))
            },
            HeightRequest = 50,
            BackgroundColor = GetColorValue("GreyedOut")
        };

        var searchImage = new Image { Source = GetImageValue("icn_lupe_schwarz.png") };
        searchImage.GestureRecognizers.Add(CreateTapGesture("SucheStartenCommand"));
        searchGrid.Children.Add(searchImage);

        SearchEntry = new Entry
        {
            StyleId = "SearchEntry",
            Margin = new Thickness(0, 0, 25, 0),
            VerticalOptions = LayoutOptions.Center,
            PlaceholderColor = GetColorValue("Text"),
            Placeholder = GetTranslationValue("FragesuchePage_Placeholder")
        };
        Grid.SetColumn(SearchEntry, 1);
        SearchEntry.SetBinding(Entry.TextProperty, "SuchText", BindingMode.TwoWay);
        SearchEntry.Behaviors.Add(CreateSearchEntryBehavior("TextChanged", "TextChangedCommand"));
        SearchEntry.Behaviors.Add(CreateSearchEntryBehavior("Completed", "SucheStartenCommand"));
        searchGrid.Children.Add(SearchEntry);
        stack.Children.Add(searchGrid);

        // Search results
        stack.Children.Add(CreateQuestionList("AllGesuchteFragen.ViewList", "GesuchteFrageSelected", "SelectGesuchteFrageCommand", frageTemplate));

        var searchIndicator = new ActivityIndicator
        {
            HeightRequest = 30,
            Margin = new Thickness(0, 15, 0, 0)
        };
        searchIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsSearching");
        searchIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsSearching");
        stack.Children.Add(searchIndicator);

        var searchLearnLabel = CreateActionLabel("FragesuchePage_Lernen", "GesuchteFragenLernenCommand");
        searchLearnLabel.HeightRequest = 50;
        searchLearnLabel.TextColor = GetColorValue("Text");
        var searchLearnBorder = new Border
        {
            BackgroundColor = GetColorValue("GreyedOut"),
            Content = searchLearnLabel
        };
        searchLearnBorder.SetBinding(VisualElement.IsVisibleProperty, CreateStateBinding(
            new SelectedAndHasItemsToObjectConverter { NoItems = "false", ItemsNotSelected = "true", ItemsAndSelected = "true" },
            "AllGesuchteFragen.Count"));
        stack.Children.Add(searchLearnBorder);

        // Wrongly answered questions
        stack.Children.Add(CreateDropDownView("FalscheFragen", "AllFalscheFragen.ViewList", "FalscheFrageSelected", "SelectFalscheFrageCommand", "Incorrect", frageTemplate));

        var falscheLearnLabel = CreateActionLabel("FragesuchePage_Lernen", "FalscheFragenLernenCommand");
        falscheLearnLabel.HeightRequest = 50;
        falscheLearnLabel.SetBinding(Label.TextColorProperty, CreateStateBinding(CreateTextColorConverter(), "AllFalscheFragen.Count", "FalscheFragen.IsUnfolded"));
        var falscheLearnBorder = new Border { Content = falscheLearnLabel };
        falscheLearnBorder.SetBinding(VisualElement.BackgroundColorProperty, CreateStateBinding(CreateBackgroundConverter("Incorrect", "Incorrect"), "AllFalscheFragen.Count", "FalscheFragen.IsUnfolded"));
        stack.Children.Add(falscheLearnBorder);

        // Bookmarked questions
        stack.Children.Add(CreateDropDownView("GemerkteFragen", "AllGemerkteFragen.ViewList", "GemerkteFrageSelected", "SelectGemerkteFrageCommand", "Selected", frageTemplate));

        var gemerkteButtons = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            HeightRequest = 50
        };

        var gemerkteLearnLabel = CreateActionLabel("FragesuchePage_Lernen", "GemerkteFragenLernenCommand");
        gemerkteLearnLabel.SetBinding(Label.TextColorProperty, CreateStateBinding(CreateTextColorConverter(), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded"));
        var gemerkteLearnBorder = new Border { Content = gemerkteLearnLabel };
        gemerkteLearnBorder.SetBinding(VisualElement.BackgroundColorProperty, CreateStateBinding(CreateBackgroundConverter("Selected"), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded"));
        gemerkteButtons.Children.Add(gemerkteLearnBorder);

        var gemerkteResetLabel = CreateActionLabel("FragesuchePage_Reset", "GemerkteFragenResetCommand");
        gemerkteResetLabel.SetBinding(Label.TextColorProperty, CreateStateBinding(CreateTextColorConverter(), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded"));
        var gemerkteResetBorder = new Border { Content = gemerkteResetLabel };
        Grid.SetColumn(gemerkteResetBorder, 1);
        gemerkteResetBorder.SetBinding(VisualElement.BackgroundColorProperty, CreateStateBinding(CreateBackgroundConverter("Selected"), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded"));
        gemerkteButtons.Children.Add(gemerkteResetBorder);
        stack.Children.Add(gemerkteButtons);

        // Updated questions
        stack.Children.Add(CreateDropDownView("UpdatedFragen", "AllUpdatedFragen.ViewList", "UpdatedFrageSelected", "SelectAktualisierteFrageCommand", "QuestionUnresolved", frageTemplate));

        var updatedLearnLabel = CreateActionLabel("FragesuchePage_Lernen", "UpdatedFragenLernenCommand");
        updatedLearnLabel.SetBinding(Label.TextColorProperty, CreateStateBinding(CreateTextColorConverter(), "AllUpdatedFragen.Count", "UpdatedFragen.IsUnfolded"));
        var updatedLearnBorder = new Border
        {
            HeightRequest = 50,
            Content = updatedLearnLabel
        };
        updatedLearnBorder.SetBinding(VisualElement.BackgroundColorProperty, CreateStateBinding(CreateBackgroundConverter("QuestionUnresolved"), "AllUpdatedFragen.Count", "UpdatedFragen.IsUnfolded"));
        stack.Children.Add(updatedLearnBorder);

        navigationBar.SetValue(NavigationBar.ContentViewProperty, new ScrollView { Content = stack });
        SetValue(ContentPage.ContentProperty, navigationBar);
    }

    /// <summary>
    /// Reads SearchEntry when called, so it must only be called after SearchEntry is assigned.
    /// </summary>
    private EventToCommandBehavior CreateSearchEntryBehavior(string eventName, string commandPath)
    {
        // The event is chosen by name, for example "Completed" when the user confirms the entry,
        // which runs SucheStartenCommand.
        var behavior = new EventToCommandBehavior { EventName = eventName };
        behavior.SetBinding(EventToCommandBehavior.CommandProperty, commandPath);
        // Behaviors do not inherit the page's BindingContext. Without this, the Command binding
        // above has no source and the event fires nothing.
        behavior.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: SearchEntry));
        return behavior;
    }

    /// <summary>
    /// Shared by the search results and all three dropdown sections, so they all select items in
    /// the same way.
    /// </summary>
    private static CollectionView CreateQuestionList(string itemsPath, string selectedPath, string selectCommandPath, DataTemplate template)
    {
        var collectionView = new CollectionView
        {
            ItemTemplate = template,
            SelectionMode = SelectionMode.Single
        };
        collectionView.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);
        collectionView.SetBinding(SelectableItemsView.SelectedItemProperty, selectedPath);
        // Runs whenever the selection changes, including when the selection is cleared.
        collectionView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, selectCommandPath);
        // Passes the list's own current selection as the command argument, so the view model gets
        // the tapped question directly.
        collectionView.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: RelativeBindingSource.Self));
        return collectionView;
    }

    private static DropDownView CreateDropDownView(string itemPath, string itemsPath, string selectedPath, string selectCommandPath, string headerColorKey, DataTemplate template)
    {
        var headerFrame = new DropDownHeaderFrame();
        // Each section object supplies its own header text under itemPath, for example
        // "FalscheFragen.HeaderText".
        headerFrame.SetBinding(DropDownHeaderFrame.HeaderTextProperty, itemPath + ".HeaderText");
        // The first colour is for the light theme and the second for the dark theme.
        headerFrame.SetAppThemeColor(DropDownHeaderFrame.HeaderTextColorProperty, GetColorValue("TextColoredBackground"), GetColorValue("Text"));
        // An up arrow shows an unfolded section and a down arrow a folded one.
        headerFrame.SetBinding(DropDownHeaderFrame.HeaderPfeilTextProperty, itemPath + ".IsUnfolded",
            converter: new BoolToObjectConverter { TrueObject = "▲", FalseObject = "▼" });
        // Set once rather than bound, so the header colour stays fixed for the life of the page.
        headerFrame.SetValue(DropDownHeaderFrame.BackgroundColorValueProperty, GetColorValue(headerColorKey));

        var dropDownView = new DropDownView();
        // The 20-unit top margin separates each section from the buttons above it.
        dropDownView.SetValue(View.MarginProperty, new Thickness(0, 20, 0, 0));
        // IsUnfolded is shared with the arrow glyph and the button colour bindings, so all of them
        // follow the same section state.
        dropDownView.SetBinding(DropDownView.IsUnfoldedProperty, itemPath + ".IsUnfolded");
        dropDownView.SetBinding(DropDownView.TapGestureRecognizerProperty, "OpenHeadCommand");
        // The header tap hands the whole section object to OpenHeadCommand, so one command can
        // serve all three dropdowns.
        dropDownView.SetBinding(DropDownView.TapGestureParameterProperty, itemPath);
        dropDownView.SetValue(DropDownView.HeaderViewProperty, headerFrame);
        // Each dropdown gets its own list instance, so selection in one section does not affect
        // the others.
        dropDownView.SetValue(DropDownView.ContentViewProperty, CreateQuestionList(itemsPath, selectedPath, selectCommandPath, template));
        return dropDownView;
    }

    private static Label CreateActionLabel(string textKey, string commandPath)
    {
        var label = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Text = GetTranslationValue(textKey)
        };
        // The whole label is the tap target, and its Border only supplies the background colour.
        label.GestureRecognizers.Add(CreateTapGesture(commandPath));
        return label;
    }

    private static TapGestureRecognizer CreateTapGesture(string commandPath)
    {
        var tapGesture = new TapGestureRecognizer();
        // The path is resolved against the BindingContext that the recognizer takes from the view
        // it is attached to.
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        return tapGesture;
    }

    /// <summary>
    /// Order matters: the converter reads the first path as the item count (int) and the second as
    /// the unfolded flag (bool). With only a count path, as for the search-results button, the flag
    /// is always false, so visibility depends only on whether the count is above zero.
    /// </summary>
    private static MultiBinding CreateStateBinding(SelectedAndHasItemsToObjectConverter converter, params string[] paths)
    {
        // The converter receives the bound values in the order the paths are given.
        var multiBinding = new MultiBinding { Converter = converter };
        foreach (string path in paths)
            multiBinding.Bindings.Add(new Binding(path));
        return multiBinding;
    }

    /// <summary>
    /// Both unselected states use "Background" in light and "DMHighlitedFrameBackground" in dark,
    /// so only the selected state shows the section colour. For example, the wrongly answered
    /// section passes "Incorrect" twice, so it keeps that colour in both themes.
    /// </summary>
    private static SelectedAndHasItemsToObjectConverter CreateBackgroundConverter(string selectedKey, string? selectedDarkKey = null)
    {
        var converter = new SelectedAndHasItemsToObjectConverter
        {
            NoItems = GetColorValue("Background"),
            NoItemsDark = GetColorValue("DMHighlitedFrameBackground"),
            ItemsNotSelected = GetColorValue("Background"),
            ItemsNotSelectedDark = GetColorValue("DMHighlitedFrameBackground"),
            ItemsAndSelected = GetColorValue(selectedKey)
        };
        // Without a dark key, ItemsAndSelected is used in both light and dark themes.
        if (selectedDarkKey != null)
            converter.ItemsAndSelectedDark = GetColorValue(selectedDarkKey);
        return converter;
    }

    private static SelectedAndHasItemsToObjectConverter CreateTextColorConverter()
    {
        // Both empty states use "GreyedOut", so a button for an empty list looks disabled in
        // either theme. The selected pair swaps the unselected pair, so text stays readable
        // against the coloured background.
        return new SelectedAndHasItemsToObjectConverter
        {
            NoItems = GetColorValue("GreyedOut"),
            NoItemsDark = GetColorValue("GreyedOut"),
            ItemsNotSelected = GetColorValue("Text"),
            ItemsNotSelectedDark = GetColorValue("TextColoredBackground"),
            ItemsAndSelected = GetColorValue("TextColoredBackground"),
            ItemsAndSelectedDark = GetColorValue("Text")
        };
    }

    /// <summary>
    /// Resources are resolved once while the page is built, so these values stay fixed for the
    /// lifetime of the page.
    /// </summary>
    private static Color GetColorValue(string key)
    {
        IMarkupExtension<Color> extension = new GetColor { Key = key };
        // The extension is called directly, outside XAML parsing, with no service provider, and
        // returns the value for the key.
        return extension.ProvideValue(null!);
    }

    private static string GetTranslationValue(string key)
    {
        IMarkupExtension<string> extension = new GetTranslation { Key = key };
        // The text is looked up once, so it is not refreshed for the lifetime of the page.
        return extension.ProvideValue(null!);
    }

    private static string GetImageValue(string key)
    {
        IMarkupExtension<string> extension = new GetImage { Key = key };
        // The extension returns a string, which is assigned to Image.Source and converted there to
        // an image source.
        return extension.ProvideValue(null!);
    }
}
