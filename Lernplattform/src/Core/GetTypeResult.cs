namespace Lernplattform.Core;

/// <summary>
/// Type tags of the Bild rows that belong to a Thema (stored in Bild.Type).
/// </summary>
public enum GetTypeResult
{
    AppIcon,
    AppBanner1,
    AppBanner2
}
