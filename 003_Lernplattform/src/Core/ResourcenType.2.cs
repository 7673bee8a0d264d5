namespace Lernplattform.Core;

public enum ResourcenType
{
    /// <summary>
    /// Kinds of resource a registered resource can hold.
    /// </summary>
    Text,
    XAML,
    Font,
    Image,
    HtmlResource
}
