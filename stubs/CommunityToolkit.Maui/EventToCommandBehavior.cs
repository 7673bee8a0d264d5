// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior, written from the XAML and FragesuchePage code that attach it.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>
/// Runs Command when the event named EventName of the element it is attached to fires. Like every
/// behavior it takes no BindingContext from the element; the callers bind it.
/// </summary>
public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public string EventName { get; set; } = string.Empty;

    private EventInfo? eventInfo;
    private Delegate? handler;

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"{bindable.GetType().Name} has no event named '{EventName}'");
        // (object, EventArgs) binds to every EventHandler<T> the elements declare.
        var method = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;
        handler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, method);
        eventInfo.AddEventHandler(bindable, handler);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        eventInfo?.RemoveEventHandler(bindable, handler);
        eventInfo = null;
        handler = null;
        base.OnDetachingFrom(bindable);
    }

    private void OnEvent(object? sender, EventArgs e)
    {
        var command = Command;
        if (command?.CanExecute(null) == true) command.Execute(null);
    }
}
