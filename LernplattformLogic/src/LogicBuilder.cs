/*
 * Registers the logic layer's service implementations and its embedded resources through the
 * builder's Construct, using this assembly as the resource source. Each Add method returns the
 * builder, so the calls can be chained.
 */
using System.Reflection;

using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public class LogicBuilder : ProjektBuilder<IHelperBuilder>
    {
        public LogicBuilder(IHelperBuilder buildHelper) : base(buildHelper) { }

        /// <summary>
        /// Gives the base builder this logic assembly, which the resource registrations below pass
        /// on as CurrentAssembly.
        /// </summary>
        protected override Assembly GetCurrentAssembly() => Assembly.GetExecutingAssembly();

        public LogicBuilder AddServices()
        {
            // Each interface is bound to its implementation with AddService's default service
            // type; only the algorithm classes below set one explicitly.
            Construct.AddService<IAccountFunc, AccountFunc>();
            Construct.AddService<IAppUpdate, AppUpdate>();
            Construct.AddService<IBbCodeConverter, BbCodeConverter>();
            Construct.AddService<IContentFunc, ContentFunc>();
            Construct.AddService<IDebugFunc, DebugFunc>();
            Construct.AddService<IFrageFilterFunc, FrageFilterFunc>();
            Construct.AddService<IFragelernenFunc, FragelernenFunc>();
            Construct.AddService<IFragesucheFunc, FragesucheFunc>();
            Construct.AddService<IKapitelFilterFunc, KapitelFilterFunc>();
            Construct.AddService<ILernsystemFunc, LernsystemFunc>();
            Construct.AddService<IPruefungFunc, PruefungFunc>();
            Construct.AddService<IScoreFunc, ScoreFunc>();
            Construct.AddService<ISettingsFunc, SettingsFunc>();
            Construct.AddService<ISynchronisationFunc, SynchronisationFunc>();
            Construct.AddService<IValidationFunc, ValidationFunc>();

            // The learning algorithms are registered by their concrete type and as Transient, so
            // each resolution creates a new instance and no state is shared between runs.
            Construct.AddService<LernenTalvoraAlgo>(serviceType: ServiceType.Transient);
            Construct.AddService<LernenPruefungAlgo>(serviceType: ServiceType.Transient);
            Construct.AddService<LernenPruefungFinishAlgo>(serviceType: ServiceType.Transient);
            Construct.AddService<LernenReihenfolgeAlgo>(serviceType: ServiceType.Transient);
            Construct.AddService<LernenSchnellAlgo>(serviceType: ServiceType.Transient);

            return this;
        }

        public LogicBuilder AddResources()
        {
            // The first string is the embedded resource's manifest name, which is the assembly's
            // namespace followed by the folder path and file name, so moving or renaming a file
            // means changing this string.
            Construct.AddResource(ResourcenType.Language, "Lernplattform.Logic.Resources.Languages.Text", CurrentAssembly, "BaseTranslation");
            Construct.AddResource(ResourcenType.HtmlResource, "Lernplattform.Logic.Resources.Html.JavascriptPackages.js", CurrentAssembly, "JavascriptPackages");
            Construct.AddResource(ResourcenType.HtmlResource, "Lernplattform.Logic.Resources.Html.CustomJs.js", CurrentAssembly, "CustomJs");
            Construct.AddResource(ResourcenType.HtmlResource, "Lernplattform.Logic.Resources.Html.FrageStyle.css", CurrentAssembly, "FrageStyle");
            Construct.AddResource(ResourcenType.Image, "Lernplattform.Logic.Resources.Images.antwort_kreuz_black.png", CurrentAssembly, "antwort_kreuz_black");
            Construct.AddResource(ResourcenType.Image, "Lernplattform.Logic.Resources.Images.antwort_kreuz_white.png", CurrentAssembly, "antwort_kreuz_white");
            Construct.AddResource(ResourcenType.Image, "Lernplattform.Logic.Resources.Images.antwort_kreuz_green.png", CurrentAssembly, "antwort_kreuz_green");
            Construct.AddResource(ResourcenType.Image, "Lernplattform.Logic.Resources.Images.antwort_kreuz_red.png", CurrentAssembly, "antwort_kreuz_red");
            return this;
        }
    }
}
