using System.Linq.Expressions;

namespace Lernplattform.Core
{
    /// <summary>
    /// Defines an interface for accessing, modifying, and persisting application and per-subject user settings,
    /// supporting both global and (optionally) per-thema (subject) overrides.
    /// </summary>
    /// <remarks>
    /// Used to abstract settings read/write for customizable and sync-capable use.
    /// </remarks>
    public interface ISettingsFunc
    {
        /// <summary>
        /// Gets a specific setting value, using a type-safe property selector.
        /// Returns the thema-specific value if <paramref name="thema"/> is supplied and overrides exist for this key
        /// and device; otherwise, returns the most recent global (device or cloud) value.
        /// </summary>
        /// <typeparam name="TValue">Type of the requested setting property.</typeparam>
        /// <param name="propertyExpression">A lambda for the target setting, e.g. <c>x => x.IsUserLoggedIn</c></param>
        /// <param name="thema">Optional. Look up (and respect) thema-specific override if present.</param>
        /// <returns>The resolved value for the specified property and context.</returns>
        Task<TValue> GetSetting<TValue>(Expression<Func<UserSettings, TValue>> propertyExpression, Thema? thema = null);

        /// <summary>
        /// Sets a specific setting value by property expression.
        /// The value is saved as a global setting by default, and as a thema-specific override if <paramref name="thema"/> is given.
        /// Triggers persistence and cloud-sync logic as needed.
        /// </summary>
        /// <typeparam name="TValue">Type of the property to set.</typeparam>
        /// <param name="propertyExpression">Property selector for the target field, such as <c>x => x.SocialLogin</c></param>
        /// <param name="value">Value to assign.</param>
        /// <param name="thema">Optional. If supplied, value is only stored as override for that subject (Thema).</param>
        /// <returns>A task indicating completion.</returns>
        Task SetSetting<TValue>(Expression<Func<UserSettings, TValue>> propertyExpression, TValue value, Thema? thema = null);

        /// <summary>
        /// Deletes all per-subject (Thema) override settings for this device.
        /// Optionally also logs out the user globally, causing related settings to reset.
        /// The global setting fallback will be used after reset.
        /// </summary>
        /// <param name="thema">If supplied, only reset overrides for this subject.</param>
        /// <param name="logout">If true, also performs a global logout and removes login/session-related data.</param>
        /// <param name="syncSettings">If true, attempts to sync after reset (when online).</param>
        /// <returns>A task indicating completion.</returns>
        Task ResetSettings(Thema? thema = null, bool logout = false, bool syncSettings = false);

        /// <summary>
        /// Retrieves all known user settings as a model, applying per-subject logic as described.
        /// </summary>
        /// <param name="thema">Thema to resolve per-subject (override) values for.</param>
        /// <returns>A <see cref="UserSettings"/> instance for the corresponding context and device.</returns>
        Task<UserSettings> GetAllSettings(Thema? thema = null);
    }
}
