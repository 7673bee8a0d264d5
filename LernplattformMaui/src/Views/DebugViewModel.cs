using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using File = System.IO.File;
using Path = System.IO.Path;
using ZipFile = System.IO.Compression.ZipFile;
using ZipArchiveMode = System.IO.Compression.ZipArchiveMode;
using System.IO.Compression;
using System.Windows.Input;
using System.Threading.Tasks;
using System;
using Plugin.InAppBilling;
using Mopups.Services;
#if ANDROID
using Android.OS;
#endif

namespace Lernplattform.Maui.Views
{
    public partial class DebugViewModel : BaseViewModel
    {
        [ObservableProperty]
        public int? lernstandAnzahlScores;
        [ObservableProperty]
        public double? lernstandPercentCorrect;
        [ObservableProperty]
        public int? lernstandOverXDays;
        [ObservableProperty]
        public bool showCorrectAnswers;
        [ObservableProperty]
        public bool debugModeEnabled;

        protected Thema? CurrentThema;

        public override async Task OnFirstAppearing()
        {
            try
            {
                var account = BaseViewModel.Service<IAccountFunc>();
                Thema thema = await account.GetCurrentThema();
                CurrentThema = thema;
                ShowCorrectAnswers = Context.GetApplicationInfo<bool>(x => x.ShowCorrectAnswer);
                DebugModeEnabled = Context.GetApplicationInfo<bool>(x => x.DebugMode);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task ResetLernstand()
        {
            try
            {
                if (CurrentThema == null)
                {
                    throw new NoThemaException();
                }
                var service = BaseViewModel.Service<IScoreFunc>();
                await service.ResetLernstand(CurrentThema);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task ResetSyncTime()
        {
            try
            {
                var SettingsFunc = BaseViewModel.Service<ISettingsFunc>();
                await SettingsFunc.ResetSettings(CurrentThema, syncSettings: true);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task ThrowTestException()
        {
            try
            {
                throw new Exception("Test");
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task StartSync()
        {
            ISynchronisationFunc SyncFunc = BaseViewModel.Service<ISynchronisationFunc>();
            try
            {
                await SyncFunc.SyncPurchase();
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }

            try
            {
                if (CurrentThema == null)
                {
                    throw new NoThemaException();
                }
                await SyncFunc.SyncFragenkatalog(CurrentThema);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }

            try
            {
                if (CurrentThema == null)
                {
                    throw new NoThemaException();
                }
                await SyncFunc.SyncGemerkteFragen(CurrentThema, true);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }

            try
            {
                if (CurrentThema == null)
                {
                    throw new NoThemaException();
                }
                await SyncFunc.SyncScore(CurrentThema);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        [Obsolete]
        public async Task ImportLernstand()
        {
            IGeneralAccess generalAccess = BaseViewModel.Service<IGeneralAccess>();



            try
            {
                var downloaded = await generalAccess.QueryAsync<Frage>("SELECT * FROM Frage GROUP BY Frage.thema_id");

                for (int i = 0; i < downloaded.Count; i++)
                {
                    await generalAccess.ExecuteAsync(sql: "UPDATE Thema SET IsDownloaded = 1 WHERE obj_id = ?", args: downloaded[i].Thema_id);
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }



            ISettingsFunc settingsFunc = BaseViewModel.Service<ISettingsFunc>();
            ILegacyApplication legacyApplication = BaseViewModel.Service<ILegacyApplication>();
            Thema? thema = null;
            var oldSettings = await legacyApplication.GetPropertiesAsync();
            if (oldSettings != null)
            {
                try
                {
                    if (oldSettings!.TryGetValue("AktivesThemaId", out object? value) && value is string themaId)
                    {
                        thema = await BaseViewModel.Service<IGeneralAccess>().GetObjectWhere<Thema>(x => x.obj_id == themaId);
                        await settingsFunc.SetSetting<string>(x => x.CurrentThema, themaId, default);
                        await BaseViewModel.Service<IAccountFunc>().SelectThemaAndGruppenKz(thema!);
                    }
                    else
                    {
                        thema = CurrentThema;
                    }

                    foreach (var setting in oldSettings!)
                    {
                        if (setting.Value == null)
                            continue;

                        switch (setting.Key)
                        {
                            case "PlayAppSounds":
                                await settingsFunc.SetSetting<object>(x => x.PlayAppSounds, setting.Value, thema);
                                break;
                            case "VibrationOnIncorrectAnswer":
                                await settingsFunc.SetSetting<object>(x => x.VibrationOnIncorrectAnswer, setting.Value, thema);
                                break;
                            case "LernleisteAnzeigen":
                                await settingsFunc.SetSetting<object>(x => x.LernleisteAnzeigen, setting.Value, thema);
                                break;
                            case "WebSyncUserName":
                                await settingsFunc.SetSetting<string>(x => x.Username, BaseViewModel.Service<IAppUpdate>().Decrypt(setting.Value?.ToString()), thema);
                                break;
                            case "WebSyncToken":
                                await settingsFunc.SetSetting<string>(x => x.UserToken, BaseViewModel.Service<IAppUpdate>().Decrypt(setting.Value?.ToString()), thema);
                                break;
                            case "GemerkteFragenLernenRandomEnabled":
                                await settingsFunc.SetSetting<object>(x => x.GemerkteFragenLernenRandomEnabled, setting.Value, thema);
                                break;
                            case "AutomatischesFragenUpdate":
                                await settingsFunc.SetSetting<object>(x => x.AutomatischesFragenUpdate, setting.Value, thema);
                                break;
                            case "LastGemerkteFragenResetDate":
                                await settingsFunc.SetSetting<object>(x => x.LastGemerkteFragenResetDate, setting.Value, thema);
                                break;
                            case "DatatransferMobile":
                                await settingsFunc.SetSetting<object>(x => x.DatatransferMobile, setting.Value, thema);
                                break;
                            case "VorlesefunktionEnabled":
                                await settingsFunc.SetSetting<object>(x => x.VorlesefunktionEnabled, setting.Value, thema);
                                break;
                        };
                    }
                }
                catch (Exception ex)
                {
                    await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                    {
                        { "Exception", ex }
                    });
                }
            }

            IFrageScoreAccess frageScoreAccess = BaseViewModel.Service<IFrageScoreAccess>();
            IScoresAccess scoresAccess = BaseViewModel.Service<IScoresAccess>();
            Lernalgorithmus backupLernalgo = Lernalgorithmus.Talvoraalgorithmus;

            try
            {
                var fragen = await BaseViewModel.Service<IFrageAccess>().GetAllFragen();
                // only the five modes the old app knew (see SupportViewModel.ImportLernstand)
                var algos = Enum.GetValues<Lernalgorithmus>().Distinct().Where(x => x <= Lernalgorithmus.Pruefung_Completed);

                foreach (var algo in algos)
                {
                    var ls = BaseViewModel.Service<ILernsystemFunc>();
                    await ls.CreateLernsystem(algo);
                    var lernenAlgo = ls.CreateLernalgorythmus();

                    for (int i = 0; i < fragen.Count; i++)
                    {
                        var frage = fragen[i];
                        List<Score> scores = new List<Score>();
                        FrageScore? score = await frageScoreAccess.GetFrageScore(frage.obj_id, algo);
                        if (score == null)
                        {
                            scores = await scoresAccess.GetLastFrageScore(frage.obj_id, algo, limit: 3);
                            if (scores?.Count > 0)
                            {
                                backupLernalgo = algo;
                                score = new FrageScore { frage_id = frage.obj_id, Lernalgorithmus = algo };
                                score = lernenAlgo.CalculateNewFrageScore(score, newScoreList: Array.Empty<Score>(), lastScores: scores);
                                await generalAccess.ReplaceOrUpdate<FrageScore>(score);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }



            bool foundLernalgo = false;
            try
            {
                var dbSettings = await generalAccess.GetTableWhere<DbSetting>(x => true);
                for (int i = 0; i < dbSettings.Count; i++)
                {
                    var dbSetting = dbSettings[i];
                    Thema settingThema = await generalAccess.GetObjectWhere<Thema>(x => x.obj_id == dbSetting.thema_id) ?? thema ?? CurrentThema!;

                    switch (dbSetting.Key)
                    {
                        case "Lernalgorithmus":
                            switch (dbSetting.Value)
                            {
                                case "TalvoraAlgorithmus":
                                    await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.Talvoraalgorithmus, settingThema);
                                    foundLernalgo = true;
                                    break;
                                case "ReihenfolgeLernen":
                                    await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.ReihenfolgeLernen, settingThema);
                                    foundLernalgo = true;
                                    break;
                                case "SchnellesLernen":
                                    await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, Lernalgorithmus.SchnellesLernen, settingThema);
                                    foundLernalgo = true;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "AntwortReihenfolgeBeibehalten":
                            await settingsFunc.SetSetting<bool>(x => x.AntwortReihenfolgeBeibehalten, dbSetting.Value.ToLower() == "true", settingThema);
                            break;
                        default:
                            break;
                    }
                }

                if (!foundLernalgo)
                {
                    await settingsFunc.SetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, backupLernalgo, thema);
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task CopyDatabase()
        {
            try
            {
                if (!Email.Default.IsComposeSupported)
                {
                    throw new Exception("IsComposeSupported is false");
                }

                var cashePath = Context.GetApplicationInfo<string?>(x => x.CashePath);
                if (String.IsNullOrWhiteSpace(cashePath))
                {
                    throw new Exception("No CashePath is set in ApplicationInfo");
                }

                var databasePath = Context.GetApplicationInfo<string?>(x => x.DatabasePath);
                if (String.IsNullOrWhiteSpace(databasePath))
                {
                    throw new Exception("No DatabasePath is set in ApplicationInfo");
                }

                var email = Context.GetApplicationInfo<string?>(x => x.MandantEmail);
                if (String.IsNullOrWhiteSpace(email))
                {
                    throw new Exception("No MandantEmail is set in ApplicationInfo");
                }

#if ANDROID
                string zipFile = System.IO.Path.Combine(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory!.AbsolutePath, "Download"), "myData.zip");
#else
                string zipFile = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "myData.zip");
#endif

                if (File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                }

                using (var zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
                {
                    zip.CreateEntryFromFile(databasePath, "main.db");
                    zip.CreateEntryFromFile(databasePath.Replace(".db", ".db-shm"), "main.db-shm");
                    zip.CreateEntryFromFile(databasePath.Replace(".db", ".db-wal"), "main.db-wal");
                }

                if (Context.GetApplicationInfo<bool>(x => x.DebugMode))
                {
                    await Share.Default.RequestAsync(new ShareFileRequest
                    {
                        Title = "Share text file",
                        File = new ShareFile(zipFile)
                    });
                    return;
                }

                await Email.Default.ComposeAsync(new()
                {
                    Subject = "Talvora | Error Reporting Support",
                    Body = "Please analyze my data",
                    BodyFormat = EmailBodyFormat.PlainText,
                    To = { email },
                    Attachments =
                {
                    new EmailAttachment(zipFile),
                }
                });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
            finally
            {
                try
                {
                    var cashePath = Context.GetApplicationInfo<string?>(x => x.CashePath);
                    if (!String.IsNullOrWhiteSpace(cashePath))
                    {
                        File.Delete(Path.Combine(cashePath!, "myData.zip"));
                    }
                }
                catch
                {
                    //ignore
                }
            }
        }

        [RelayCommand]
        public async Task GeneriereLernstand()
        {
            try
            {
                if (CurrentThema == null)
                {
                    throw new NoThemaException();
                }
                var debugFunc = BaseViewModel.Service<IDebugFunc>();
                await debugFunc.CreateFakeScore(CurrentThema, LernstandAnzahlScores ?? 100, LernstandPercentCorrect ?? 50, LernstandOverXDays ?? 10);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task ToggleShowCorrectAnswers()
        {
            try
            {
                Context.SetApplicationInfo<bool>(x => x.ShowCorrectAnswer, ShowCorrectAnswers);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task ToggleDebugMode()
        {
            try
            {
                Context.SetApplicationInfo<bool>(x => x.DebugMode, DebugModeEnabled);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object?>
                {
                    { "Exception", ex }
                });
            }
        }

        [RelayCommand]
        public async Task Test()
        {

        }
    }
}
