/*
 * Receives calls from page script as jsBridge.invokeAction and forwards them to the
 * HybridWebView's ReciveJavaScript command as a (context, id, data) tuple. It holds the handler
 * only weakly and drops the call once the handler has been collected.
 */
using Android.Webkit;
using Java.Interop;
using Lernplattform.Maui.Views;
using System.Text.RegularExpressions;

namespace Lernplattform.Maui.Platforms.Android;
public class JSBridge : Java.Lang.Object
{
    readonly WeakReference<HybridWebViewHandler> hybridWebViewRenderer;

    internal JSBridge(HybridWebViewHandler hybridRenderer)
    {
        hybridWebViewRenderer = new WeakReference<HybridWebViewHandler>(hybridRenderer);
    }

    [JavascriptInterface]
    [Export("invokeAction")]
    public void InvokeAction(string data)
    {
        if (hybridWebViewRenderer == null)
        {
            return;
        }

        if (!hybridWebViewRenderer.TryGetTarget(out HybridWebViewHandler hybridRenderer))
        {
            return;
        }

        Match split = HybridWebView.JsInvokeSpliter().Match(data);

        // Input that the splitter pattern does not match is dropped.
        if (!split.Success || split.Groups.Count<3)
        {
            return;
        }

        // Invoke the callback on our Element
        hybridRenderer?.VirtualView.ReciveJavaScript?.Execute((split.Groups[1].Value,split.Groups[2].Value,split.Groups[3].Value));
    }

}
