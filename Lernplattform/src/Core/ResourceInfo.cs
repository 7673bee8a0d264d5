/*
 * Mutable value type grouping an assembly resource's name, location, ResourceManager,
 * GruppenKenzeichen and ExecutionOrder.
 */
using System.Reflection;
using System.Resources;

namespace Lernplattform.Core;

public struct ResourceInfo
{
    public GruppenKenzeichen GruppenKenzeichen;
    public Assembly Assembly;
    public string Name;
    public string Location;
    public ResourceManager Resource;
    public int ExecutionOrder;
}
