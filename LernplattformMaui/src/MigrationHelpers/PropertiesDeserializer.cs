using System.Text.Json;

namespace Lernplattform.Maui.MigrationHelpers;
/// <summary>
/// Reads the properties the old app stored in its app data folder, in the file PropertyStore.forms.
/// The file holds one JSON object; its values come back as string, bool, long, double or null.
/// Without the file the result is empty.
/// </summary>
public class PropertiesDeserializer
{
    const string PropertyStoreFile = "PropertyStore.forms";

    public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, PropertyStoreFile);
        if (!File.Exists(path)) return new Dictionary<string, object>();

        using var stream = File.OpenRead(path);
        var values = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(stream).ConfigureAwait(false);
        return values?.ToDictionary(x => x.Key, x => ToValue(x.Value)) ?? new Dictionary<string, object>();
    }

    static object ToValue(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Number => element.TryGetInt64(out var number) ? number : element.GetDouble(),
        JsonValueKind.Null => null,
        _ => element.GetRawText()
    };
}
