/*
 * Bridges a view model and a web view through bindable properties and events. A new Source is
 * forwarded to SourceChanged subscribers on the dispatcher. Script requests go out through
 * ExecuteJavaScriptEvent, and page HTML comes back through the ExecuteJavaScriptWithResponse
 * delegate. Page-finished and HTTP-error callbacks run bound commands. Whenever the binding
 * context changes, the view pushes its InvokeJavaScript command and GetCurrentHtml function to the
 * view model through OneWayToSource and TwoWay bindings. The allocated height is written back to
 * ContentHeight.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using static Lernplattform.Core.Helper;
using Lernplattform.Core.Extentions;

using Microsoft.Maui.Dispatching;

namespace Lernplattform.Maui.Views;

public partial class HybridWebView : View
{
    /// <summary>
    /// TwoWay so the height set in OnSizeAllocated flows back to the bound view model.
    /// </summary>
    public static readonly BindableProperty ContentHeightProperty = BindableProperty.Create(
        nameof(ContentHeight),
        typeof(double),
        typeof(HybridWebView),
        defaultBindingMode: BindingMode.TwoWay);
    public double ContentHeight
    {
        get => (double)this.GetValue(ContentHeightProperty);
        set => SetValue(ContentHeightProperty, value);
    }

    public static readonly BindableProperty SourceProperty = BindableProperty.Create(
        nameof(Source),
        typeof(WebViewSource),
        typeof(HybridWebView),
        propertyChanged: OnSourceChanged);

    public WebViewSource Source
    {
        get => (WebViewSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// A null or non-WebViewSource value is ignored; subscribers are invoked through the
    /// dispatcher, and any exception they throw is reported instead of propagated.
    /// </summary>
    private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (newValue is not WebViewSource src)
            return;

        HybridWebView context = bindable as HybridWebView;

        _ = bindable.Dispatcher.Dispatch(async () =>
        {
            try
            {
                context?.SourceChanged?.Invoke(context, src);
            }
            catch (Exception e) { await e.ReportException(); }
        });
    }

    public static readonly BindableProperty OnPageFinishLoadingProperty = BindableProperty.Create(
        nameof(OnPageFinishLoading),
        typeof(ICommand),
        typeof(HybridWebView));

    public ICommand OnPageFinishLoading
    {
        get => (ICommand)GetValue(OnPageFinishLoadingProperty);
        set => SetValue(OnPageFinishLoadingProperty, value);
    }

    /// <summary>
    /// Passes the loaded URL to the bound command; nothing happens when no command is bound.
    /// </summary>
    public void OnPageFinished(object sender, string url)
    {
        this.OnPageFinishLoading?.Execute(url);
    }

    public static readonly BindableProperty OnHttpErrorProperty = BindableProperty.Create(
        nameof(OnHttpError),
        typeof(ICommand),
        typeof(HybridWebView));

    public ICommand OnHttpError
    {
        get => (ICommand)GetValue(OnHttpErrorProperty);
        set => SetValue(OnHttpErrorProperty, value);
    }

    /// <summary>
    /// Passes the HTTP status code to the bound command, if one is bound.
    /// </summary>
    public void OnError(object sender, int httpError)
    {
        OnHttpError?.Execute(httpError);
    }

    public event EventHandler<WebViewSource> SourceChanged;
    public static readonly BindableProperty InvokeJavaScriptProperty = BindableProperty.Create(
        nameof(InvokeJavaScript),
        typeof(ICommand),
        typeof(HybridWebView),
        defaultBindingMode: BindingMode.OneWayToSource);

    public ICommand InvokeJavaScript
    {
        get => (ICommand)GetValue(InvokeJavaScriptProperty);
        set => SetValue(InvokeJavaScriptProperty, value);
    }

    public event EventHandler<EvaluateJavaScriptAsyncRequest> ExecuteJavaScriptEvent;

    /// <summary>
    /// Delegate that evaluates a script and returns its result as a string; while it is null,
    /// ExecuteJavascriptWithResponse returns an empty string.
    /// </summary>
    public Func<string, Task<string>> ExecuteJavaScriptWithResponse;

    public static readonly BindableProperty GetCurrentHtmlProperty = BindableProperty.Create(
        nameof(GetCurrentHtml),
        typeof(Func<Task<string>>),
        typeof(HybridWebView),
        defaultBindingMode: BindingMode.TwoWay);

    public Func<Task<string>> GetCurrentHtml
    {
        get => (Func<Task<string>>)GetValue(GetCurrentHtmlProperty);
        set => SetValue(GetCurrentHtmlProperty, value);
    }

    /// <summary>
    /// Splits text into three groups around ":_:"; the first group is greedy, so "a:_:b:_:c:_:d"
    /// gives "a:_:b", "c", "d", and the last group also spans line breaks.
    /// </summary>
    [GeneratedRegex("(.*):_:(.*):_:((.|\\s)*)")]
    public static partial Regex JsInvokeSpliter();

    public static readonly BindableProperty ReciveJavaScriptProperty = BindableProperty.Create(
        nameof(ReciveJavaScript),
        typeof(ICommand),
        typeof(HybridWebView));

    public ICommand ReciveJavaScript
    {
        get => (ICommand)GetValue(ReciveJavaScriptProperty);
        set => SetValue(ReciveJavaScriptProperty, value);
    }

    /// <summary>
    /// Records the allocated height before layout continues, so the view model sees the size the
    /// view received.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        this.ContentHeight = height;
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// A new command and function are assigned on each change of binding context, so that they
    /// reach the new view model through the OneWayToSource and TwoWay bindings; the explicit change
    /// notification re-announces InvokeJavaScript.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        this.InvokeJavaScript = new RelayCommand<string>(ExecuteJavascript);
        this.GetCurrentHtml = ExecuteJavascriptWithResponse;
        this.OnPropertyChanged(nameof(this.InvokeJavaScript));
    }

    /// <summary>
    /// Takes object so it fits the RelayCommand; non-string input is ignored, and the script is
    /// handed to subscribers without waiting for a result.
    /// </summary>
    public void ExecuteJavascript(object javascript)
    {
        if (javascript is not string js)
            return;

        ExecuteJavaScriptEvent?.Invoke(this, new EvaluateJavaScriptAsyncRequest(js));
    }

    /// <summary>
    /// Runs the script on the dispatcher and captures its result in the closure, returning the
    /// outerHTML of the element with id contentDiv; it returns empty when no delegate is set or
    /// when the call throws, after the exception is reported.
    /// </summary>
    public async Task<string> ExecuteJavascriptWithResponse()
    {
        string result = string.Empty;
        if (ExecuteJavaScriptWithResponse is null)
            return result;

        await this.Dispatcher.DispatchAsync(async () =>
        {
            try
            {
                result = await this.ExecuteJavaScriptWithResponse("(function() { return document.getElementById('contentDiv').outerHTML; })();");
            }
            catch (Exception e) { await e.ReportException(); }
        });

        return result;
    }
}
