// Stand-in for the phone's drawing surface: a canvas that draws nothing and keeps the calls made on it,
// so that what a drawn view (a chart) shows can be read as text.
using System.Reflection;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Host;

public class Leinwand : DispatchProxy
{
    public List<(string Name, object?[] Args)> Aufrufe = [];

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Aufrufe.Add((method!.Name, args ?? []));
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    /// <summary>Draws the drawable as a screen of 400 × 600 would and returns the calls, in order.</summary>
    public static List<(string Name, object?[] Args)> Zeichne(IDrawable drawable)
    {
        var canvas = Create<ICanvas, Leinwand>();
        drawable.Draw(canvas, new RectF(0, 0, 400, 600));
        return ((Leinwand)(object)canvas).Aufrufe;
    }
}
