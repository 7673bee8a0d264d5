/*
 * Wraps a helper builder and forwards Build to it, while derived classes supply the project
 * assembly.
 */
using System.Reflection;

namespace Lernplattform.Core;

public abstract class ProjektBuilder<TConstruction> where TConstruction : IHelperBuilder
{
    public TConstruction Construct;
    protected abstract Assembly GetCurrentAssembly();
    protected Assembly CurrentAssembly;
    public ProjektBuilder(TConstruction construct)
    {
        Construct = construct;
        // Calls the derived override before the derived constructor body runs, so the override
        // must not depend on fields that constructor sets.
        CurrentAssembly = GetCurrentAssembly();
    }

    public void Build()
    {
        Construct.Build();
    }
}
