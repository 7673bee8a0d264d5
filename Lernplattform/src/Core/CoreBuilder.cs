/*
 * Builder for this assembly's part of the service setup; AddServices registers the object
 * converter and returns the builder so calls can be chained.
 */
using System.Reflection;

namespace Lernplattform.Core
{
    public class CoreBuilder : ProjektBuilder<IHelperBuilder>
    {
        public CoreBuilder(IHelperBuilder buildHelper) : base(buildHelper)
        {
        }

        protected override Assembly GetCurrentAssembly() => Assembly.GetExecutingAssembly();

        public CoreBuilder AddServices()
        {
            // Registered for every group as a singleton that is preloaded.
            Construct.AddService<IObjectConverter, ObjectConverter>(GruppenKenzeichen.ALL, ServiceType.PreloadSingelton);
            return this;
        }
    }
}
