/*
 * Shared int-keyed lookup tables for application info, services, resources and colors, each safe
 * for concurrent access.
 */
using System.Collections.Concurrent;

namespace Lernplattform.Core;

public class HelperData
{
    public ApplicationInfo DefaultApplicationInfo = new ApplicationInfo();

    public ConcurrentDictionary<int, object> ApplicationInfo = new ConcurrentDictionary<int, object>();

    public ConcurrentDictionary<int, ServiceInfo> ServiceMap = new ConcurrentDictionary<int, ServiceInfo>();

    /// <summary>
    /// Only the dictionary is thread safe; the List stored under a key is a plain list, so changing
    /// its contents needs its own coordination.
    /// </summary>
    public ConcurrentDictionary<int, List<ResourceInfo>> ResourceMap = new ConcurrentDictionary<int, List<ResourceInfo>>();

    public ConcurrentDictionary<int, ColorInfo> ColorMap = new ConcurrentDictionary<int, ColorInfo>();
}
