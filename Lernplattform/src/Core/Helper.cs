/*
 * Holds one process-wide IHelper and answers lookups for settings, services, translations,
 * resources and colors from maps in one data object, each keyed by HashCode.Combine of an item
 * name and a GruppenKenzeichen. A getter first uses the group it is given, or the static current
 * group when none is given, and then retries under GruppenKenzeichen.ALL. When the ALL lookup also
 * misses, most getters report the miss and then either throw or return a fallback. HelperBuilder
 * fills the maps and installs the helper, and SetHelper must run before Context is read. .NET
 * randomizes string hash codes per process, so these keys only match within one run.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Lernplattform.Core;

public class Helper
{
    /// <summary>
    /// Stays null until SetHelper stores a helper; after that it is never replaced.
    /// </summary>
    protected static IHelper _current;

    /// <summary>
    /// SetCurrentGruppenKenzeichen raises this with the calling assembly as sender and the previous
    /// and new group, even when both are equal.
    /// </summary>
    public static EventHandler<(GruppenKenzeichen OldKenzeichen, GruppenKenzeichen NewKenzeichen)> GruppenKenzeichenChanged;

    /// <summary>
    /// The first non-null helper wins, and later calls are dropped without notice. A second Build
    /// therefore does not change Context.
    /// </summary>
    public static void SetHelper(IHelper helper)
    {
        if (_current == null)
        {
            _current = helper;
        }
    }

    /// <summary>
    /// Throws until SetHelper has stored a helper, so any code reading Context must run after the
    /// builder's Build.
    /// </summary>
    public static IHelper Context
    {
        get
        {
            if (_current == null)
            {
                throw new Exception("Helper Type IHelper was not build");
            }
            return _current;
        }
    }
    /// <summary>
    /// Static, so every helper shares it. It is the group used whenever a lookup gets null as its
    /// group argument.
    /// </summary>
    public static GruppenKenzeichen CurrentGruppenKenzeichen { get; protected set; }
}

public class Helper<TData> : Helper, IHelper where TData : HelperData
{
    protected TData Data { get; set; }

    public Helper(TData data)
    {
        Data = data;
    }

    /// <summary>
    /// Only the member name of the lambda is used, so the value overrides that ApplicationInfo
    /// property for one group. The UnaryExpression branch handles a body that is a Convert node
    /// around the member access, as when a value-type property is read as a wider TValue.
    /// </summary>
    public void SetApplicationInfo<TValue>(Expression<Func<ApplicationInfo, TValue>> propertyExpression, TValue value, GruppenKenzeichen? gruppenKenzeichen = null)
    {
        if (propertyExpression.Body is not MemberExpression member)
        {
            if (propertyExpression.Body is UnaryExpression unaryExpression && unaryExpression.Operand is MemberExpression operand)
            {
                member = operand;
            }
            else
            {
                throw new Exception("Die Expression muss eine MemberExpression sein.");
            }
        }
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        // This is the same key formula used by the getters and by HelperBuilder; changing it in
        // one place breaks every lookup.
        var hashKey = HashCode.Combine(member.Member.Name.GetHashCode(), gruppenKenzeichen.GetHashCode());

        Data.ApplicationInfo[hashKey] = value;
    }

    /// <summary>
    /// Resolves in three steps: the value stored for the given or current group, then the value
    /// stored for ALL, then the property of DefaultApplicationInfo read by reflection. For example,
    /// when only an ALL override exists, a request under another group misses the first key and
    /// returns the ALL value.
    /// </summary>
    public TValue GetApplicationInfo<TValue>(Expression<Func<ApplicationInfo, TValue>> propertyExpression, GruppenKenzeichen?gruppenKenzeichen = null)
    {
        if (propertyExpression.Body is not MemberExpression member)
        {
            if (propertyExpression.Body is UnaryExpression unaryExpression && unaryExpression.Operand is MemberExpression operand)
            {
                member = operand;
            }
            else
            {
                throw new Exception("Die Expression muss eine MemberExpression sein.");
            }
        }
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var propertyName = member.Member.Name;
        var hashKey = HashCode.Combine(propertyName.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ApplicationInfo.TryGetValue(hashKey, out var value))
        {
            // Stored values are cast to TValue, so they must have been set with a compatible type.
            return (TValue)value;
        }
        // Skipped when the requested group is already ALL, because the first lookup used that same
        // key.
        if (!(gruppenKenzeichen == GruppenKenzeichen.ALL))
        {
            var hashAllGruppenKenzeichen = HashCode.Combine(propertyName.GetHashCode(), GruppenKenzeichen.ALL.GetHashCode());

            if (Data.ApplicationInfo.TryGetValue(hashAllGruppenKenzeichen, out value))
            {
                return (TValue)value;
            }
        }

        return (TValue)typeof(ApplicationInfo).GetProperty(propertyName)?.GetValue(Data.DefaultApplicationInfo);
    }
    /// <summary>
    /// Starts from the object returned by DefaultApplicationInfo.Clone and overwrites each public
    /// property with the value stored for the group, or else the value stored for ALL. Properties
    /// with neither keep the cloned value.
    /// </summary>
    public ApplicationInfo GetApplicationInfo(GruppenKenzeichen? gruppenKenzeichen = null)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var info = Data.DefaultApplicationInfo.Clone();


        var propertys = typeof(ApplicationInfo).GetProperties();

        foreach(var property in propertys)
        {
            var hashKey = HashCode.Combine(property.Name.GetHashCode(), gruppenKenzeichen.GetHashCode());
            if (Data.ApplicationInfo.TryGetValue(hashKey, out var value))
            {
                property.SetValue(info, value);
                // The continue stops an ALL value from replacing a group-specific one that was
                // just applied.
                continue;
            }
            if (!(gruppenKenzeichen == GruppenKenzeichen.ALL))
            {
                var hashAllGruppenKenzeichen = HashCode.Combine(property.Name.GetHashCode(), GruppenKenzeichen.ALL.GetHashCode());

                if (Data.ApplicationInfo.TryGetValue(hashAllGruppenKenzeichen, out value))
                {
                    property.SetValue(info, value);
                    continue;
                }
            }
        }


        return info;
    }
    /// <summary>
    /// Because CurrentGruppenKenzeichen is static, this changes the group for every later lookup
    /// that passes no group, and then notifies listeners.
    /// </summary>
    public void SetCurrentGruppenKenzeichen(GruppenKenzeichen gruppenKenzeichen)
    {
        var oldKenzeichen = CurrentGruppenKenzeichen;
        CurrentGruppenKenzeichen = gruppenKenzeichen;
        GruppenKenzeichenChanged?.Invoke(Assembly.GetCallingAssembly(), (oldKenzeichen, gruppenKenzeichen));
    }
    /// <summary>
    /// Transient entries create a new instance on each call, passing args to
    /// Activator.CreateInstance. Other entries create one instance and keep it in the map entry. A
    /// miss for a group recurses once with ALL, and a miss under ALL is reported and throws
    /// NotImplementedException.
    /// </summary>
    public object GetService(Type serviceType, GruppenKenzeichen? gruppenKenzeichen = null, params object?[]? args)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(serviceType.Name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ServiceMap.TryGetValue(hashKey, out var service))
        {
            if (service.ServiceType == ServiceType.Transient)
            {
                // If construction yields null, control falls through to the cached-instance path
                // below.
                var v1 = Activator.CreateInstance(service.Class, args);
                if (v1 != null)
                {
                    return v1;
                }
            }
            if (service.Instance != null)
            {
                return service.Instance;
            }
            var v = Activator.CreateInstance(service.Class, args);
            if (v != null)
            {
                service.Instance = v;
                // Writes the entry back under its key so the next call finds the stored instance.
                Data.ServiceMap[hashKey] = service;
                return service.Instance;
            }

        }
        // This point is also reached when an entry exists but no instance could be created.
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            ReportException(new NotImplementedException($"Service type {serviceType?.Name}"), true);
            throw new NotImplementedException($"Service type {serviceType?.Name}");
        }
        return GetService(serviceType, GruppenKenzeichen.ALL, args);
    }
    /// <summary>
    /// Creates the instance for each PreloadSingelton entry that has none, using the parameterless
    /// constructor, and stores it back. The loop runs by index through ElementAt. Replacing values
    /// under existing keys leaves Count unchanged. An entry whose construction throws is skipped by
    /// the empty catch and is later created on demand by GetService. All work runs synchronously
    /// before the completed task is returned.
    /// </summary>
    public Task PreloadServices()
    {
        for (var i = 0; i < Data.ServiceMap.Count; i++)
        {
            try
            {
                var value = Data.ServiceMap.ElementAt(i);
                if (value.Value.Instance != null || value.Value.ServiceType != ServiceType.PreloadSingelton)
                {
                    continue;
                }

                var service = value.Value;
                var instance = Activator.CreateInstance(service.Class);
                if (instance == null)
                {
                    continue;
                }
                service.Instance = instance;
                Data.ServiceMap[value.Key] = service;
                continue;
            }
            catch
            {

            }
        }
        return Task.CompletedTask;
    }
    public T GetService<T>(GruppenKenzeichen? gruppenKenzeichen = null)
    {
        return (T)GetService(typeof(T), gruppenKenzeichen);
    }
    /// <summary>
    /// Searches the resource sets registered under name ("BaseTranslation" by default) for the
    /// group, in registration order. It returns the first non-null string, formatted with args when
    /// args is not null. After an ALL miss it reports and returns textKey itself, so callers see
    /// the key as text instead of getting an exception.
    /// </summary>
    public string GetTranslation(string textKey, string name = null, GruppenKenzeichen? gruppenKenzeichen = null, params object?[]? args)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "BaseTranslation";
        }
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ResourceMap.TryGetValue(hashKey, out List<ResourceInfo> resourceInfos) && resourceInfos != null)
        {
            for (var i = 0; i < resourceInfos.Count; i++)
            {
                try
                {
                    var result = resourceInfos[i].Resource.GetString(textKey);
                    if (result != null)
                    {
                        if (args != null)
                        {
                            return string.Format(result, args);
                        }
                        return result;
                    }
                }
                catch (Exception e)
                {
                    // A set that throws (e.g. its resource is missing) is reported and skipped, so
                    // the other sets are still searched.
                    ReportException(e, true);
                }
            }
        }
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            ReportException(new NotImplementedException($"Translation {textKey}"), true);
            return textKey;
        }
        return GetTranslation(textKey, name, GruppenKenzeichen.ALL, args);
    }
    /// <summary>
    /// Returns the manifest stream of the first entry whose Name equals name exactly. The Name
    /// check skips entries that only share the combined hash key. A matching entry returns at once
    /// even when GetManifestResourceStream gives null, and there is no fallback to ALL in that
    /// case.
    /// </summary>
    public Stream? GetResourceStream(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ResourceMap.TryGetValue(hashKey, out List<ResourceInfo> resourceInfos) && resourceInfos != null)
        {
            for (var i = 0; i < resourceInfos.Count; i++)
            {
                var resource = resourceInfos[i];
                if (resource.Name != name)
                {
                    continue;
                }
                return resource.Assembly.GetManifestResourceStream(resource.Location);
            }
        }
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            ReportException(new NotImplementedException($"Resource {name} not found"), true);
            throw new NotImplementedException($"Resource {name} not found");
        }
        return GetResourceStream(resType, name, GruppenKenzeichen.ALL);
    }
    /// <summary>
    /// Unlike GetResourceStream, an entry whose stream is null is passed over, so a null stream
    /// leads on to the ALL fallback. StreamReader reads the stream as text and is disposed together
    /// with it.
    /// </summary>
    public async Task<string> GetResourceString(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ResourceMap.TryGetValue(hashKey, out List<ResourceInfo> resourceInfos) && resourceInfos != null)
        {
            for (var i = 0; i < resourceInfos.Count; i++)
            {
                var resource = resourceInfos[i];
                if (resource.Name != name)
                {
                    continue;
                }
                var stream = resource.Assembly.GetManifestResourceStream(resource.Location);
                if (stream != null)
                {
                    using var sr = new StreamReader(stream);
                    return await sr.ReadToEndAsync();
                }


            }
        }
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            await ReportException(new NotImplementedException($"Resource {name} not found"), true);
            throw new NotImplementedException($"Resource {name} not found");
        }
        return await GetResourceString(resType, name, GruppenKenzeichen.ALL);
    }
    /// <summary>
    /// Copies the matching manifest stream into a byte array. Position is reset to 0 first so the
    /// whole resource is copied. Null streams are passed over as in GetResourceString.
    /// </summary>
    public async Task<byte[]?> GetResourceByte(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ResourceMap.TryGetValue(hashKey, out List<ResourceInfo> resourceInfos) && resourceInfos != null)
        {
            for (var i = 0; i < resourceInfos.Count; i++)
            {
                var resource = resourceInfos[i];
                if (resource.Name != name)
                {
                    continue;
                }
                var stream = resource.Assembly.GetManifestResourceStream(resource.Location);
                if (stream != null)
                {
                    using var ms = new MemoryStream();
                    stream.Position = 0;
                    await stream.CopyToAsync(ms);
                    return ms.ToArray();
                }


            }
        }
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            await ReportException(new NotImplementedException($"Resource {name} not found"), true);
            throw new NotImplementedException($"Resource {name} not found");
        }
        return await GetResourceByte(resType, name, GruppenKenzeichen.ALL);
    }
    /// <summary>
    /// Returns the stored hex string for the color key under the group, then under ALL. After an
    /// ALL miss it reports and returns the fixed "#FFC0CB", so callers always get a color string.
    /// For example, a key registered only for ALL and asked for under another group misses the
    /// first key, and the recursive ALL call returns the stored value.
    /// </summary>
    public string GetHexColor(string colorName, GruppenKenzeichen? gruppenKenzeichen = null)
    {
        gruppenKenzeichen ??= CurrentGruppenKenzeichen;
        var hashKey = HashCode.Combine(colorName.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (Data.ColorMap.TryGetValue(hashKey, out var color))
        {
            return color.HexColor;
        }
        if (gruppenKenzeichen == GruppenKenzeichen.ALL)
        {
            ReportException(new NotImplementedException($"Color {colorName}"), true);
            return "#FFC0CB";
        }
        return GetHexColor(colorName, GruppenKenzeichen.ALL);
    }

    /// <summary>
    /// Writes the message and stack trace of the exception, then of each InnerException in turn, to
    /// the console. Derived helpers can override this, and the returned task is already completed.
    /// </summary>
    public virtual Task ReportException(Exception exception, bool silent = true)
    {
        var ex = exception;
        while (ex != null)
        {
            Console.WriteLine(ex.Message + ex.StackTrace);
            ex = ex.InnerException;
        }

        return Task.FromResult(true);
    }
}
