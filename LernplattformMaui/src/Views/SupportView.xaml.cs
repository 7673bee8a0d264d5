/*
 * Backs the support page: a view model whose commands reset learning progress or sync settings,
 * run a series of server synchronisations, import data left by the legacy app into current
 * settings and question scores, and mail a zipped copy of the local database. OnFirstAppearing
 * loads the current Thema into a shared field that the reset, sync and import commands read, so
 * they see null until it has run. The commands wrap their work in try blocks and show a caught
 * exception in an ExceptionPopup; several of them go on to the next step after a failed one.
 */
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Microsoft.Maui.ApplicationModel.Communication;

using System.IO.Compression;

namespace Lernplattform.Maui.Views;

public partial class SupportViewModel : BaseViewModel
{
    #region Fields

    /// <summary>
    /// Topic the commands act on; set once in OnFirstAppearing and stays null if that load fails,
    /// in which case the commands that check it throw NoThemaException into their popup.
    /// </summary>
    protected Thema? CurrentThema;

    #endregion

    #region IPageLifecycleAware implementation

    public override async Task OnFirstAppearing()
    {
        try
        {
            // If this throws, the popup is shown and CurrentThema keeps its previous value.
            CurrentThema = await Service<IAccountFunc>().GetCurrentThema();
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// RelayCommand generates a ResetLernstandCommand property for the view to bind to; the same
    /// holds for the other annotated methods.
    /// </summary>
    [RelayCommand]
    public async Task ResetLernstand()
    {
        try
        {
            // Throwing here instead of returning routes a missing topic through the same popup as
            // any other failure.
            if (CurrentThema == null)
                throw new NoThemaException();
            await Service<IScoreFunc>().ResetLernstand(CurrentThema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
    }

    [RelayCommand]
    public async Task ResetSyncTime()
    {
        try
        {
            // Unlike the other reset, CurrentThema is passed as is, null included; syncSettings:
            // true selects the sync-related settings for the reset.
            await Service<ISettingsFunc>().ResetSettings(CurrentThema, syncSettings: true);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
    }

    [RelayCommand]
    public async Task StartSync()
    {
        // One service instance is resolved once and reused for all four synchronisation steps.
        var syncFunc = Service<ISynchronisationFunc>();

        try
        {
            // Each step has its own try block, so a failure here shows a popup and the later steps
            // still run; the order is purchase, question catalogue, marked questions, then score.
            await syncFunc.SyncPurchase();
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }

        // The topic check is repeated in each step so that a missing topic is reported once per
        // step that needs it, while the purchase sync above runs without a topic.
        try
        {
            if (CurrentThema == null)
                throw new NoThemaException();
            await syncFunc.SyncFragenkatalog(CurrentThema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }

        try
        {
            if (CurrentThema == null)
                throw new NoThemaException();
            await syncFunc.SyncGemerkteFragen(CurrentThema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }

        try
        {
            if (CurrentThema == null)
                throw new NoThemaException();
            await syncFunc.SyncScore(CurrentThema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
    }

    [RelayCommand]
    [Obsolete]
    public async Task ImportLernstand()
    {
        // The import runs in four phases, each with its own error handling, so a failed phase
        // shows a popup and the next phase still runs, except for the legacy property read, which
        // sits outside any try block.
        var generalAccess = Service<IGeneralAccess>();
        List<Frage> frageList;

        try
        {
            // Grouping by thema_id yields one row per topic that has questions; for example
            // questions in topics A, A and B give two rows and so two updates.
            frageList = await generalAccess.QueryAsync<Frage>("SELECT * FROM Frage GROUP BY Frage.thema_id");
            for (var i = 0; i < frageList.Count; ++i)
            {
                // Marks each topic that already has questions stored locally as downloaded.
                await generalAccess.ExecuteAsync("UPDATE Thema SET IsDownloaded = 1 WHERE obj_id = ?", frageList[i].Thema_id);
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }

        var settingsFunc = Service<ISettingsFunc>();
        var legacyApplication = Service<ILegacyApplication>();
        Thema? thema = null;

        // Reads the legacy app's stored properties; when none are returned the settings phase is
        // skipped and thema stays null.
        var oldSettings = await legacyApplication.GetPropertiesAsync();
        if (oldSettings != null)
        {
            try
            {
                // The legacy active topic is used only when it is stored as a string; it is then
                // looked up, saved as the current topic and selected before the other settings are
                // written to it.
                if (oldSettings.TryGetValue("AktivesThemaId", out var value) && value is string themaId)
                {
                    thema = await Service<IGeneralAccess>().GetObjectWhere<Thema>(x => x.obj_id == themaId);
                    await settingsFunc.SetSetting<string>(x => x.CurrentThema, themaId);
                    await Service<IAccountFunc>().SelectThemaAndGruppenKz(thema);
                }
                else
                {
                    // Without a legacy topic, the imported settings are attached to the topic
                    // loaded on first appearing.
                    thema = CurrentThema;
                }

                foreach (var item in oldSettings)
                {
                    // Null values are skipped so that a missing legacy value does not overwrite
                    // the current setting.
                    if (item.Value == null)
                        continue;

                    // Keys not listed here are ignored; most keys match UserSettings property
                    // names, while the two sync keys use legacy names.
                    switch (item.Key)
                    {
                        case nameof(UserSettings.PlayAppSounds):
                            await settingsFunc.SetSetting<object>(x => x.PlayAppSounds, item.Value, thema);
                            break;
                        case nameof(UserSettings.VibrationOnIncorrectAnswer):
                            await settingsFunc.SetSetting<object>(x => x.VibrationOnIncorrectAnswer, item.Value, thema);
                            break;
                        case nameof(UserSettings.LernleisteAnzeigen):
                            await settingsFunc.SetSetting<object>(x => x.LernleisteAnzeigen, item.Value, thema);
                            break;
                        case "WebSyncUserName":
                            // The legacy credential values are passed through IAppUpdate.Decrypt
                            // before being stored.
                            await settingsFunc.SetSetting<string>(x => x.Username,
                                Service<IAppUpdate>().Decrypt(item.Value?.ToString()), thema);
                            break;
                        case "WebSyncToken":
                            await settingsFunc.SetSetting<string>(x => x.UserToken,
                                Service<IAppUpdate>().Decrypt(item.Value?.ToString()), thema);
                            break;
                        case nameof(UserSettings.GemerkteFragenLernenRandomEnabled):
                            await settingsFunc.SetSetting<object>(x => x.GemerkteFragenLernenRandomEnabled, item.Value, thema);
                            break;
                        case nameof(UserSettings.AutomatischesFragenUpdate):
                            await settingsFunc.SetSetting<object>(x => x.AutomatischesFragenUpdate, item.Value, thema);
                            break;
                        case nameof(UserSettings.LastGemerkteFragenResetDate):
                            await settingsFunc.SetSetting<object>(x => x.LastGemerkteFragenResetDate, item.Value, thema);
                            break;
                        case nameof(UserSettings.DatatransferMobile):
                            await settingsFunc.SetSetting<object>(x => x.DatatransferMobile, item.Value, thema);
                            break;
                        case nameof(UserSettings.VorlesefunktionEnabled):
                            await settingsFunc.SetSetting<object>(x => x.VorlesefunktionEnabled, item.Value, thema);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }

        // FrageScores
        var frageScoreAccess = Service<IFrageScoreAccess>();
        var scoresAccess = Service<IScoresAccess>();
        // Fallback algorithm written later if no algorithm setting is found; it is replaced by the
        // last algorithm, in enum order, for which score history was rebuilt.
        var backupLernalgo = Lernalgorithmus.TalvoraAlgorithmus;

        try
        {
            frageList = await Service<IFrageAccess>().GetAllFragen();

            // A learning system is created per algorithm so that CalculateNewFrageScore applies
            // that algorithm's rules.
            // Only the five modes the old app knew; the other names repeat them, and the later
            // values have no learning system (GetPlainLernalgorythmus throws).
            foreach (var lernalgo in Enum.GetValues<Lernalgorithmus>().Distinct().Where(x => x <= Lernalgorithmus.Pruefung_Completed))
            {
                // A fresh learning-system service is resolved per algorithm so that the algorithm
                // object created from it follows that mode.
                var lernsystem = Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem(lernalgo);
                var lernen = lernsystem.CreateLernalgorythmus();

                for (var i = 0; i < frageList.Count; ++i)
                {
                    var frage = frageList[i];
                    List<Score> fragenScoreList = new();
                    // Only questions without a stored FrageScore for this algorithm are rebuilt;
                    // existing ones are left untouched.
                    var frageScore = await frageScoreAccess.GetFrageScore(frage.obj_id, lernalgo);
                    if (frageScore == null)
                    {
                        // Up to three of the most recent scores serve as history; a question
                        // without any history gets no FrageScore.
                        fragenScoreList = await scoresAccess.GetLastFrageScore(frage.obj_id, lernalgo, 3);
                        if (fragenScoreList != null && fragenScoreList.Count > 0)
                        {
                            backupLernalgo = lernalgo;
                            frageScore = new FrageScore()
                            {
                                frage_id = frage.obj_id,
                                Lernalgorithmus = lernalgo,
                            };
                            // The new FrageScore starts with only its question and algorithm set
                            // and is computed from an empty array plus the fetched history, then
                            // written with replace-or-update.
                            frageScore = lernen.CalculateNewFrageScore(frageScore, Array.Empty<Score>(), fragenScoreList);
                            await generalAccess.ReplaceOrUpdate<FrageScore>(frageScore);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }

        // Other
        bool foundLernalgo = false;
        try
        {
            // The predicate x => true loads every DbSetting row.
            var list = await generalAccess.GetTableWhere<DbSetting>(x => true);
            for (var i = 0; i < list.Count; ++i)
            {
                var dbSetting = list[i];
                // Target topic: the row's own topic if it exists, else the topic from the legacy
                // settings, else the current one.
                var th = await generalAccess.GetObjectWhere<Thema>(x => x.obj_id == dbSetting.thema_id)
                    ?? thema ?? CurrentThema;

                switch (dbSetting.Key)
                {
                    case nameof(UserSettings.Lernalgorithmus):
                        // Only these three algorithm names are recognised; any other stored value
                        // leaves foundLernalgo unchanged for this row.
                        switch (dbSetting.Value)
                        {
                            case "TalvoraAlgorithmus":
                                await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.TalvoraAlgorithmus, th);
                                foundLernalgo = true;
                                break;
                            case "ReihenfolgeLernen":
                                await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.ReihenfolgeLernen, th);
                                foundLernalgo = true;
                                break;
                            case "SchnellesLernen":
                                await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.SchnellesLernen, th);
                                foundLernalgo = true;
                                break;
                        }
                        break;
                    case nameof(UserSettings.AntwortReihenfolgeBeibehalten):
                        // Any value whose lower-case form is not "true" becomes false, so "True"
                        // maps to true and an empty string to false.
                        await settingsFunc.SetSetting<bool>(x => x.AntwortReihenfolgeBeibehalten,
                            dbSetting.Value.ToLower() == "true", th);
                        break;
                }
            }

            // The fallback goes to the legacy topic only, not to each row's topic.
            if (!foundLernalgo)
                await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, backupLernalgo, thema);
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
    }

    [RelayCommand]
    public async Task CopyDatabase()
    {
        // The checks run before any file is touched, so a missing platform feature or path fails
        // without creating the archive.
        try
        {
            // Check if platform support email
            if (!Email.Default.IsComposeSupported)
            {
                throw new Exception("IsComposeSupported is false");
            }

            // Cache directory, database path and receiver address all come from ApplicationInfo; a
            // blank value throws with a message naming the missing entry.
            var cahsePath = Context.GetApplicationInfo(x => x.CashePath);
            if (string.IsNullOrWhiteSpace(cahsePath))
            {
                throw new Exception("No CashePath is set in ApplicationInfo");
            }

            var dbPath = Context.GetApplicationInfo(x => x.DatabasePath);
            if (string.IsNullOrWhiteSpace(dbPath))
            {
                throw new Exception("No DatabasePath is set in ApplicationInfo");
            }

            var receiverEmail = Context.GetApplicationInfo(x => x.MandantEmail);
            if (string.IsNullOrWhiteSpace(receiverEmail))
            {
                throw new Exception("No MandantEmail is set in ApplicationInfo");
            }

            // A leftover archive is deleted first because ZipArchiveMode.Create cannot open over
            // an existing file.
            var destinationArchiveFileName = Path.Combine(cahsePath, "myData.zip");
            if (File.Exists(destinationArchiveFileName))
                File.Delete(destinationArchiveFileName);

            using (var archive = ZipFile.Open(destinationArchiveFileName, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(dbPath, "main.db");
                // The shared-memory and write-ahead-log companions are derived by replacing ".db"
                // in the path; if either file is absent, CreateEntryFromFile throws and no mail is
                // composed.
                archive.CreateEntryFromFile(dbPath.Replace(".db", ".db-shm"), "main.db-shm");
                archive.CreateEntryFromFile(dbPath.Replace(".db", ".db-wal"), "main.db-wal");
            }

            // The archive is disposed before this call, so its contents are complete when it is
            // attached.
            await Email.Default.ComposeAsync(new EmailMessage
            {
                Subject = "Talvora | Error Reporting Support",
                Body = "Please analyze my data",
                BodyFormat = EmailBodyFormat.PlainText,
                To = new List<string>(1) { receiverEmail },
                Attachments = new List<EmailAttachment>(1) { new EmailAttachment(destinationArchiveFileName) }
            });
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            return;
        }
        finally
        {
            // Runs after both success and failure; errors from deleting the archive are swallowed
            // so they cannot replace the exception already shown.
            try
            {
                var cahsePath = Context.GetApplicationInfo(x => x.CashePath);
                if (!string.IsNullOrWhiteSpace(cahsePath))
                    File.Delete(Path.Combine(cahsePath, "myData.zip"));
            }
            catch { }
        }
    }

    #endregion
}
