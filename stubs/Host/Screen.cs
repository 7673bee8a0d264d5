// Stand-in for the phone's screen: prints the current page and its open popups as text and turns
// the Host's commands into the touches and key presses a screen would deliver. The question page's
// web view runs no script: it keeps the loaded HTML as text and applies what the app's scripts
// `changeDivContent("#id", "…")` ask for (the element of that id gets the new content), so `html`
// shows the question on screen; other scripts are only logged.
using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Lernplattform.Host;

public class Screen(Window window)
{
    private readonly Dictionary<(Element, object), View> itemViews = new();
    private List<(string Text, Element Element, object? Item)> targets = [];

    public Window Window => window;

    /// <summary>The page the user sees: the top popup, else the current page of the window's navigation.</summary>
    public Page CurrentPage => Popups().LastOrDefault() ?? ShownPage(window.Page);

    public static Page ShownPage(Page? page) => page switch
    {
        FlyoutPage flyout when flyout.IsPresented => flyout.Flyout,
        FlyoutPage flyout => ShownPage(flyout.Detail),
        NavigationPage navigation => navigation.CurrentPage is { } current ? ShownPage(current) : navigation,
        _ => page!,
    };

    public static IReadOnlyList<Page> Popups() =>
        Mopups.Services.MopupService.Instance.PopupStack.Cast<Page>().ToList();

    // Tappable texts that stand more than once on the screen; they are named after their section.
    private HashSet<string> doppelt = [];

    public string Render()
    {
        doppelt = [];
        var text = Schreibe();
        doppelt = targets.Where(t => t.Item is null && (t.Element is Button || HasTap(t.Element))).GroupBy(t => t.Text)
            .Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
        return doppelt.Count == 0 ? text : Schreibe();
    }

    private string Schreibe()
    {
        targets = [];
        var text = new StringBuilder();
        var page = ShownPage(window.Page);
        Write(text, page, "");
        foreach (var popup in Popups())
        {
            text.AppendLine("--- Popup ---");
            Write(text, popup, "");
        }
        return text.ToString();
    }

    private void Write(StringBuilder text, Page page, string indent)
    {
        text.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
        foreach (var item in (page as IPageContainer<Page>) is null && page is FlyoutPage ? [] : Children(page))
            WriteElement(text, item, indent);
        foreach (var toolbar in page.ToolbarItems)
            Line(text, indent, $"[Menü: {toolbar.Text}]", toolbar, null);
    }

    private void WriteElement(StringBuilder text, Element element, string indent)
    {
        if (element is VisualElement { IsVisible: false }) return;
        switch (element)
        {
            case Label label:
                var labelText = label.FormattedText?.ToString() ?? label.Text;
                if (!string.IsNullOrWhiteSpace(labelText)) Line(text, indent, labelText.Trim(), label, null);
                break;
            case Entry entry:
                Line(text, indent, $"[Eingabe {Name(entry) ?? (entry.Placeholder is { Length: > 0 } hint ? hint : Davor(entry))}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]", entry, null);
                break;
            case Editor editor:
                Line(text, indent, $"[Eingabe {Name(editor) ?? editor.Placeholder}: {editor.Text}]", editor, null);
                break;
            case Button button:
                Line(text, indent, $"[{(string.IsNullOrWhiteSpace(button.Text) ? Name(button) ?? "Knopf" : button.Text)}]", button, null);
                break;
            case Switch toggle:
                Line(text, indent, $"[{string.Join(" ", new[] { Name(toggle), Beschriftung(toggle) }.OfType<string>().Distinct().DefaultIfEmpty("Schalter"))}: {(toggle.IsToggled ? "an" : "aus")}]", toggle, null);
                break;
            case CheckBox box:
                Line(text, indent, $"[{Name(box) ?? Beschriftung(box) ?? "Haken"}: {(box.IsChecked ? "x" : " ")}]", box, null);
                break;
            case ProgressBar bar:
                Line(text, indent, $"[Fortschritt {bar.Progress:P0}]", bar, null);
                break;
            case GraphicsView drawing:
                // A drawn view (progress, charts): the values and texts it draws.
                var werte = new[] { "Progress", "ProgressText", "DescriptionText", "Description" }
                    .Select(n => drawing.GetType().GetProperty(n)?.GetValue(drawing)?.ToString()).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                if (werte.Count > 0) Line(text, indent, "(" + string.Join(" ", werte) + ")", drawing, null);
                else foreach (var zeile in Gezeichnet(drawing)) Line(text, indent, zeile, drawing, null);
                break;
            case WebView webView when webView.Source is HtmlWebViewSource { Html: { } seite }:
                // A web page (a hint): the text it shows.
                var seitenText = Regex.Replace(Regex.Replace(seite, @"<(script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " ");
                Line(text, indent, System.Net.WebUtility.HtmlDecode(Regex.Replace(seitenText, @"\s+", " ")).Trim(), webView, null);
                break;
            case Lernplattform.Maui.Views.HybridWebView web:
                Attach(web);
                Line(text, indent, "[Frage-Ansicht (html)]", web, null);
                break;
            case ItemsView items when items.ItemsSource is IEnumerable source:
                foreach (var item in source)
                {
                    var view = ItemView(items, item, items.ItemTemplate);
                    if (view is null) Line(text, indent, "- " + item, items, item);
                    else
                    {
                        var before = text.Length;
                        WriteElement(text, view, indent + "  ");
                        if (text.Length == before) Line(text, indent, "- " + item, items, item);
                        else targets.Add((Flatten(text.ToString(before, text.Length - before)), items, item));
                    }
                }
                return;
            default:
                if (HasTap(element) && element is View tapView)
                {
                    var before = text.Length;
                    foreach (var child in Children(element)) WriteElement(text, child, indent);
                    // a tappable icon without text (an arrow, a bookmark) is named after the labels of its row and before it
                    if (text.Length == before) Line(text, indent, $"[› {string.Join(" ", new[] { Zeile(element), Davor(element) }.OfType<string>().Distinct().DefaultIfEmpty("Symbol"))}{(element is Image { Source: FileImageSource { File.Length: > 0 } bild } ? $" ({Path.GetFileNameWithoutExtension(bild.File)})" : "")}]", tapView, null);
                    else targets.Add((Flatten(text.ToString(before, text.Length - before)), tapView, null));
                    return;
                }
                break;
        }
        foreach (var child in Children(element)) WriteElement(text, child, indent);
    }

    private static string Flatten(string text) => string.Join(" ", text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));

    private void Line(StringBuilder text, string indent, string line, Element element, object? item)
    {
        // a text that stands more than once (a "Lernen" under each list) is named by the label of its section
        if (item is null && doppelt.Contains(line) && (element is Button || HasTap(element)) && Abschnitt(element) is { } abschnitt)
            line = line.EndsWith(']') ? $"{line[..^1]} ({abschnitt})]" : $"{line} ({abschnitt})";
        text.Append(indent).AppendLine(line);
        targets.Add((line, element, item));
    }

    private View? ItemView(Element owner, object item, DataTemplate? template)
    {
        if (template is null) return null;
        if (itemViews.TryGetValue((owner, item), out var view)) return view;
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, owner);
        view = template.CreateContent() switch { View v => v, ViewCell cell => cell.View, _ => null };
        if (view is null) return null;
        view.BindingContext = item;
        view.Parent = owner;
        itemViews[(owner, item)] = view;
        return view;
    }

    public static IEnumerable<Element> Children(Element element) => element switch
    {
        ContentPage page => page.Content is null ? [] : [page.Content],
        ContentView view when view.Content is not null && view is not TemplatedView { ControlTemplate: not null } => [view.Content],
        _ => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()
            .Concat(element is ContentView { Content: { } c } && !((IVisualTreeElement)element).GetVisualChildren().Contains(c) ? [c] : []),
    };

    private static bool HasTap(Element element) =>
        element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    /// <summary>The label beside a switch: the next one in its layout, else the one before.</summary>
    private static string? Beschriftung(Element element)
    {
        if (element.Parent is null) return null;
        var siblings = Children(element.Parent).ToList();
        var at = siblings.IndexOf(element);
        return siblings.Skip(at + 1).Concat(siblings.Take(at).Reverse()).OfType<Label>().FirstOrDefault(l => !string.IsNullOrWhiteSpace(l.Text))?.Text;
    }

    /// <summary>The label above an entry: the last one before it (or its frame) in its layout.</summary>
    private static string? Davor(Element element)
    {
        for (var e = element; e.Parent is not null; e = e.Parent)
        {
            if (e.Parent is not Layout layout) continue;
            return layout.Children.OfType<Element>().TakeWhile(c => c != e).OfType<Label>().LastOrDefault(l => !string.IsNullOrWhiteSpace(l.Text))?.Text;
        }
        return null;
    }

    /// <summary>The section a view stands in: the first label shown by the nearest view before it or before one of its parents.</summary>
    private static string? Abschnitt(Element element)
    {
        for (var e = element; e.Parent is not null and not Page; e = e.Parent)
            foreach (var davor in Children(e.Parent).TakeWhile(c => c != e).Reverse())
                if (ErstesLabel(davor) is { } text) return text;
        return null;
    }

    private static string? ErstesLabel(Element element) => element switch
    {
        VisualElement { IsVisible: false } => null,
        Label { Text: { } text } when !string.IsNullOrWhiteSpace(text) => text,
        _ => Children(element).Select(ErstesLabel).FirstOrDefault(t => t is not null),
    };

    /// <summary>
    /// What a chart shows: it is drawn as on the screen, and its figures are read from the drawing as it
    /// stands then (the pie's shares, each bar's labels under and above it and the day it stands for).
    /// </summary>
    private static IEnumerable<string> Gezeichnet(GraphicsView view)
    {
        if (view.Drawable is null) return [];
        var aufrufe = Leinwand.Zeichne(view.Drawable);
        var de = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
        switch (view.Drawable)
        {
            case Lernplattform.Maui.Views.KreisDiagrammView.KreisDiagrammDrawing { Statistik.Score_Statistik: not null } kreis:
                string Anteil(string feld) => ((float)kreis.GetType().GetField(feld, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(kreis)!).ToString("0.#", de) + " %";
                return [$"(Kreis: {Anteil("richtig")} richtig, {Anteil("teilweiseRichtig")} teilweise richtig, {Anteil("falsch")} falsch, {Anteil("nichtGelernt")} nicht gelernt)"];
            case Lernplattform.Maui.Views.BalkenDiagrammView.BalkenDiagrammDrawing balken:
                // the bars stand in columns; what is written in a column is its total and the day under it
                var spalten = aufrufe.Where(a => a.Name == "FillRectangle").Select(a => (float)a.Args[0]!).Distinct().ToList();
                return spalten.Take(balken.CurrentStats.Count).Select((x, i) =>
                {
                    var texte = aufrufe.Where(a => a.Name == "DrawString" && (float)a.Args[1]! == x).Select(a => (string)a.Args[0]!).ToList();
                    var tag = balken.CurrentStats[i];
                    return $"(Balken {string.Join(" ", texte.Where(t => !int.TryParse(t, out _)))}: {string.Join(" ", texte.Where(t => int.TryParse(t, out _)))} = {tag.Correct} richtig + {tag.False} falsch, Lernstand {tag.Score.ToString("0.#", de)})";
                });
            default:
                return [];
        }
    }

    private static string? Zeile(Element element) => element.Parent is Grid grid
        ? grid.Children.OfType<Label>().FirstOrDefault(l => grid.GetRow(l) == grid.GetRow((IView)element) && !string.IsNullOrWhiteSpace(l.Text))?.Text
        : null;

    private static string? Name(Element element)
    {
        for (Element? e = element; e is not null; e = e.Parent)
        {
            if (Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(e) is { } scope)
            {
                var names = (IDictionary?)scope.GetType().GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(scope);
                if (names is null) continue;
                foreach (DictionaryEntry entry in names)
                    if (entry.Value == element) return (string)entry.Key;
            }
        }
        return null;
    }

    private (string Text, Element Element, object? Item)? Find(string what, Func<Element, bool>? filter = null)
    {
        Render();
        var candidates = targets.Where(t => filter is null || filter(t.Element)).ToList();
        // a target that shows the text itself, or begins with it, before one that only holds it (an icon named after its row)
        return candidates.FirstOrDefault(t => t.Text.Trim('[', ']', '-', ' ') == what) is { Element: not null } exact ? exact
            : candidates.FirstOrDefault(t => t.Text.Trim('[', ']', '-', ' ').StartsWith(what, StringComparison.OrdinalIgnoreCase)) is { Element: not null } start ? start
            : candidates.FirstOrDefault(t => t.Text.Contains(what, StringComparison.OrdinalIgnoreCase)) is { Element: not null } part ? part
            : null;
    }

    /// <summary>A touch on a button, list item, menu item or tappable view.</summary>
    public bool Tap(string what)
    {
        var found = Find(what, e => e is Button or ItemsView or ToolbarItem or Switch or CheckBox || HasTap(e))
            ?? Find(what);
        if (found is not { } target) return false;
        switch (target.Element)
        {
            case Button button:
                button.SendClicked();
                break;
            case ToolbarItem toolbar:
                ((IMenuItemController)toolbar).Activate();
                break;
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                break;
            case CheckBox box:
                box.IsChecked = !box.IsChecked;
                break;
            case SelectableItemsView selectable when target.Item is not null:
                if (selectable.SelectionMode == SelectionMode.Multiple) selectable.SelectedItems.Add(target.Item);
                else
                {
                    selectable.SelectedItem = null;
                    selectable.SelectedItem = target.Item;
                }
                if (itemViews.TryGetValue((selectable, target.Item), out var itemView)) TapInside(itemView);
                break;
            case ItemsView items when target.Item is not null && itemViews.TryGetValue((items, target.Item), out var view):
                TapInside(view);
                break;
            case View view:
                TapInside(view);
                break;
            default:
                return false;
        }
        return true;
    }

    private static void TapInside(Element element)
    {
        if (element is View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                // SendTapped runs the recognizer's command and its Tapped handlers, as a touch does.
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)?
                    .Invoke(tap, tap.GetType().GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.GetParameters().Length == 2 ? [view, null] : [view]);
                return;
            }
            if (view is Button button) { button.SendClicked(); return; }
        }
        foreach (var child in Children(element))
        {
            TapInside(child);
            return;
        }
    }

    private readonly Dictionary<Lernplattform.Maui.Views.HybridWebView, string?> pages = [];

    /// <summary>What the phone's web view does: loads the page (and reports it loaded) and applies changeDivContent.</summary>
    public void Attach(Lernplattform.Maui.Views.HybridWebView web)
    {
        if (!pages.TryAdd(web, (web.Source as HtmlWebViewSource)?.Html)) return;
        web.SourceChanged += (_, source) =>
        {
            pages[web] = (source as HtmlWebViewSource)?.Html;
            web.OnPageFinished(web, (source as UrlWebViewSource)?.Url ?? "about:blank");
        };
        web.ExecuteJavaScriptEvent += (_, request) =>
        {
            Geraet.Log.Enqueue("Skript: " + request.Script);
            var aendern = Regex.Match(request.Script, @"^changeDivContent\(""#([^""]+)"", ""((?:[^""\\]|\\.)*)""\);$", RegexOptions.Singleline);
            if (aendern.Success && pages[web] is { } html) pages[web] = SetInner(html, aendern.Groups[1].Value, Regex.Unescape(aendern.Groups[2].Value));
        };
        if (web.Source is { } current) web.OnPageFinished(web, (current as UrlWebViewSource)?.Url ?? "about:blank");
    }

    /// <summary>The content of the element with this id replaced (its end tag found by counting the same tags in between).</summary>
    private static string SetInner(string html, string id, string content)
    {
        var start = Regex.Match(html, $@"<(\w+)[^>]*\bid=['""]{Regex.Escape(id)}['""][^>]*>");
        if (!start.Success) return html;
        var tag = start.Groups[1].Value;
        var from = start.Index + start.Length;
        var depth = 1;
        foreach (Match m in Regex.Matches(html[from..], $@"<(/?){tag}\b[^>]*>"))
        {
            depth += m.Groups[1].Value == "/" ? -1 : 1;
            if (depth == 0) return html[..from] + content + html[(from + m.Index)..];
        }
        return html;
    }

    private Lernplattform.Maui.Views.HybridWebView? WebView()
    {
        Render();
        return targets.Select(t => t.Element).OfType<Lernplattform.Maui.Views.HybridWebView>().FirstOrDefault();
    }

    /// <summary>
    /// The phone's back key: the top popup gets it first and closes unless it handles back itself; else
    /// the window's page: an open menu closes, otherwise the page shown in it gets the key.
    /// </summary>
    public bool Back()
    {
        if (Popups().LastOrDefault() is { } popup)
        {
            if (!popup.SendBackButtonPressed()) _ = Mopups.Services.MopupService.Instance.PopAsync();
            return true;
        }
        if (window.Page is FlyoutPage { IsPresented: true } flyout)
        {
            flyout.IsPresented = false;
            return true;
        }
        return ShownPage(window.Page).SendBackButtonPressed();
    }

    /// <summary>True while a question page is shown without its question (its #frage element still empty).</summary>
    public bool LaedtFrage() => Popups().Count == 0 && Html() is { } html && Regex.IsMatch(html, @"\bid=['""]frage['""][^>]*>\s*</div>");

    /// <summary>A message from the question page's script, delivered as the phone's JS bridge does.</summary>
    public bool Js(string context, string id, string data)
    {
        var web = WebView();
        if (web?.ReciveJavaScript is null) return false;
        web.ReciveJavaScript.Execute((context, id, data));
        return true;
    }

    public string? Html() => WebView() is { } web ? pages.GetValueOrDefault(web) : null;

    /// <summary>The keyboard's Enter key in an entry found by its name or placeholder.</summary>
    public bool Enter(string what)
    {
        if (Find(what, e => e is Entry) is not { Element: Entry entry }) return false;
        entry.SendCompleted();
        return true;
    }

    /// <summary>Typing into an entry found by its name or placeholder.</summary>
    public bool Type(string what, string value)
    {
        var found = Find(what, e => e is InputView);
        if (found is not { Element: InputView input }) return false;
        input.Focus();
        input.Text = value;
        input.Unfocus();
        return true;
    }
}
