/*
 * Collects registrations into one TData: application info overrides, services, resource sets and
 * colors. Each is stored under the same HashCode.Combine of name and group that Helper<TData> uses
 * for lookup, with ALL as the default group. A second registration under the same name and group
 * replaces the first, except for resources, which are appended to a list. Build wraps Data in a
 * Helper<TData> and installs it as Helper.Context, and only the first Build in a process takes
 * effect.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Lernplattform.Core;

public partial class HelperBuilder<TData> : IHelperBuilder where TData : HelperData, new()
{
    /// <summary>
    /// Unwraps the member the same way Helper.SetApplicationInfo does, but here the group defaults
    /// to ALL instead of the current group.
    /// </summary>
    public void SetApplicationInfo<TValue>(Expression<Func<ApplicationInfo, TValue>> propertyExpression, TValue value, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL)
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

        var hashKey = HashCode.Combine(member.Member.Name.GetHashCode(), gruppenKenzeichen.GetHashCode());

        Data.ApplicationInfo[hashKey] = value;
    }
    /// <summary>
    /// Registers the service as PreloadSingelton, so PreloadServices or the first GetService
    /// creates one shared instance.
    /// </summary>
    public virtual void AddSingelton<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL)
    {
        AddService<InterfaceType, ClassType>(gruppenKenzeichen, ServiceType.PreloadSingelton);
    }
    public virtual void AddTransient<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL)
    {
        AddService<InterfaceType, ClassType>(gruppenKenzeichen, ServiceType.Transient);
    }
    public virtual void AddService<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL, ServiceType serviceType = ServiceType.PreloadSingelton)
    {
        var hashKey = HashCode.Combine(typeof(InterfaceType).Name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        Data.ServiceMap[hashKey] = new ServiceInfo { GruppenKenzeichen = gruppenKenzeichen, TypeName = typeof(InterfaceType).Name, Interface = typeof(InterfaceType), Class = typeof(ClassType), ServiceType = serviceType };
    }
    /// <summary>
    /// Registers the class under its own type name, so GetService&lt;ClassType&gt; resolves it.
    /// </summary>
    public virtual void AddService<ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL, ServiceType serviceType = ServiceType.PreloadSingelton)
    {
        var hashKey = HashCode.Combine(typeof(ClassType).Name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        Data.ServiceMap[hashKey] = new ServiceInfo { GruppenKenzeichen = gruppenKenzeichen, TypeName = typeof(ClassType).Name, Interface = typeof(ClassType), Class = typeof(ClassType), ServiceType = serviceType };
    }
    /// <summary>
    /// Without a name, it takes the second-to-last dot segment of location: "App.Resources.Texts"
    /// gives "Resources". A location without dots is used whole. Resources with the same name and
    /// group share one list, which is searched in the order they were added.
    /// </summary>
    public virtual void AddResource(ResourcenType resourcenType, string location,Assembly assembly, string? name = null, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            var split = location.Split('.');
            name = split.Length >= 2 ? split[^2] : location;
        }
        var hashKey = HashCode.Combine(name.GetHashCode(), gruppenKenzeichen.GetHashCode());
        if (!Data.ResourceMap.ContainsKey(hashKey))
        {
            Data.ResourceMap[hashKey] = new List<ResourceInfo>();
        }
        Data.ResourceMap[hashKey]
            .Add(new ResourceInfo
            {
                GruppenKenzeichen = gruppenKenzeichen,
                Assembly = assembly,
                Name = name,
                Location = location,
                Resource = new System.Resources.ResourceManager(location, assembly: assembly)
            });
    }
    /// <summary>
    /// Accepts "#" followed by six or eight hex digits in uppercase only; lowercase digits do not
    /// match.
    /// </summary>
    [GeneratedRegex("^\\#([0-9ABCDEF]{6}|[0-9ABCDEF]{8})$")]
    protected static partial Regex ColorValidate();
    public virtual void AddColor(string colorKey, string color, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL)
    {
        // An invalid color only writes a console line and is still stored.
        if (!ColorValidate().Match(color).Success)
        {
            Console.WriteLine("Color is invalid, does not match with regex");
        }
        var hashKey = HashCode.Combine(colorKey.GetHashCode(), gruppenKenzeichen.GetHashCode());
        Data.ColorMap[hashKey] = new ColorInfo { GruppenKenzeichen = gruppenKenzeichen, ColorKey = colorKey, HexColor = color };
    }

    /// <summary>
    /// Has no effect when an earlier Build already installed a helper.
    /// </summary>
    public virtual void Build()
    {
        Helper.SetHelper(new Helper<TData>(Data));
    }

    /// <summary>
    /// Created through the new() constraint, so each builder starts with its own TData.
    /// </summary>
    public TData Data { get; protected set; } = new TData();
}
