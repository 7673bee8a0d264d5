/*
 * Adds the API's client and access types to the base builder's Construct and returns the builder
 * for chaining.
 */
using Lernplattform.Core;
using System.Reflection;

namespace Lernplattform.API
{
    public class APIBuilder : ProjektBuilder<IHelperBuilder>
    {
        public APIBuilder(IHelperBuilder buildHelper) : base(buildHelper)
        {
        }

        /// <summary>
        /// Returns the API assembly that holds this class, not the assembly of the base builder.
        /// </summary>
        protected override Assembly GetCurrentAssembly() => Assembly.GetExecutingAssembly();

        public APIBuilder AddServices()
        {
            Construct.AddService<IApiClient, ApiClient>();
            Construct.AddService<IApiAccess, ApiAccess>();
            return this;
        }
    }
}
