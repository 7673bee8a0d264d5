/*
 * Implements a fold-out panel: the ContentView value is placed in HiddenContent, and tapping
 * ToggleText flips IsUnfolded. While folded, the first row of ShowModeGrid is HeightFolded minus
 * 40 high and ShadowBox is shown. Unfolding hides ShadowBox, makes that row star-sized and moves
 * to the "IsVisible" visual state. The toggle label shows FoldedText or UnfoldedText to match the
 * state, and each text handler changes the label only while its own state is current.
 */
using static Lernplattform.Core.Helper;
using Lernplattform.Core.Extentions;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views {
	public partial class ShowMoreView : ContentView {
		public static readonly BindableProperty HeightFoldedProperty =
			BindableProperty.Create(nameof(HeightFolded), typeof(double), typeof(ShowMoreView), default, propertyChanged: HeightFoldedPropertyChanged);
		private static void HeightFoldedPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			if (bindable is not ShowMoreView @this) {
				return;
			}
			if (newValue is not double height) {
				return;
			}

			// Only the first row definition is resized; if ShowModeGrid has no rows, the handler
			// does nothing.
			var row = @this.ShowModeGrid.RowDefinitions.FirstOrDefault();
			if (row is null) {
				return;
			}

			// Heights below 40 are raised to 40, so 100 gives a row and shadow height of 60, and
			// 25 gives 0.
			height = height < 40 ? 40 : height;

			// The resize goes through the view's dispatcher, and any exception thrown while
			// setting the heights is passed to ReportException instead of leaving the callback.
			@this.Dispatcher.Dispatch(async () => {
				try {
					row.Height = height - 40;
					@this.ShadowBox.HeightRequest = height - 40;
				}
				catch (Exception e) {
					await e.ReportException(true);
				}
			});
		}

		public double HeightFolded {
			get => (double)GetValue(HeightFoldedProperty);
			set => SetValue(HeightFoldedProperty, value);
		}

		public static readonly BindableProperty ContentViewProperty =
			BindableProperty.Create(nameof(ContentView), typeof(View), typeof(ShowMoreView), null, propertyChanged: ContentViewPropertyChanged);
		private static void ContentViewPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			if (bindable is not ShowMoreView @this) {
				return;
			}
			if (newValue is not View newView) {
				return;
			}

			@this.HiddenContent.Content = newView;
		}

		public View ContentView {
			get => (View)GetValue(ContentViewProperty);
			set => SetValue(ContentViewProperty, value);
		}

		public static readonly BindableProperty UnfoldedTextProperty =
			BindableProperty.Create(nameof(UnfoldedText), typeof(string), typeof(ShowMoreView), null, propertyChanged: UnfoldedTextPropertyChanged);
		private static void UnfoldedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			if (bindable is not ShowMoreView @this) {
				return;
			}
			if (newValue is not string newText) {
				return;
			}

			// While folded, a new unfolded text is only stored; IsUnfoldedPropertyChanged puts it
			// on the label once the view unfolds.
			if (@this.IsUnfolded) {
				@this.ToggleText.Text = newText;
			}
		}

		public string UnfoldedText {
			get => (string)GetValue(UnfoldedTextProperty);
			set => SetValue(UnfoldedTextProperty, value);
		}

		public static readonly BindableProperty FoldedTextProperty =
			BindableProperty.Create(nameof(FoldedText), typeof(string), typeof(ShowMoreView), null, propertyChanged: FoldedTextPropertyChanged);
		private static void FoldedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			if (bindable is not ShowMoreView @this) {
				return;
			}
			if (newValue is not string newText) {
				return;
			}

			if (!@this.IsUnfolded) {
				@this.ToggleText.Text = newText;
			}
		}

		public string FoldedText {
			get => (string)GetValue(FoldedTextProperty);
			set => SetValue(FoldedTextProperty, value);
		}

		public static readonly BindableProperty IsUnfoldedProperty =
			BindableProperty.Create(nameof(IsUnfolded), typeof(bool), typeof(ShowMoreView), false, propertyChanged: IsUnfoldedPropertyChanged);
		private static void IsUnfoldedPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			if (bindable is not ShowMoreView @this) {
				return;
			}
			if (newValue is not bool newIsUnfolded) {
				return;
			}
			// Both values must be booleans and must differ, so setting the same state again leaves
			// the label, row, shadow and visual state untouched.
			if (oldValue is not bool oldIsUnfolded) {
				return;
			}
			if (newIsUnfolded == oldIsUnfolded) {
				return;
			}

			// The label is set before the row lookup, so it changes even when ShowModeGrid has no
			// rows.
			@this.ToggleText.Text = newIsUnfolded ? @this.UnfoldedText : @this.FoldedText;

			if (newIsUnfolded) {
				var showRow = @this.ShowModeGrid.RowDefinitions.FirstOrDefault();
				if (showRow is null) {
					return;
				}

				@this.ShadowBox.IsVisible = false;

				// Star sizing replaces the fixed folded height, so the row takes the remaining
				// space of the grid.
				showRow.Height = GridLength.Star;
				VisualStateManager.GoToState(@this, "IsVisible");
			}
			else {
				var hiddenRow = @this.ShowModeGrid.RowDefinitions.FirstOrDefault();
				if (hiddenRow is null) {
					return;
				}

				@this.ShadowBox.IsVisible = true;

				// As in the HeightFolded handler, heights below 40 are raised to 40, so the row
				// height never becomes negative.
				hiddenRow.Height = Math.Max(@this.HeightFolded, 40) - 40;
				VisualStateManager.GoToState(@this, "IsHidden");
			}
		}

		public bool IsUnfolded {
			get => (bool)GetValue(IsUnfoldedProperty);
			set => SetValue(IsUnfoldedProperty, value);
		}

		public ShowMoreView() {
			InitializeComponent();
		}

		/// <summary>
		/// Each tap flips IsUnfolded, and its change handler then updates the label, row height,
		/// shadow and visual state.
		/// </summary>
		private void ToggleText_Tapped(object sender, TappedEventArgs e) {
			IsUnfolded = !IsUnfolded;
		}
	}
}
