/*
 * Shows a background image inside a scroll view, with two view slots placed into named containers.
 * Each slot has a change callback that forwards the new value into its container. ScrollTo works
 * in the opposite direction. On every binding-context change the control creates a command and
 * pushes it out to the bound source. Invoking that command scrolls vertically through Scroll,
 * which runs on the scroll view's dispatcher and reports any failure instead of throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using static Lernplattform.Core.Helper;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Lernplattform.Maui.Views;

public partial class ImageScrollBackground : ContentView
{
    public static readonly BindableProperty BackgroundSourceProperty = BindableProperty.Create(
        nameof(BackgroundSource), typeof(ImageSource), typeof(ImageScrollBackground),
        null, BindingMode.OneWay,
        propertyChanged: BackgroundImageSourceChanged);
    
    public static readonly BindableProperty TopContentViewProperty = BindableProperty.Create(
        nameof(TopContentView), typeof(View), typeof(ImageScrollBackground),
        null, BindingMode.OneWay,
        propertyChanged: TopContentViewChanged);

    public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(
        nameof(ContentView), typeof(View), typeof(ImageScrollBackground),
        null, BindingMode.OneWay,
        propertyChanged: ContentViewChanged);

    /// <summary>
    /// OneWayToSource means the control writes this value and the binding copies it to the source,
    /// so a view model can receive the command.
    /// </summary>
    public static readonly BindableProperty ScrollToProperty = BindableProperty.Create(
        nameof(ScrollTo), typeof(ICommand), typeof(ImageScrollBackground),
        null, BindingMode.OneWayToSource);

    public ImageSource? BackgroundSource {
        get => (ImageSource)GetValue(BackgroundSourceProperty);
        set => SetValue(BackgroundSourceProperty, value);
    }

    /// <summary>
    /// Ignores null and non-ImageSource values, so clearing the property leaves the last image
    /// displayed.
    /// </summary>
    private static void BackgroundImageSourceChanged(BindableObject bindable, object oldValue, object newValue) {
        if (bindable is not ImageScrollBackground Background) return;
        if (newValue is not ImageSource _BackgroundSource) return;
        Background.BackgroundImage.Source = _BackgroundSource;
    }

    public View? TopContentView {
        get => (View)GetValue(TopContentViewProperty);
        set => SetValue(TopContentViewProperty, value);
    }

    /// <summary>
    /// A null view is skipped, so the container keeps its previous content.
    /// </summary>
    private static void TopContentViewChanged(BindableObject bindable, object oldValue, object newValue) {
        if (bindable is not ImageScrollBackground Background) return;
        if (newValue is not View _TopContentView) return;
        Background.TopContentContainer.Content = _TopContentView;
    }

    public View? ContentView {
        get => (View)GetValue(ContentViewProperty);
        set => SetValue(ContentViewProperty, value);
    }

    /// <summary>
    /// Same rule as the top slot: only a non-null View replaces ContentContainer's content.
    /// </summary>
    private static void ContentViewChanged(BindableObject bindable, object oldValue, object newValue) {
        if (bindable is not ImageScrollBackground Background) return;
        if (newValue is not View _ContentView) return;
        Background.ContentContainer.Content = _ContentView;
    }

    public ICommand? ScrollTo {
        get => (ICommand)GetValue(ScrollToProperty);
        set => SetValue(ScrollToProperty, value);
    }
    
    public ImageScrollBackground() {
        InitializeComponent();
    }

    /// <summary>
    /// Rebuilds the command on each context change and raises the change notification explicitly so
    /// the new source receives it. Executing it with 300, for example, scrolls to (0, 300) with
    /// animation. The parameter type is int.
    /// </summary>
    protected override void OnBindingContextChanged() {
        ScrollTo = new RelayCommand<int>(async y => await Scroll(0, y, true));
        OnPropertyChanged(nameof(ScrollTo));
        base.OnBindingContextChanged();
    }

    /// <summary>
    /// Marshals the scroll onto the scroll view's dispatcher. Exceptions from ScrollToAsync are
    /// caught inside, passed to Context.ReportException with true, and not rethrown, so the
    /// returned task completes even when the scroll fails.
    /// </summary>
    public async Task Scroll(double x, double y, bool animated) {
        await BackgroundScrollView.Dispatcher.DispatchAsync(async () => {
            try {
                await BackgroundScrollView.ScrollToAsync(x, y, animated);
            } catch (Exception e) {
                await Context.ReportException(e, true);
            }
        });
    }
}
