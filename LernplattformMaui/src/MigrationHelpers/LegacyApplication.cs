/*
 * Exposes saved key/value properties through a lazily created single instance, reading them
 * through a PropertiesDeserializer and caching the result. Current builds the instance on first
 * access, and Properties blocks on GetPropertiesAsync the first time, then returns the cached
 * dictionary.
 */
using Lernplattform.Logic;

namespace Lernplattform.Maui.MigrationHelpers;
/// <summary>
/// LegacyApplication is to upgrade from Xamarin to Maui. Maui used ISettingAccess Service
/// </summary>
[Obsolete("LegacyApplication is to upgrade from Xamarin to Maui. Maui used ISettingAccess Service")]
public class LegacyApplication : ILegacyApplication
{
    readonly PropertiesDeserializer deserializer;

    static LegacyApplication current;

    public static LegacyApplication Current
    {
        get
        {
             current ??= (LegacyApplication)Activator.CreateInstance(typeof(LegacyApplication));
            return current;
        }
    }

    public LegacyApplication()
    {
        deserializer = new PropertiesDeserializer();
    }

    public IDictionary<string, object> Properties
    {
        get
        {
            // Blocks synchronously on the async read; a null result leaves the cache unset, so the
            // next access reads again.
            cachedProperties ??= GetPropertiesAsync().Result;

            return cachedProperties;
        }
    }

    public async Task<IDictionary<string, object>> GetPropertiesAsync()
    {
        if (deserializer == null)
        {
            return null;
        }

        IDictionary<string, object> properties = await deserializer.DeserializePropertiesAsync().ConfigureAwait(false);
        // A null deserializer result becomes an empty dictionary.
        if (properties == null)
        {
            properties = new Dictionary<string, object>(4);
        }
        return properties;
    }

    IDictionary<string, object> cachedProperties;
}
