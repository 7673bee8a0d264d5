/*
 * Builds the settings page's sections in code rather than markup, and every element gets its data
 * through string-path bindings against the page's EinstellungenViewModel, which the constructor
 * sets as BindingContext. The section views are created without their own BindingContext, so their
 * bindings only resolve once they sit inside the page and inherit it. Visibility of lines and
 * bodies follows flags on the view model's Kapitelauswahl and Lernstandreset objects. Each
 * navigation to the page starts the view model's init command.
 */
namespace Lernplattform.Maui.Views;

public partial class EinstellungenPage : BasePage
{
    public EinstellungenPage(EinstellungenViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override void OnNavigateTo()
    {
        // The pattern check skips initialization if the BindingContext has been replaced by
        // another type; the returned task is discarded, so navigation does not wait for it.
        if (BindingContext is EinstellungenViewModel vm)
            _ = vm.InitCommand.ExecuteAsync(this);
    }

    private View CreateSettingsSections()
    {
        return new VerticalStackLayout
        {
            Children =
            {
                CreateKapitelauswahlContent(),
                CreateLernstandresetSection(),
                CreateSupportSection()
            }
        };
    }

    private static View CreateKapitelauswahlContent()
    {
        var topLine = new BoxView { HeightRequest = 1 };
        // Dotted paths bind to properties of a nested object on the view model, not to the view
        // model itself.
        topLine.SetBinding(VisualElement.IsVisibleProperty, "Kapitelauswahl.TopLineVisible");

        var settingsList = new CollectionView();
        settingsList.SetBinding(VisualElement.IsVisibleProperty, "Kapitelauswahl.IsUnfolded");
        settingsList.SetBinding(VisualElement.MinimumHeightRequestProperty, nameof(EinstellungenViewModel.MinHeight));
        settingsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(EinstellungenViewModel.KapitelauswahlSettings));

        var bottomLine = new BoxView { HeightRequest = 1 };
        bottomLine.SetBinding(VisualElement.IsVisibleProperty, "Kapitelauswahl.BottomLineVisible");

        var content = new VerticalStackLayout
        {
            Children = { topLine, settingsList, bottomLine }
        };
        // The outer layout has the same visibility binding as the list, so the separator lines are
        // hidden too while the section is folded.
        content.SetBinding(VisualElement.IsVisibleProperty, "Kapitelauswahl.IsUnfolded");
        return content;
    }

    private static View CreateLernstandresetSection()
    {
        var headerLabel = new Label();
        headerLabel.SetBinding(Label.TextProperty, "Lernstandreset.HeaderText");

        var header = new Grid { Children = { headerLabel } };
        var headerTap = new TapGestureRecognizer();
        headerTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EinstellungenViewModel.OpenHeadCommand));
        // The command receives the Lernstandreset object as its parameter.
        headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(EinstellungenViewModel.Lernstandreset));
        header.GestureRecognizers.Add(headerTap);

        var topLine = new BoxView { HeightRequest = 1 };
        topLine.SetBinding(VisualElement.IsVisibleProperty, "Lernstandreset.TopLineVisible");

        var resetButton = new Button { Text = "Zurücksetzen" };
        resetButton.SetBinding(Button.CommandProperty, nameof(EinstellungenViewModel.ResetLernstandCommand));

        var bottomLine = new BoxView { HeightRequest = 1 };
        bottomLine.SetBinding(VisualElement.IsVisibleProperty, "Lernstandreset.BottomLineVisible");

        var body = new VerticalStackLayout
        {
            Children = { topLine, resetButton, bottomLine }
        };
        // Only the body folds away; the header above it stays visible so it can still be tapped.
        body.SetBinding(VisualElement.IsVisibleProperty, "Lernstandreset.IsUnfolded");

        return new VerticalStackLayout
        {
            Children = { header, body }
        };
    }

    private static View CreateSupportSection()
    {
        var emailLabel = new Label { TextDecorations = TextDecorations.Underline };
        emailLabel.SetBinding(Label.TextProperty, nameof(EinstellungenViewModel.SupportEmail));

        var emailTap = new TapGestureRecognizer();
        // No CommandParameter is bound, so the command receives null.
        emailTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EinstellungenViewModel.SendEmailCommand));
        emailLabel.GestureRecognizers.Add(emailTap);

        return emailLabel;
    }
}
