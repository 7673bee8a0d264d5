/*
 * Persists named settings as JSON in the Setting table, keyed by Key plus an optional Thema_id and
 * Gebiet_Id. Writes always go to NewValue as UTF-8 JSON bytes. Reads prefer NewValue and fall back
 * to the string column Value. A successful fallback read is written back through SaveToDatabase,
 * so later reads take the byte path.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using Lernplattform.Core;

namespace Lernplattform.Database;

public class SettingAccess : DatabaseClient, ISettingAccess
{
    /// <summary>
    /// Used only when parsing the string column Value; NewValue is written and read with the
    /// default serializer options.
    /// </summary>
    public JsonSerializerOptions jsonSerializerOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public async Task SaveToDatabase<TValue>(string name, TValue value, string themaId = null, string gebietId = null)
    {
        var dbValue = JsonSerializer.SerializeToUtf8Bytes(value);
        // Arguments follow placeholder order: value, key, then themaId and gebietId only when they
        // are not blank, because a blank id becomes IS NULL with no placeholder. For example,
        // themaId "T1" with no gebietId gives "Thema_id = ? AND Gebiet_Id IS NULL" with three
        // arguments.
        var args = new List<object> { dbValue, name };
        if (!string.IsNullOrWhiteSpace(themaId))
            args.Add(themaId);
        if (!string.IsNullOrWhiteSpace(gebietId))
            args.Add(gebietId);
        if (await database.ExecuteWithLogAsync(
                /*language=SQLite */
                "UPDATE Setting SET NewValue = ? WHERE Key = ? AND Thema_id " +
                (string.IsNullOrWhiteSpace(themaId) ? "IS NULL" : "= ?") +
                " AND Gebiet_Id " + (string.IsNullOrWhiteSpace(gebietId) ? "IS NULL" : "= ?") + " ",
                args.ToArray()) <= 0)
        {
            // No row matched the update, so a new row is inserted with the given ids.
            _ = await database.InsertAsync(new Setting
                { Key = name, NewValue = dbValue, Thema_id = themaId, Gebiet_Id = gebietId });
        }
    }

    public async Task<object> GetSettingFromDatabase<TValue>(string name, string themaId = null, string gebietId = null)
    {
        return await GetSettingFromDatabase(name, typeof(TValue), themaId, gebietId);
    }

    public async Task<object> GetSettingFromDatabase(string name, Type valueType, string themaId = null,
        string gebietId = null)
    {
        await InitDatabase();
        Setting setting;
        // Scope priority: a non-blank themaId is matched alone, ignoring gebietId; otherwise a
        // non-blank gebietId is matched alone; otherwise only rows with both ids null match.
        if (!string.IsNullOrWhiteSpace(themaId))
            setting = await database.Table<Setting>()
                .FirstOrDefaultAsync(a => a.Key == name && a.Thema_id == themaId);
        else if (!string.IsNullOrWhiteSpace(gebietId))
            setting = await database.Table<Setting>()
                .FirstOrDefaultAsync(a => a.Key == name && a.Gebiet_Id == gebietId);
        else
            setting = await database.Table<Setting>()
                .FirstOrDefaultAsync(a => a.Key == name && a.Gebiet_Id == null && a.Thema_id == null);

        // A stored NewValue is parsed outside the try block, so malformed bytes throw instead of
        // yielding null.
        if (setting != null && setting.NewValue != null)
            return JsonSerializer.Deserialize(setting.NewValue, valueType);

        if (setting == null || string.IsNullOrWhiteSpace(setting.Value))
            return null;
        try
        {
            // Any failure in parsing or in the write-back is caught and turns into null.
            var result = JsonSerializer.Deserialize(setting.Value, valueType, jsonSerializerOptions);
            if (result != null)
                await SaveToDatabase(name, result, themaId, gebietId);
            return result;
        }
        catch
        {
            return null;
        }
    }
}
