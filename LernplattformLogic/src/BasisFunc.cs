using Lernplattform.Core;

namespace Lernplattform.Logic;

/// <summary>
/// Base of the logic services. Derives from Helper so Context is in reach, and offers the
/// shorthands the services call. Services are created through the parameterless constructor.
/// </summary>
public class BasisFunc : Helper
{
    /// <summary>
    /// The registered service of type T for the current GruppenKenzeichen.
    /// </summary>
    public static T Service<T>()
    {
        return Context.GetService<T>();
    }

    /// <summary>
    /// The text of key from the "BaseTranslation" set; the key itself when no set holds it.
    /// </summary>
    protected static string Translation(string textKey)
    {
        return Context.GetTranslation(textKey);
    }
}
