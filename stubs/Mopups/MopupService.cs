// Stand-in for Mopups' MopupService: a popup stack over the app's first window. A pushed popup becomes a
// logical child of that window (so it has a Window, a parent chain and a dispatcher) and gets Appearing;
// a popped one gets Disappearing and leaves the window. The top of PopupStack is what shows above the page.
using Mopups.Pages;

namespace Mopups.Services;

public class MopupService
{
    public static MopupService Instance { get; } = new MopupService();

    private readonly List<PopupPage> popupStack = new List<PopupPage>();

    /// <summary>
    /// The open popups, the topmost last.
    /// </summary>
    public IReadOnlyList<PopupPage> PopupStack => popupStack;

    /// <summary>
    /// There is no screen, so animate changes nothing. A popup that is already open throws.
    /// </summary>
    public Task PushAsync(PopupPage page, bool animate = true)
    {
        // NavigationFunc recognises a repeated push by this text and then clears the stack.
        if (popupStack.Contains(page)) throw new ArgumentException("Argument_AddingDuplicateWithKey: " + page.GetType().Name + " is already open");
        var window = Application.Current?.Windows.FirstOrDefault()
            ?? throw new InvalidOperationException("No window is open to show " + page.GetType().Name);
        popupStack.Add(page);
        window.AddLogicalChild(page);
        page.SendAppearing();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the topmost popup; throws when none is open.
    /// </summary>
    public Task PopAsync(bool animate = true)
    {
        if (popupStack.Count == 0) throw new InvalidOperationException("No popup is open");
        var page = popupStack[^1];
        popupStack.RemoveAt(popupStack.Count - 1);
        page.SendDisappearing();
        page.Parent?.RemoveLogicalChild(page);
        return Task.CompletedTask;
    }

    public async Task PopAllAsync(bool animate = true)
    {
        while (popupStack.Count > 0) await PopAsync(animate);
    }
}
