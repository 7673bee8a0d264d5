/*
 * Configures this project's builder by setting the application version in the construction
 * settings and registering the project's own account logic, with each step returning the builder
 * so calls can be chained.
 */
using System.Reflection;
using BrasaTra.Logic.Service;
using Lernplattform.Core;
using Lernplattform.Logic;

namespace BrasaTra;

public class Builder : ProjektBuilder<IHelperBuilder>
{
    public Builder(IHelperBuilder buildHelper) : base(buildHelper)
    {
    }

    protected override Assembly GetCurrentAssembly() => Assembly.GetExecutingAssembly();

    public Builder CorrectVersion()
    {

        Construct.SetApplicationInfo<string>(x => x.Version, "13.1.27", 0);

        return this;

    }

    public Builder OverrideContentStoreFunction()
    {

        // Registers this project's AccountFunc as the IAccountFunc service in place of the base
        // implementation.
        Construct.AddService<IAccountFunc, Logic.Service.AccountFunc>();

        return this;
    }

}
