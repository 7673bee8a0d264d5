/*
 * Connects a HybridWebView to an Android WebView so that page script can call into .NET and .NET
 * can run script in the page. CreatePlatformView enables JavaScript and DOM storage, installs a
 * client that injects the invokeCSharpAction function whenever a page starts loading, and
 * registers a JSBridge under the name jsBridge. ConnectHandler loads the current source and
 * subscribes to source changes and script requests, and DisconnectHandler unsubscribes and
 * disposes the bridge. Script that needs no response is posted to a captured synchronization
 * context.
 */
using Android.Webkit;
using Lernplattform.Maui.Views;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Lernplattform.Maui.Platforms.Android;

public class HybridWebViewHandler : ViewHandler<HybridWebView, global::Android.Webkit.WebView>
{
    /// <summary>
    /// Joins context, frageId and data with ':_:' into one string for jsBridge.invokeAction, which
    /// JSBridge splits again; for example invokeCSharpAction('a', '7', 'x') sends 'a:_:7:_:x'.
    /// </summary>
    private const string JavascriptFunction = "function invokeCSharpAction(context, frageId, data){jsBridge.invokeAction(context + ':_:' + frageId + ':_:' + data);}";
    private JSBridge jsBridgeHandler;
    /// <summary>
    /// Static and overwritten by each constructor, so all handlers share the context that was
    /// current when the latest one was created; CreatePlatformView only fills it if that was null.
    /// </summary>
    private static SynchronizationContext sync;

    public HybridWebViewHandler() : base(HybridWebViewMapper)
    {
        sync = SynchronizationContext.Current;
    }

    protected override global::Android.Webkit.WebView CreatePlatformView()
    {
        if (sync == null)
        {
            sync = SynchronizationContext.Current;
        }

        var webView = new global::Android.Webkit.WebView(Context);
        jsBridgeHandler = new JSBridge(this);

        webView.Settings.JavaScriptEnabled = true;
        webView.Settings.DomStorageEnabled = true;

#pragma warning disable CA1416 // OnError wird nur aufgerufen, wenn der Error nicht älter als von Android 23 ist
        // The client evaluates the injected script at every page start and forwards page-finished
        // and HTTP error events to the virtual view.
        webView.SetWebViewClient(new JavascriptWebViewClient { OnHttpErrorEvent = VirtualView.OnError, OnPageFinishedEvent = VirtualView.OnPageFinished, AttatchJavascriptEveryPage = "javascript: " + JavascriptFunction });
#pragma warning restore CA1416
        webView.AddJavascriptInterface(jsBridgeHandler, "jsBridge");

        return webView;
    }

    protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
    {
        base.ConnectHandler(platformView);

        // Loads a source set before the handler connected, because the SourceChanged subscription
        // below only sees later changes.
        if (VirtualView.Source != null)
        {
            VirtualView_SourceChanged(platformView, VirtualView.Source);
        }

        VirtualView.SourceChanged += VirtualView_SourceChanged;
        VirtualView.ExecuteJavaScriptEvent += VirtualView_ExecuteJavaScript;
        // Assigned rather than subscribed, so this handler replaces any delegate set before.
        VirtualView.ExecuteJavaScriptWithResponse = VirtualView_ExecuteJavaScriptWithResponse;
    }

    static void LoadSource(WebViewSource source, global::Android.Webkit.WebView control)
    {
        if (source is HtmlWebViewSource html)
        {
            // Loads the HTML string as UTF-8 text/html with no base URL; source types other than
            // HTML and URL are ignored.
            control.LoadDataWithBaseURL(null, html.Html, "text/html", "utf-8", null);
        }
        else if (source is UrlWebViewSource url)
        {
            control.LoadUrl(url.Url);
        }
    }

    void VirtualView_SourceChanged(object sender, WebViewSource e)
    {
        LoadSource(e, PlatformView);
    }

    void VirtualView_ExecuteJavaScript(object sender, EvaluateJavaScriptAsyncRequest e)
    {
        if (PlatformView is not null)
        {
            // Posted to the captured context because WebView calls must run on the thread that
            // created the view; nothing runs when no context was captured.
            sync?.Post(o => PlatformView.EvaluateJavascript(e.Script, null), null);
        }
    }

    async Task<string> VirtualView_ExecuteJavaScriptWithResponse(string arg)
    {
        var request = new EvaluateJavaScriptAsyncRequest(arg);
        var task = request.Task;
        // The request's task completes when the platform evaluation reports its result, which is
        // returned as the awaited string.
        PlatformView.EvaluateJavaScript(request);
        return await task;
    }

    protected override void DisconnectHandler(global::Android.Webkit.WebView platformView)
    {
        base.DisconnectHandler(platformView);

        VirtualView.SourceChanged -= VirtualView_SourceChanged;
        VirtualView.ExecuteJavaScriptEvent -= VirtualView_ExecuteJavaScript;
        jsBridgeHandler?.Dispose();
    }

    public static PropertyMapper<HybridWebView, HybridWebViewHandler> HybridWebViewMapper = new(ViewMapper)
    {
    };
}

public class JavascriptWebViewClient : WebViewClient
{
    /// <summary>
    /// Set by the handler to the function prefixed with 'javascript: ' and evaluated in
    /// OnPageStarted; empty by default.
    /// </summary>
    public string AttatchJavascriptEveryPage = string.Empty;
    public EventHandler<string> OnPageFinishedEvent;
    public EventHandler<int> OnHttpErrorEvent;

    public override void OnPageStarted(global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
    {
        base.OnPageStarted(view, url, favicon);
        if (view != null)
        {
            view.EvaluateJavascript(AttatchJavascriptEveryPage, null);
        }
    }

    public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
    {
        base.OnPageFinished(view, url);

        OnPageFinishedEvent?.Invoke(view, url ?? string.Empty);
    }

    public override void OnReceivedHttpError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
    {
        // The base method exists only from API 23, so it is called only there, while the event
        // below is raised on every version.
        if (OperatingSystem.IsAndroidVersionAtLeast(23))
        {
            base.OnReceivedHttpError(view, request, errorResponse);
        }

        // Reports 901 when errorResponse is null.
        OnHttpErrorEvent?.Invoke(view, errorResponse?.StatusCode ?? 901);
    }
}
