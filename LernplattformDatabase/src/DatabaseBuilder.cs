/*
 * Registers the database access interfaces with their implementations through Construct and
 * reports this assembly to the ProjektBuilder base. AddServices returns the builder so calls can
 * be chained.
 */
using Lernplattform.Core;
using System.Reflection;

namespace Lernplattform.Database;

public class DatabaseBuilder(IHelperBuilder buildHelper) : ProjektBuilder<IHelperBuilder>(buildHelper)
{
    /// <summary>
    /// Assembly.GetExecutingAssembly yields the assembly that contains this code, so the base
    /// builder is handed the assembly holding these access classes.
    /// </summary>
    protected override Assembly GetCurrentAssembly() => Assembly.GetExecutingAssembly();

    /// <summary>
    /// Fügt die in Lernplatttforlm.Database vorhandenen Services ein
    /// </summary>
    public DatabaseBuilder AddServices()
    {
        // Fifteen interface-to-class pairs are added here, and an access class is only registered
        // by this method if it gets its own line.
        Construct.AddService<IGeneralAccess, GeneralAccess>();
        Construct.AddService<IProduktAccess, ProduktAccess>();
        Construct.AddService<IBildAccess, BildAccess>();
        Construct.AddService<IGemerkteFragenAccess, GemerkteFragenAccess>();
        Construct.AddService<IKapitelAccess, KapitelAccess>();
        Construct.AddService<ISettingAccess, SettingAccess>();
        Construct.AddService<IThemaAccess, ThemaAccess>();
        Construct.AddService<IAntwortAccess, AntwortAccess>();
        Construct.AddService<IFrageAccess, FrageAccess>();
        Construct.AddService<IScoresAccess, ScoresAccess>();
        Construct.AddService<IFrageScoreAccess, FrageScoreAccess>();
        Construct.AddService<IPruefungAuswertungAccess, PruefungAuswertungAccess>();
        Construct.AddService<INewsAccess, NewsAccess>();
        Construct.AddService<IVideoAccess, VideoAccess>();
        Construct.AddService<IDateiAccess, DateiAccess>();
        return this;
    }
}
