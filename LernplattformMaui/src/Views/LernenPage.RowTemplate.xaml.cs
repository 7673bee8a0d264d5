/*
 * Builds, in code rather than XAML, the row layout used for each item in a list: a 60-unit-high
 * grid with the item's Nummer, its Name and a thin separator line beneath. The row's background
 * and both labels' text colours follow the item's IsSelected flag through converters. Those
 * converters hold light and dark colour pairs looked up by resource key. Tapping a row sends the
 * item itself to SelectThemaCommand on the nearest ancestor whose binding context is a
 * LernenViewModel.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;


namespace Lernplattform.Maui.Views;

public partial class LernenPage : BasePage
{
	static object LoadDataTemplate()
	{
		// Row heights 59.2 + 0.8 add up to the 60 HeightRequest, so the separator row takes
		// exactly the bottom 0.8 units.
		var grid = new Grid
		{
			HeightRequest = 60,
			Padding = new Thickness(20, 0),
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(25)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(60))
			},
			RowDefinitions =
			{
				new RowDefinition(new GridLength(59.2)),
				new RowDefinition(new GridLength(0.8))
			}
		};

		var backgroundConverter = new BoolToColorConverter
		{
			TrueLight = GetResourceColor("ColoredBackground"),
			FalseLight = GetResourceColor("Background"),
			TrueDark = GetResourceColor("ColoredBackground"),
			FalseDark = GetResourceColor("DMBackground")
		};
		grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: backgroundConverter));

		var tapGesture = new TapGestureRecognizer();
		tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
			new Binding("SelectThemaCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LernenViewModel))));
		// Binding "." passes the row's own data item as the command parameter.
		tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
		grid.GestureRecognizers.Add(tapGesture);

		var nummerLabel = new Label
		{
			VerticalOptions = LayoutOptions.Center
		};
		nummerLabel.SetBinding(Label.TextColorProperty, new Binding("IsSelected", converter: CreateTextColorConverter()));
		nummerLabel.SetBinding(Label.TextProperty, new Binding("Nummer"));
		grid.Children.Add(nummerLabel);

		var nameLabel = new Label
		{
			Margin = new Thickness(0, 5),
			VerticalOptions = LayoutOptions.Center,
			LineBreakMode = LineBreakMode.TailTruncation,
			MaxLines = 2
		};
		// The third column, 60 wide, receives no child here.
		Grid.SetColumn(nameLabel, 1);
		nameLabel.SetBinding(Label.TextColorProperty, new Binding("IsSelected", converter: CreateTextColorConverter()));
		nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
		grid.Children.Add(nameLabel);

		var separator = new Line
		{
			Margin = new Thickness(25, 0),
			StrokeThickness = 0.8
		};
		Grid.SetColumnSpan(separator, 3);
		Grid.SetRow(separator, 1);
		// X1 stays at 0, so the line runs across its own width, inset 25 on each side by the
		// margin.
		separator.SetBinding(Line.X2Property, new Binding("Width", source: RelativeBindingSource.Self));
		grid.Children.Add(separator);

		return grid;
	}

	/// <summary>
	/// Each call returns a new converter instance. In dark mode the selected and unselected text
	/// colours are swapped relative to light mode.
	/// </summary>
	static BoolToColorConverter CreateTextColorConverter()
	{
		return new BoolToColorConverter
		{
			TrueLight = GetResourceColor("TextColoredBackground"),
			FalseLight = GetResourceColor("Text"),
			TrueDark = GetResourceColor("Text"),
			FalseDark = GetResourceColor("TextColoredBackground")
		};
	}

	static Color GetResourceColor(string key)
	{
		var extension = new GetColor { Key = key };
		// Passes no service provider to ProvideValue.
		return ((IMarkupExtension<Color>)extension).ProvideValue(null);
	}
}
