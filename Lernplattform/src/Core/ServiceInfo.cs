/*
 * Mutable value type describing a service: interface, implementing class, lifetime and instance.
 */
namespace Lernplattform.Core;

public struct ServiceInfo
{
    public GruppenKenzeichen GruppenKenzeichen;
    public string TypeName;
    public Type Interface;
    public Type Class;
    public ServiceType ServiceType;
    public object Instance;
}
