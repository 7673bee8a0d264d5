using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic
{
    /// <summary>
    /// Runs at every start. Records the running version in UserSettings.LastVersion; on the first
    /// start of this app (no version recorded yet) the settings of the old app are taken over.
    /// </summary>
    public class AppUpdate : BasisFunc, IAppUpdate
    {
        public async Task UpdateToNewVersion()
        {
            var settingsFunc = Service<ISettingsFunc>();
            var lastVersion = await settingsFunc.GetSetting(x => x.LastVersion);
            var version = Context.GetApplicationInfo(x => x.Version);
            if (lastVersion == version)
                return;

            // "0.0.0" is the default: no version was ever recorded, so this is the first start
            // after the old app or after a new install.
            if (lastVersion == new UserSettings().LastVersion)
                await ConvertFromXamarinToMaui();

            await settingsFunc.SetSetting(x => x.LastVersion, version);
        }

        /// <summary>
        /// Takes over the old app's properties (ILegacyApplication) and its DbSetting rows; with no
        /// old data nothing is written. The stored credentials are left out, as they cannot be
        /// decrypted (see Decrypt); the user signs in again.
        /// </summary>
        [Obsolete]
        public async Task ConvertFromXamarinToMaui()
        {
            var settingsFunc = Service<ISettingsFunc>();
            var generalAccess = Service<IGeneralAccess>();
            Thema? thema = null;

            var oldSettings = await Service<ILegacyApplication>().GetPropertiesAsync();
            if (oldSettings != null)
            {
                if (oldSettings.TryGetValue("AktivesThemaId", out var value) && value is string themaId)
                {
                    thema = await generalAccess.GetObjectWhere<Thema>(x => x.obj_id == themaId);
                    await settingsFunc.SetSetting(x => x.CurrentThema, themaId);
                }

                foreach (var item in oldSettings)
                {
                    if (item.Value == null)
                        continue;

                    switch (item.Key)
                    {
                        case nameof(UserSettings.PlayAppSounds):
                            await settingsFunc.SetSetting<object>(x => x.PlayAppSounds, item.Value);
                            break;
                        case nameof(UserSettings.VibrationOnIncorrectAnswer):
                            await settingsFunc.SetSetting<object>(x => x.VibrationOnIncorrectAnswer, item.Value);
                            break;
                        case nameof(UserSettings.LernleisteAnzeigen):
                            await settingsFunc.SetSetting<object>(x => x.LernleisteAnzeigen, item.Value);
                            break;
                        case nameof(UserSettings.GemerkteFragenLernenRandomEnabled):
                            await settingsFunc.SetSetting<object>(x => x.GemerkteFragenLernenRandomEnabled, item.Value);
                            break;
                        case nameof(UserSettings.AutomatischesFragenUpdate):
                            await settingsFunc.SetSetting<object>(x => x.AutomatischesFragenUpdate, item.Value);
                            break;
                        case nameof(UserSettings.DatatransferMobile):
                            await settingsFunc.SetSetting<object>(x => x.DatatransferMobile, item.Value);
                            break;
                        case nameof(UserSettings.VorlesefunktionEnabled):
                            await settingsFunc.SetSetting<object>(x => x.VorlesefunktionEnabled, item.Value);
                            break;
                        // stored per Thema, so only taken over with the old active Thema
                        case nameof(UserSettings.LastGemerkteFragenResetDate) when thema != null:
                            await settingsFunc.SetSetting<object>(x => x.LastGemerkteFragenResetDate, item.Value, thema);
                            break;
                    }
                }
            }

            // Settings per Thema from the old table; rows of a Thema that no longer exists go to
            // the old active Thema, or are skipped without one.
            var dbSettings = await generalAccess.GetTableWhere<DbSetting>(x => true);
            foreach (var dbSetting in dbSettings)
            {
                var th = await generalAccess.GetObjectWhere<Thema>(x => x.obj_id == dbSetting.thema_id) ?? thema;
                if (th == null)
                    continue;

                switch (dbSetting.Key)
                {
                    case nameof(UserSettings.Lernalgorithmus):
                        // the old app stored one of these three modes by name
                        if (dbSetting.Value is nameof(Lernalgorithmus.TalvoraAlgorithmus) or nameof(Lernalgorithmus.ReihenfolgeLernen) or nameof(Lernalgorithmus.SchnellesLernen))
                            await settingsFunc.SetSetting(x => x.Lernalgorithmus, Enum.Parse<Lernalgorithmus>(dbSetting.Value), th);
                        break;
                    case nameof(UserSettings.AntwortReihenfolgeBeibehalten):
                        await settingsFunc.SetSetting(x => x.AntwortReihenfolgeBeibehalten, dbSetting.Value.ToLower() == "true", th);
                        break;
                }
            }
        }

        /// <summary>
        /// The old app stored user name and token encrypted. Neither its algorithm nor its key is
        /// part of this code, so they cannot be decrypted here.
        /// </summary>
        public string Decrypt(string data)
        {
            throw new NotSupportedException("Decrypting the old app's credentials is not supported.");
        }
    }
}
