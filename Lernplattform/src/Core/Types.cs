using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Lernplattform.Core
{
    /// <summary>
    /// Enumerates the available App Status.
    /// </summary>
    public enum ApiStatus
    {
        /// <summary>
        /// These explicit numbers may be stored or exchanged as integers, so existing values must
        /// not be renumbered.
        /// </summary>
        None = 0,
        Aufrufkontingent = 1,
        NoFragenupdate = 2,
        NeedVollversion = 3,
        ThemaNotAccessible = 4,
        ItemNotFound = 5,
        NOT_VALID = 6,
        NetworkError = 7,
        SSLError = 8,
        NoRights = 9,
        NotRegistered = 10,
        OutOfSyncReseted = 11,
        OutOfSyncSequentiell = 12,
    }

    /// <summary>
    /// Represents a color option descriptor, associating a GruppenKenzeichen, a token key, and hex color value.
    /// Used for theming and UI, supporting per-licence colors and localization tokens.
    /// </summary>
    public struct ColorInfo
    {
        /// <summary>
        /// The license group for which this color applies.
        /// </summary>
        public GruppenKenzeichen GruppenKenzeichen;

        /// <summary>
        /// Unique string identifier for the color (e.g. token name/key).
        /// </summary>
        public string ColorKey;

        /// <summary>
        /// Color expressed as a hex string (e.g. "#FF0000").
        /// </summary>
        public string HexColor;
    }

    /// <summary>
    /// Container for a search operation result. Returns the search text and an enumerable of matched questions.
    /// </summary>
    public struct FrageSuche
    {
        /// <summary>
        /// The original search text.
        /// </summary>
        public string SearchText;
        /// <summary>
        /// Enumerable collection of matched questions.
        /// </summary>
        public IEnumerable<Frage> FrageListe;
    }

    /// <summary>
    /// Enumerates the different types of questions available in the exam system.
    /// <para>
    /// Each type corresponds to a unique answer format or interaction style for the learner, enabling varied and engaging formats.
    /// </para>
    /// </summary>
    public enum FragenTyp
    {
        /// <summary>
        /// Type is not yet set or invalid.
        /// </summary>
        Undefined = 0,
        Unknown = Undefined,
        /// <summary>
        /// Standard multiple-choice, where user selects the correct answer(s) from defined choices.
        /// </summary>
        MultipleChoice = 1,
        /// <summary>
        /// Question where the answer is received in free text.
        /// </summary>
        Freitext = 2,
        /// <summary>
        /// Input-based question (single line, single answer).
        /// </summary>
        Input = 3,
        /// <summary>
        /// Selection-based question (dropdown choices, pick one or more).
        /// </summary>
        Select = 4,
        /// <summary>
        /// Matching/zuordnung-type question, where the learner pairs items together.
        /// </summary>
        Zuordnung = 5,
        /// <summary>
        /// The numbers 6 to 10 are unassigned. Values arrive as integers from the Frage record, so
        /// the existing numbers must stay stable.
        /// </summary>
        ImageSwipe = 11,
        AnswerVariation = 12,
        ImageSelection = 13,
        MultiImageSelection = 14,
        TextSequenz = 15,
        SwipePool = 16,
        SwipePoolLetters = 17,
    }

    /// <summary>
    /// Identifies license or group-specific scope for areas of the app.
    /// <para>
    /// Used to determine per-group data, settings, and user access profiles. Supports defined group types as well as "ALL" and "NO" for edge cases.
    /// </para>
    /// </summary>
    public enum GruppenKenzeichen
    {
        /// <summary>
        /// Global: applies to all group types (no single group exclusivity).
        /// </summary>
        ALL,
        /// <summary>
        /// Undefined or unassigned scope.
        /// </summary>
        NO,
        /// <summary>
        /// Group for generic flight license ("FLUGSCHEIN").
        /// </summary>
        FLUGSCHEIN,
        /// <summary>
        /// PPL: Private Pilot License (Airplane).
        /// </summary>
        PPL_A,
        /// <summary>
        /// PPL: Flight Radio Permit.
        /// </summary>
        PPL_AZF,
        /// <summary>
        /// PPL: Flight Radio License.
        /// </summary>
        PPL_BZF,
        /// <summary>
        /// The members of this enum have no explicit values, so their numbers depend on declaration
        /// order. Inserting or reordering members shifts every later number, which matters if the
        /// numbers are ever stored.
        /// </summary>
        PPL_C,
        PPL_DG,
        PPL_DH,
        PPL_H,
        /// <summary>
        /// Amateur Radio license class A (Germany).
        /// </summary>
        AMATEURFUNKKLASSEA,
        /// <summary>
        /// Amateur Radio license class E (Germany).
        /// </summary>
        AMATEURFUNKKLASSEE,
        /// <summary>
        /// Amateur Radio license class N (Germany).
        /// </summary>
        AMATEURFUNKKLASSEN,
        /// <summary>
        /// Certificate for operating a boat (lake/coast vessel) on Lake Constance.
        /// </summary>
        BODENSEESCHIFFERPATENT,
        /// <summary>
        /// Security guard ("Bewachungsgewerbe") qualifications.
        /// </summary>
        BEWACHUNGSGEWERBE,
        /// <summary>
        /// "Giftschein" (toxicology exam).
        /// </summary>
        GIFTSCHEIN,
        /// <summary>
        /// Fishing license.
        /// </summary>
        FISCHEREIPRUEFUNG,
        /// <summary>
        /// Bavaria ("Bayern") fishing qualification.
        /// </summary>
        FPBY,
        /// <summary>
        /// Berlin fishing qualification.
        /// </summary>
        FPBER,
        /// <summary>
        /// Brandenburg fishing qualification.
        /// </summary>
        FPBB,
        /// <summary>
        /// Bremen fishing qualification.
        /// </summary>
        FBREMEN,
        /// <summary>
        /// Hamburg fishing qualification.
        /// </summary>
        FPHH,
        /// <summary>
        /// Hesse ("Hessen") fishing qualification.
        /// </summary>
        FPHS,
        /// <summary>
        /// Mecklenburg-Vorpommern fishing qualification.
        /// </summary>
        FPMV,
        /// <summary>
        /// Lower Saxony ("Niedersachsen") fishing qualification.
        /// </summary>
        FNIEDERSACHSEN,
        /// <summary>
        /// North Rhine-Westphalia ("NRW") fishing qualification.
        /// </summary>
        FPNRW,
        /// <summary>
        /// Rhineland-Palatinate ("Rheinland-Pfalz") fishing qualification.
        /// </summary>
        FPRP,
        /// <summary>
        /// Saarland fishing qualification.
        /// </summary>
        FSAARL,
        /// <summary>
        /// Saxony ("Sachsen") fishing qualification.
        /// </summary>
        FPSN,
        /// <summary>
        /// Saxony-Anhalt ("Sachsen-Anhalt") fishing qualification.
        /// </summary>
        FPST,
        /// <summary>
        /// Schleswig-Holstein fishing qualification.
        /// </summary>
        FPSH,
        FPSZ,
        FPSM,
        FPTH,
        /// <summary>
        /// General fishing knowledge group.
        /// </summary>
        FISCHKUNDE,
        /// <summary>
        /// MSV Österreich FB1.
        /// </summary>
        MSVOe_FB1,
        MSVOe_FB2,
        MSVOe_FB3,
        MSVOe_FB4,
        MSVOe_PYRO,
        MSVOe_SEGELNA,
        /// <summary>
        /// Driving license group for class A (motorcycle).
        /// </summary>
        KLASSE_A,
        /// <summary>
        /// Driving class A1 (light motorcycle).
        /// </summary>
        KLASSE_A1,
        /// <summary>
        /// Driving class A2 (medium motorcycle).
        /// </summary>
        KLASSE_A2,
        /// <summary>
        /// Driving class AM (mopeds).
        /// </summary>
        KLASSE_AM,
        /// <summary>
        /// Driving class B (car).
        /// </summary>
        KLASSE_B,
        /// <summary>
        /// Driving class C (truck).
        /// </summary>
        KLASSE_C,
        /// <summary>
        /// Driving class C1 (smaller truck).
        /// </summary>
        KLASSE_C1,
        /// <summary>
        /// Driving class CE (truck with trailer).
        /// </summary>
        KLASSE_CE,
        /// <summary>
        /// Driving class D (bus).
        /// </summary>
        KLASSE_D,
        /// <summary>
        /// Driving class D1 (minibus).
        /// </summary>
        KLASSE_D1,
        /// <summary>
        /// Driving class L (agricultural tractors or vehicles).
        /// </summary>
        KLASSE_L,
        /// <summary>
        /// Driving class M (quads, mopeds, or agricultural tractors).
        /// </summary>
        KLASSE_M,
        /// <summary>
        /// Driving class T (tractors for agriculture, forestry).
        /// </summary>
        KLASSE_T,
        /// <summary>
        /// Moped driving license (Class M/AM).
        /// </summary>
        KLASSE_MOFA,
        /// <summary>
        /// Professional driver certificate.
        /// </summary>
        BERUFSKRAFTFAHRER,
        DBJVBOGEN,
        /// <summary>
        /// General dog hunting test.
        /// </summary>
        JAGDHUNDE,
        JSBW,
        JSBY,
        JSBE,
        JSBB,
        JSHB,
        JSHH,
        JSHE,
        JSMV,
        JSNI,
        JSNRW,
        JSRP,
        JSSL,
        JSSN,
        JSST,
        JSSH,
        JSTH,
        /// <summary>
        /// Hunting signal and call training.
        /// </summary>
        JAGDSIGNALE,
        /// <summary>
        /// Tracking (animal tracks) test.
        /// </summary>
        TIERSPUREN,
        /// <summary>
        /// Ornithology/bird identification exam.
        /// </summary>
        VOGELKUNDE,
        /// <summary>
        /// Dog handler exam for North Rhine-Westphalia.
        /// </summary>
        HUNDENORDRHEIN,
        /// <summary>
        /// Companion dog ("Begleithunde") exam.
        /// </summary>
        BEGLEITHUNDE,
        /// <summary>
        /// Boating license for inland waters of Germany (SBF Binnen).
        /// </summary>
        SBFBINNEN,
        /// <summary>
        /// Boating license for marine waters (SBF See).
        /// </summary>
        SBFSEE,

        Default = ALL,
        Alle = ALL,
        Unknown = NO,
        None = NO
    }

    /// <summary>
    /// Defines the interface for core application services, metadata handling, resource/configuration access,
    /// dependency injection, localization, and error reporting within the application context.
    /// </summary>
    /// <remarks>
    /// See usage in <see cref="Lernplattform.Core.Helper"/>.
    /// </remarks>
    public interface IHelper
    {
        #region ApplicationInfo

        /// <summary>
        /// Updates the value of the specified <see cref="ApplicationInfo"/> property, defaulting to the current group (GruppenKenzeichen) if one is not given.
        /// </summary>
        /// <typeparam name="TValue">Value type of the property.</typeparam>
        /// <param name="propertyExpression">Expression selecting the ApplicationInfo property to set.</param>
        /// <param name="value">Value to assign to the property.</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context. If <c>null</c>, uses the current group.</param>
        void SetApplicationInfo<TValue>(
            Expression<Func<ApplicationInfo, TValue>> propertyExpression,
            TValue value, GruppenKenzeichen? gruppenKenzeichen = null);

        /// <summary>
        /// Gets the specified <see cref="ApplicationInfo"/> property value, with the given (or current) group (GruppenKenzeichen) context.
        /// </summary>
        /// <typeparam name="TValue">Value type of the property.</typeparam>
        /// <param name="propertyExpression">Expression selecting the ApplicationInfo property.</param>
        /// <param name="pGruppenKenzeichen">Target group (GruppenKenzeichen) context. If <c>null</c>, uses the current group.</param>
        /// <returns>The value of the requested property.</returns>
        TValue GetApplicationInfo<TValue>(
            Expression<Func<ApplicationInfo, TValue>> propertyExpression,
            GruppenKenzeichen? pGruppenKenzeichen = null);

        /// <summary>
        /// Gets the current application information for the given (or current) group (GruppenKenzeichen).
        /// </summary>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context. If <c>null</c>, uses the current group.</param>
        /// <returns>The populated <see cref="ApplicationInfo"/> instance.</returns>
        ApplicationInfo GetApplicationInfo(GruppenKenzeichen? gruppenKenzeichen = null);

        /// <summary>
        /// Sets the current group (GruppenKenzeichen), which triggers update and resource changes for the app runtime.
        /// </summary>
        /// <param name="gruppenKenzeichen">The new target group (GruppenKenzeichen).</param>
        void SetCurrentGruppenKenzeichen(GruppenKenzeichen gruppenKenzeichen);

        #endregion

        #region DependencyInjection
        /// <summary>
        /// Asynchronously pre-initializes all singleton services marked for preloading.
        /// Should be called after <see cref="IHelperBuilder.Build"/> and During app initialization.
        /// </summary>
        Task PreloadServices();

        /// <summary>
        /// Gets a dependency injection (DI) service for the given type and optional group context. Supports passing arbitrary arguments for instantiation.
        /// </summary>
        /// <param name="serviceType">The requested service type (interface or class).</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for service lookup. If <c>null</c>, uses the current group.</param>
        /// <param name="args">Optional arguments to pass to the service's constructor.</param>
        /// <returns>The constructed service instance, or <c>null</c> if not found.</returns>
        object GetService(Type serviceType, GruppenKenzeichen? gruppenKenzeichen = null, params object[] args);

        /// <summary>
        /// Generic version of <see cref="GetService(Type,GruppenKenzeichen?,object[])"/>, retrieving strongly typed service instances.
        /// </summary>
        /// <typeparam name="T">Service type to get from the DI container.</typeparam>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for service lookup. If <c>null</c>, uses the current group.</param>
        /// <returns>Service instance of type <typeparamref name="T"/>, or <c>null</c> if not found.</returns>
        T GetService<T>(GruppenKenzeichen? gruppenKenzeichen = null);
        #endregion

        #region Resources

        /// <summary>
        /// Gets a translated string for the given key and optional placeholder values, for a specific group and language context.
        /// </summary>
        /// <param name="textKey">Translation key (dot-separated with lowercase). Example: "View.Pruefung.ErrorMessages.NoPruefungQuestions". Use lower case.</param>
        /// <param name="name">Translation category or file name (default: "BaseTranslation").</param>
        /// <param name="gruppenKenzeichen">Target group context for localization. If <c>null</c>, uses the current group.</param>
        /// <param name="args">Optional values to inject into translation placeholders.</param>
        /// <returns>The localized string, or the textKey if not found.</returns>
        string GetTranslation(string textKey, string name = "BaseTranslation", GruppenKenzeichen? gruppenKenzeichen = null, params object[] args);

        /// <summary>
        /// Gets a stream for the given resource type and name, optionally for a given group context.
        /// </summary>
        /// <param name="resType">Type of the resource to fetch (see enum).</param>
        /// <param name="name">Resource name (and extension).</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for resource resolution. If <c>null</c>, uses the current group.</param>
        /// <returns>Stream of resource bytes, or null if not found.</returns>
        Stream GetResourceStream(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null);

        /// <summary>
        /// Gets a resource as a string (UTF-8) for the given type, name, and optional group context.
        /// </summary>
        /// <param name="resType">Type of the resource.</param>
        /// <param name="name">Resource name.</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for resource resolution. If <c>null</c>, uses the current group.</param>
        /// <returns>Resource as string, or empty string if not found.</returns>
        Task<string> GetResourceString(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null);

        /// <summary>
        /// Gets a resource as a byte array for the given type, name, and optional group context.
        /// </summary>
        /// <param name="resType">Type of the resource.</param>
        /// <param name="name">Resource name.</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for resource resolution. If <c>null</c>, uses the current group.</param>
        /// <returns>Resource bytes, or empty array if not found.</returns>
        Task<byte[]> GetResourceByte(ResourcenType resType, string name, GruppenKenzeichen? gruppenKenzeichen = null);

        #endregion

        #region color

        /// <summary>
        /// Gets the hex color for the specified color key and group (or the current group if not specified).
        /// </summary>
        /// <param name="colorName">Token key for color lookup.</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context for resource resolution. If <c>null</c>, uses the current group.</param>
        /// <returns>Hexadecimal color string.</returns>
        string GetHexColor(string colorName, GruppenKenzeichen? gruppenKenzeichen = null);

        #endregion

        #region exception

        /// <summary>
        /// Asynchronously reports an exception to the appropriate error handler for the current or specified group context.
        /// </summary>
        /// <param name="ex">Exception to report.</param>
        /// <param name="silent">Should the error be suppressed from UI (true) or surfaced to UI (false).</param>
        Task ReportException(Exception ex, bool silent = true);

        #endregion
    }

    /// <summary>
    /// Fluent builder interface for registering services, resources, and metadata per group within the application's startup routine.
    /// </summary>
    /// <remarks>
    /// Use to configure DI, resource bindings, and group/services setup prior to app launch.
    /// </remarks>
    public interface IHelperBuilder
    {
        /// <summary>
        /// Updates the value of the specified <see cref="ApplicationInfo"/> property for the given group.
        /// </summary>
        /// <typeparam name="TValue">Value type of the property.</typeparam>
        /// <param name="propertyExpression">Expression selecting the ApplicationInfo property to set.</param>
        /// <param name="value">Value to assign to the property.</param>
        /// <param name="gruppenKenzeichen">Target group (GruppenKenzeichen) context. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        void SetApplicationInfo<TValue>(
            Expression<Func<ApplicationInfo, TValue>> propertyExpression,
            TValue value, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL);

        /// <summary>
        /// Registers a singleton service (single instance per application lifetime) in the DI container for the specified group.
        /// </summary>
        /// <typeparam name="InterfaceType">Service interface type.</typeparam>
        /// <typeparam name="ClassType">Implementing class type.</typeparam>
        /// <param name="gruppenKenzeichen">Target group for registration. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        /// <remarks>
        /// Use for services like configuration or authentication that must have one shared instance per app process,
        /// and where group context determines use.
        /// </remarks>
        void AddSingelton<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL);

        /// <summary>
        /// Registers a transient service (new instance per request) in the DI container for the specified group.
        /// </summary>
        /// <typeparam name="InterfaceType">Service interface type.</typeparam>
        /// <typeparam name="ClassType">Implementing class type.</typeparam>
        /// <param name="gruppenKenzeichen">Target group for registration. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        /// <remarks>
        /// Use for components where fresh instantiation per operation is needed, e.g. command handlers, auth clients,
        /// or any service that MUST NOT keep state between uses.
        /// </remarks>
        void AddTransient<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL);

        /// <summary>
        /// Registers a service in the DI container for a given group, with optional preloading strategy.
        /// </summary>
        /// <typeparam name="InterfaceType">Service interface type.</typeparam>
        /// <typeparam name="ClassType">Implementing class type.</typeparam>
        /// <param name="gruppenKenzeichen">Target group for registration. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        /// <param name="serviceType">
        /// Optional registration type: see <see cref="ServiceType"/>.<br/>
        /// - <c>PreloadSingelton</c>: One instance per app, preloaded immediately.<br/>
        /// - <c>Singelton</c>: One instance per app, loaded lazily.<br/>
        /// - <c>Transient</c>: New instance per call.
        /// </param>
        /// <remarks>
        /// Use for more explicit lifetime and environment management, especially for app-wide
        /// services or where startup warmup is needed (like DB or tokens).
        /// </remarks>
        void AddService<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL, ServiceType serviceType = ServiceType.PreloadSingelton);

        /// <summary>
        /// Registers a concrete/class/type (not interface) in the DI container for a given group, with optional preloading strategy.
        /// <para>
        /// Use for class-only DI/registration, such as helper engines (e.g. <c>BitrixMDV5</c>) that are resolved
        /// directly by type rather than via interface, allowing instance control and service locator access.
        /// </para>
        /// </summary>
        /// <typeparam name="ClassType">Concrete type to register (engine or class only).</typeparam>
        /// <param name="gruppenKenzeichen">Target group for registration. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        /// <param name="serviceType">Optional registration type: see <see cref="ServiceType"/>.</param>
        void AddService<ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL, ServiceType serviceType = ServiceType.PreloadSingelton);

        /// <summary>
        /// Registers an embedded resource (app, UI, or i18n) in the managing container for the target group.
        /// </summary>
        /// <param name="resourcenType">Resource type (app, UI, i18n).</param>
        /// <param name="location">Resource path (dot-separated and final file name). Example: "Lernplattform.Assets.banner.png".</param>
        /// <param name="assembly">Owning assembly of the resource.</param>
        /// <param name="name">(Optional) Resource name override; inferred if omitted.</param>
        /// <param name="gruppenKenzeichen">Target group for registration. Defaults to <see cref="GruppenKenzeichen.ALL"/>.</param>
        /// <remarks>
        /// Use <paramref name="location"/> dotted path for precise resource identification.
        /// </remarks>
        void AddResource(ResourcenType resourcenType, string location, Assembly assembly, string? name = null, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL);

        /// <summary>
        /// Allows application users to override, extend, or brand app colors by providing a custom color dictionary for a group.
        /// </summary>
        /// <param name="colorKey">Required custom color key string.</param>
        /// <param name="color">The hex code or color string for the key. Example: "#0E4FA8". Should be a valid XML color (See https://www.w3.org/wiki/CSS/Properties/color/keywords).</param>
        /// <param name="gruppenKenzeichen">If not provided, applies for all groups.</param>
        void AddColor(string colorKey, string color, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.ALL);

        /// <summary>
        /// Initializes application state using all previous registrations and settings.
        /// </summary>
        /// <remarks>
        /// Call <c>Build()</c> only after all <c>SetApplicationInfo</c>, <c>AddService</c>, <c>AddSingelton</c>,
        /// <c>AddTransient</c>, <c>AddResource</c>, and color registration steps are complete.
        /// </remarks>
        void Build();
    }
    /// <summary>
    /// Represents the available means of internet connectivity on a device.
    /// Used by platform and network abstractions to report detected connection status.
    /// </summary>
    public enum InternetType
    {
        /// <summary>
        /// No Internet connectivity is available.
        /// </summary>
        None = 0,

        /// <summary>
        /// Internet connectivity is available via Mobile/Cellular data network.
        /// </summary>
        Cellular = 1,

        /// <summary>
        /// Internet connectivity is available via Wi-Fi.
        /// </summary>
        WiFi = 2,

        nein = None,
        Keine = None,
        NotAvailable = None,
        NoInternet = None,
        HotSpot = Cellular,
        WiFiAvailable = WiFi,
        Wifi = WiFi,
    }

    /// <summary>
    /// Defines a contract for object conversion and normalization operations,
    /// including encoding/decoding text, flexible date parsing, and raw data mapping into model objects/types by name.
    /// </summary>
    public interface IObjectConverter
    {
        /// <summary>
        /// Decodes a Base64-encoded string into its plain text representation using the provided encoding type.
        /// </summary>
        /// <param name="encoded">Base64-encoded string.</param>
        /// <param name="encoding">The encoding used for the decoded bytes (e.g. UTF8, WindowsText).</param>
        /// <returns>The decoded plain text string.</returns>
        string Decode(string encoded, Encoding encoding);

        /// <summary>
        /// Encodes a plain text string into Base64 representation as would be compatible with the web service.
        /// </summary>
        /// <param name="decoded">The plain text string to be encoded.</param>
        /// <returns>Base64-encoded string.</returns>
        string Encode(string decoded);

        /// <summary>
        /// Converts a date string (in one of several supported formats) to a <see cref="DateTime"/> object.
        /// Supported incoming formats:
        /// <list type="bullet">
        /// <item><description>dd.MM.yyyy</description></item>
        /// <item><description>dd.MM.yyyy HH:mm:ss</description></item>
        /// <item><description>yyyy-MM-dd HH:mm:ss</description></item>
        /// </list>
        /// </summary>
        /// <param name="date">The string to convert. Must match a supported format, else <c>DateTime.MinValue</c> is returned.</param>
        /// <returns>A <see cref="DateTime"/> instance if parsing succeeds, otherwise <see cref="DateTime.MinValue"/>.</returns>
        DateTime ToDateWebServiceFormat(string date);

        /// <summary>
        /// Builds a <see cref="Type"/> object by a string type name, supporting all core app entity and DTO types.
        /// </summary>
        /// <param name="typeName">The canonical name of the type (e.g. "Thema", "Kapitel", "Frage", "Bild").</param>
        /// <returns>The <see cref="Type"/> corresponding to the given name.</returns>
        Type ConvertToType(string typeName);

        /// <summary>
        /// Asynchronously converts a splitted string array (as returned from sync/import services) into a strongly-typed collection of app model objects,
        /// typically associated with a subject/thema.
        /// </summary>
        /// <param name="themaId">The unique ID for the thema/subject (sometimes required for mapping/parenting).</param>
        /// <param name="splittedResult">Array of splitted string values representing a model instance, where the first entry names the type.</param>
        /// <returns>
        /// List of converted model objects: e.g. <c>Thema</c>, <c>Kapitel</c>, <c>Frage</c>, <c>Bild</c>, <c>Video</c>, etc.
        /// </returns>
        Task<List<object>> ConvertToObject(string themaId, params string[] splittedResult);
    }

    /// <summary>
    /// Enumerates the available learning modes.
    /// </summary>
    public enum Lernalgorithmus
    {
        /// <summary>
        /// Uses the detailed Bueffln learning algorithm for spaced repetition and answer ranking.
        /// </summary>
        TalvoraAlgorithmus = 1,

        /// <summary>
        /// Rapid practice mode that randomizes or emphasizes immediate repetition of questions.
        /// </summary>
        SchnellesLernen = 2,

        /// <summary>
        /// Deterministic order based on the sequence of the questions as defined by the content provider.
        /// </summary>
        ReihenfolgeLernen = 3,

        /// <summary>
        /// Exam simulation mode where a full exam session is in progress.
        /// </summary>
        Pruefung_Running = 4,

        /// <summary>
        /// Exam completed state after all exam questions finish and results are evaluated.
        /// </summary>
        Pruefung_Completed = 5,

        /// <summary>
        /// Names used elsewhere for the modes above; they carry the stored values.
        /// </summary>
        Talvora = TalvoraAlgorithmus,
        Talvoraalgorithmus = TalvoraAlgorithmus,
        Intensiv = TalvoraAlgorithmus,
        SM2Algorythmus = TalvoraAlgorithmus,
        Schnell = SchnellesLernen,
        Reihenfolge = ReihenfolgeLernen,
        Schulmodus = ReihenfolgeLernen,
        Pruefung = Pruefung_Running,
        Pruefungsmodus = Pruefung_Running,
        TypewithoutPicNotWrongAndMarked = Pruefung_Running,
        PruefungFinish = Pruefung_Completed,

        PruefungsmodusOhneWiederholungen = 6,
        Marks = 7,
        SelbsttestPruefung = 8,
        SelbsttestKarteikarten = 9,
        LernenDurchKarteikarten = 10,
        LernenDurchMultipleChoice = 11,
        Zufall_Alle_Absolvierung = 12,
        Zufall_ThemenListe_Absolvierung = 13
    }
}
