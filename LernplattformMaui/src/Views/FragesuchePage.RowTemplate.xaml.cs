/*
 * Builds the row template for FragesuchePage's search results. Each row is a three-column grid:
 * the first column shows the item's Nummer, the star-sized middle column shows its Text, and a
 * thin second row holds a dividing line across all three columns.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Lernplattform.Maui.Views;


public partial class FragesuchePage : BasePage
{
    private DataTemplate LoadDataTemplate()
    {
        // The factory runs once for each realized row, so every row gets its own controls and its
        // bindings resolve against that row's item.
        var loadData = new DataTemplate(() =>
        {
            Grid rootGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(new GridLength(85)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(80)),
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(new GridLength(0.8))
                }
            };
            // The indexer reads the application's resources and throws if "SearchCollection" is
            // not defined there.
            rootGrid.Style = (Style)Application.Current!.Resources["SearchCollection"];

            //TEXTE
			var selectedText = new Label
			{
                StyleId = "SelectedText",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            var selectedText2 = new Label
            {
                StyleId = "SelectedText2",
                Margin = new Thickness(0, 10),
                VerticalOptions= LayoutOptions.Center,
            };
            Grid.SetColumn(selectedText2, 1);
			// selectedText gets no Grid.SetColumn call, so it sits in column 0, the one that is 85
			// wide.
			selectedText.SetBinding(Label.TextProperty, new Binding("Nummer"));
			selectedText2.SetBinding(Label.TextProperty, new Binding("Text"));

			//DOUBLELINE
			var doubleLine = new Line
			{
                Margin = new Thickness(15, 0),
                StrokeThickness = 0.8,
            };
            Grid.SetColumnSpan(doubleLine, 3);
            Grid.SetRow(doubleLine, 1);

            // nameof(Width) gives just "Width", which the Self source resolves on the Line itself,
            // so the line's end point follows its own laid-out width.
            doubleLine.SetBinding(Line.X2Property, new Binding(nameof(Width), source: RelativeBindingSource.Self));

            rootGrid.Children.Add(selectedText);
            rootGrid.Children.Add(selectedText2);
            rootGrid.Children.Add(doubleLine);

            return rootGrid;
        });

        return loadData;
    }
}
