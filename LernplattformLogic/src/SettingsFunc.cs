/*
 * Reads and writes user settings by naming a property of UserSettings. The property's
 * SettingInfoAttribute picks where the value is stored: globally, per Thema (keyed by obj_id) or
 * per Gebiet (keyed by the topic's Gebiet_id). GetSetting and SetSetting take a lambda such as x
 * => x.Lernalgorithmus, take the property name from its expression tree, and pass it with the
 * scope keys to ISettingAccess. When storage returns null, the value from SettingsData, a fresh
 * UserSettings, is used as the default. ResetSettings writes those defaults back to storage, and
 * GetAllSettings fills a whole UserSettings in one pass.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public class SettingsFunc : BasisFunc, ISettingsFunc
    {
        /// <summary>
        /// Only read in this class, through reflection. It supplies the default for any setting
        /// that storage does not return.
        /// </summary>
        private UserSettings SettingsData { get; set; } = new();

        public async Task<TValue> GetSetting<TValue>(System.Linq.Expressions.Expression<Func<UserSettings, TValue>> propertyExpression, Thema? thema = null)
        {
            System.Linq.Expressions.MemberExpression memberExpression;

            // The UnaryExpression branch handles lambdas where a conversion wraps the member
            // access, as when a value-type property is returned as object or as a nullable type.
            if (propertyExpression.Body is System.Linq.Expressions.MemberExpression directMemberExpression)
            {
                memberExpression = directMemberExpression;
            }
            else if (propertyExpression.Body is System.Linq.Expressions.UnaryExpression unaryExpression &&
                     unaryExpression.Operand is System.Linq.Expressions.MemberExpression unaryMemberExpression)
            {
                memberExpression = unaryMemberExpression;
            }
            else
            {
                throw new Exception("Die Expression muss eine MemberExpression sein.");
            }

            var propertyName = memberExpression.Member.Name;

            // Ermöglicht den Zugriff auf die Eigenschaften der UserSettings-Klasse
            var type = typeof(UserSettings);
            // Only the member name is used. In a chained lambda like x => x.A.B, the last member's
            // name is looked up directly on UserSettings.
            var propInfo = type.GetProperty(propertyName) ?? throw new Exception("UserSettings class has no property with name: " + propertyName);

            var info = propInfo.GetCustomAttribute<SettingInfoAttribute>();
            // A property without SettingInfoAttribute is treated as a global setting.
            var settingType = info?.SettingsType ?? SettingType.Global;

            object? settingValueTemp;
            switch (settingType)
            {
                case SettingType.Gebiet:
                    // Gebiet and Thema scopes need a topic. A null topic throws here, and an empty
                    // or whitespace key throws an ArgumentException from ThrowIfNullOrWhiteSpace.
                    if (thema == null) throw new Exception("No thema for setting given but needed");
                    ArgumentException.ThrowIfNullOrWhiteSpace(thema.Gebiet_id);
                    settingValueTemp = await Service<ISettingAccess>().GetSettingFromDatabase<TValue>(memberExpression.Member.Name, themaId: null, gebietId: thema?.Gebiet_id);
                    break;
                case SettingType.Thema:
                    if (thema == null) throw new Exception("No thema for setting given but needed");
                    ArgumentException.ThrowIfNullOrWhiteSpace(thema.obj_id);
                    settingValueTemp = await Service<ISettingAccess>().GetSettingFromDatabase<TValue>(memberExpression.Member.Name, themaId: thema?.obj_id, gebietId: null);
                    break;
                case SettingType.Global:
                default:
                    settingValueTemp = await Service<ISettingAccess>().GetSettingFromDatabase<TValue>(memberExpression.Member.Name, themaId: null, gebietId: null);
                    break;
            }

            // Any null from storage falls back to the SettingsData property, so a stored null
            // cannot be told apart from a missing value.
            var propValue = settingValueTemp ?? propInfo.GetValue(SettingsData);

            // If storage returns an object of another type, the cast throws InvalidCastException.
            // If both values are null and TValue is a non-nullable value type, unboxing null
            // throws as well.
            return (TValue)propValue!;
        }

        /// <summary>
        /// Resolves the property and scope the same way GetSetting does and writes value as given.
        /// SettingsData is not touched, so the defaults stay the same.
        /// </summary>
        public async Task SetSetting<TValue>(System.Linq.Expressions.Expression<Func<UserSettings, TValue>> propertyExpression, TValue value, Thema? thema = null)
        {
            System.Linq.Expressions.MemberExpression memberExpression;

            if (propertyExpression.Body is System.Linq.Expressions.MemberExpression directMemberExpression)
            {
                memberExpression = directMemberExpression;
            }
            else if (propertyExpression.Body is System.Linq.Expressions.UnaryExpression unaryExpression &&
                     unaryExpression.Operand is System.Linq.Expressions.MemberExpression unaryMemberExpression)
            {
                memberExpression = unaryMemberExpression;
            }
            else
            {
                throw new Exception("Die Expression muss eine MemberExpression sein.");
            }

            var propertyName = memberExpression.Member.Name;

            // Ermöglicht den Zugriff auf die Eigenschaften der UserSettings-Klasse
            var type = typeof(UserSettings);
            var propInfo = type.GetProperty(propertyName) ?? throw new Exception("UserSettings class has no property with name: " + propertyName);

            var info = propInfo.GetCustomAttribute<SettingInfoAttribute>();
            var settingType = info?.SettingsType ?? SettingType.Global;

            switch (settingType)
            {
                case SettingType.Gebiet:
                    if (thema == null) throw new Exception("No thema for setting given but needed");
                    ArgumentException.ThrowIfNullOrWhiteSpace(thema.Gebiet_id);
                    await Service<ISettingAccess>().SaveToDatabase(memberExpression.Member.Name, value, themaId: null, gebietId: thema?.Gebiet_id);
                    break;
                case SettingType.Thema:
                    if (thema == null) throw new Exception("No thema for setting given but needed");
                    ArgumentException.ThrowIfNullOrWhiteSpace(thema.obj_id);
                    await Service<ISettingAccess>().SaveToDatabase(memberExpression.Member.Name, value, themaId: thema.obj_id, gebietId: null);
                    break;
                case SettingType.Global:
                default:
                    await Service<ISettingAccess>().SaveToDatabase(memberExpression.Member.Name, value, themaId: null, gebietId: null);
                    break;
            }
        }

        /// <summary>
        /// Writes SettingsData defaults over stored values. syncSettings limits this to
        /// IsSyncSetting properties and logout to DeleteOnLogout ones; when both flags are set, a
        /// property needs both. Unlike Get/SetSetting, scoped settings are skipped without an error
        /// when the topic or its key is missing.
        /// </summary>
        public async Task ResetSettings(Thema? thema = null, bool logout = false, bool syncSettings = false)
        {
            var settingAccess = Service<ISettingAccess>();

            foreach (var property in typeof(UserSettings).GetProperties())
            {
                if (property.GetCustomAttribute<SettingInfoAttribute>() is not SettingInfoAttribute attr) continue;
                if (syncSettings) if (!attr.IsSyncSetting) continue;
                if (logout) if (!attr.DeleteOnLogout) continue;

                switch (attr.SettingsType)
                {
                    case SettingType.Thema:
                        if (thema == null || string.IsNullOrWhiteSpace(thema.obj_id)) continue;
                        await settingAccess.SaveToDatabase(property.Name, property.GetValue(SettingsData), themaId: thema?.obj_id, gebietId: null);
                        break;
                    case SettingType.Gebiet:
                        if (thema == null || string.IsNullOrWhiteSpace(thema.Gebiet_id)) continue;
                        await settingAccess.SaveToDatabase(property.Name, property.GetValue(SettingsData), themaId: null, gebietId: thema?.Gebiet_id);
                        break;
                    // Also covers Global and any other SettingType value.
                    default:
                        await settingAccess.SaveToDatabase(property.Name, property.GetValue(SettingsData), themaId: null, gebietId: null);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the overload that takes the property type instead of a generic argument. Properties
        /// without the attribute, and scoped ones skipped for lack of a topic key, keep whatever a
        /// new UserSettings holds.
        /// </summary>
        public async Task<UserSettings> GetAllSettings(Thema? thema = null)
        {
            var res = new UserSettings();
            var settingAccess = Service<ISettingAccess>();
            foreach (var propInfo in typeof(UserSettings).GetProperties())
            {
                if (propInfo.GetCustomAttribute<SettingInfoAttribute>() is not SettingInfoAttribute attr) continue;

                object? settingValueTemp;
                switch (attr.SettingsType)
                {
                    case SettingType.Thema:
                        if (thema == null || string.IsNullOrWhiteSpace(thema.obj_id)) continue;
                        settingValueTemp = await settingAccess.GetSettingFromDatabase(propInfo.Name, propInfo.PropertyType, themaId: thema?.obj_id, gebietId: null);
                        break;
                    case SettingType.Gebiet:
                        if (thema == null || string.IsNullOrWhiteSpace(thema.Gebiet_id)) continue;
                        settingValueTemp = await settingAccess.GetSettingFromDatabase(propInfo.Name, propInfo.PropertyType, themaId: null, gebietId: thema?.Gebiet_id);
                        break;
                    default:
                        settingValueTemp = await settingAccess.GetSettingFromDatabase(propInfo.Name, propInfo.PropertyType, themaId: null, gebietId: null);
                        break;
                }

                // As in GetSetting, a null from storage falls back to the default from
                // SettingsData.
                var settingValue = settingValueTemp ?? propInfo.GetValue(SettingsData);

                propInfo.SetValue(res, settingValue);
            }

            return res;
        }


    }
}
