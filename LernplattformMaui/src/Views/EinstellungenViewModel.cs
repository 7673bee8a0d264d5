/*
 * Builds the data for the settings screen when it first appears, and handles the screen's
 * commands. OnFirstAppearing reads page parameters and loads each user setting through
 * ISettingsFunc. It wraps each setting in an option item whose ValueChangedAction writes the new
 * value back, and groups the items into four collapsible sections. Theme-bound sections need the
 * current Thema, which is stored in CurrentThema and later read by the callbacks and by
 * ResetLernstand; without a theme those sections are hidden and the method returns early. OpenHead
 * folds every other section before toggling the chosen one, and every command shows caught
 * exceptions in an ExceptionPopup instead of letting them escape.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Microsoft.Maui.Dispatching;
using Mopups.Services;

namespace Lernplattform.Maui.Views;

public partial class EinstellungenViewModel : BaseViewModel
{
  /// <summary>
  /// Computed once in OnFirstAppearing from the main display height; it stays 0 when the view has
  /// no dispatcher.
  /// </summary>
  [ObservableProperty]
  public double minHeight;

  [ObservableProperty]
  public DropDownItem allgemein;

  /// <summary>
  /// Filled once with device-wide switches; unlike the theme sections, these settings are read and
  /// written without a Thema.
  /// </summary>
  [ObservableProperty]
  public ObservableCollection<SettingsOptionItem> allgemeineSettings;

  [ObservableProperty]
  public DropDownItem themenspezifisch;

  [ObservableProperty]
  public ObservableCollection<SettingsOptionItem> themenspezifischSettings;

  [ObservableProperty]
  public DropDownItem kapitelauswahl;

  /// <summary>
  /// Holds an optional preset selector at index 0, followed by one mini switch per chapter; the
  /// chapter switches rely on that order.
  /// </summary>
  [ObservableProperty]
  public ObservableCollection<SettingsOptionItem> kapitelauswahlSettings;

  [ObservableProperty]
  public DropDownItem lernstandreset;

  [ObservableProperty]
  public ObservableCollection<SettingsOptionItem> lernstandresetSettings;

  /// <summary>
  /// Set from application info and empty when none is configured; SendEmail reads the address again
  /// instead of using this property.
  /// </summary>
  [ObservableProperty]
  public string supportEmail = string.Empty;

  /// <summary>
  /// Null until OnFirstAppearing loads it, and stays null when no theme is current. The theme-bound
  /// callbacks read this field when they run, not when they are created.
  /// </summary>
  protected Thema CurrentThema;

  public override async Task OnFirstAppearing()
  {
    try
    {
      // Each flag defaults to true when the parameter is absent. With all three defaulted,
      // Allgemein unfolds and the other two stay folded, because their conditions need the other
      // flags to be false.
      GetParameterValue("ShowAllgemein", out bool showAllgemein, true);
      GetParameterValue("ShowThemenspezifisch", out bool showThemenspezifisch, true);
      GetParameterValue("ShowKapitelauswahl", out bool showKapitelauswahl, true);

      IDispatcher? dispatcher = View?.GetDispatcher();
      // The main display height is read on the dispatcher's thread; with a height of 2400 the
      // result is 2400 - 150 + 10 = 2260.
      if (dispatcher != null)
        MinHeight = await dispatcher.DispatchAsync(() => Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Height) - 150 + 10;

      string? supportEmail = Helper.Context.GetApplicationInfo(x => x.MandantEmail);
      // A missing address is reported but does not stop the page from loading.
      if (string.IsNullOrWhiteSpace(supportEmail))
        await Helper.Context.ReportException(new Exception("No MandantEmail is set in ApplicationInfo"), true);
      SupportEmail = supportEmail ?? string.Empty;

      ISettingsFunc settingsFunc = Service<ISettingsFunc>();

      // Allgemein unfolds when requested or when neither of the other two was; the other sections
      // unfold only when requested alone, so at most one starts open.
      Allgemein = new DropDownItem
      {
        HeaderText = Translation("EinstellungenPage_Allgemein"),
        IsUnfolded = showAllgemein || (!showThemenspezifisch && !showKapitelauswahl)
      };

      ObservableCollection<SettingsOptionItem> allgOptions = [];

      // Each switch reads its current value before the item is built and writes every toggle back
      // as object; the callback returns true without checking the write. The icon variant is
      // picked once, from the app theme active at this moment.
      SettingsOptionSwitchItem autoUpdateSetting = new()
      {
        Title = Translation("EinstellungenPage_AutoUpdateLabel"),
        Description = Translation("EinstellungenPage_AutoUpdateText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.AutomatischesFragenUpdate),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.AutomatischesFragenUpdate, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_fragenkatalogaktualisierung_white.png") : MauiImage("settings_icn_options_fragenkatalogaktualisierung_black.png")
      };
      allgOptions.Add(autoUpdateSetting);

      SettingsOptionSwitchItem lernleisteSetting = new()
      {
        Title = Translation("EinstellungenPage_LernleisteLabel"),
        Description = Translation("EinstellungenPage_LernleisteText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.LernleisteAnzeigen),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.LernleisteAnzeigen, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_lernleisteanzeigen_white.png") : MauiImage("settings_icn_options_lernleisteanzeigen_black.png")
      };
      allgOptions.Add(lernleisteSetting);

      SettingsOptionSwitchItem fixRadioButtonsAtBottomSetting = new()
      {
        Title = Translation("EinstellungenPage_AntwortgruppeFixierenLabel"),
        Description = Translation("EinstellungenPage_AntwortgruppeFixierenText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.FixButtonsAtBottom),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.FixButtonsAtBottom, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_antwortgruppefixieren_white.png") : MauiImage("settings_icn_options_antwortgruppefixieren_black.png"),
      };
      allgOptions.Add(fixRadioButtonsAtBottomSetting);

      SettingsOptionSwitchItem vorlesenSetting = new()
      {
        Title = Translation("EinstellungenPage_VorlesenLabel"),
        Description = Translation("EinstellungenPage_VorlesenText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.VorlesefunktionEnabled),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.VorlesefunktionEnabled, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_sound_white.png") : MauiImage("settings_icn_options_sound_black.png")
      };
      allgOptions.Add(vorlesenSetting);

      SettingsOptionSwitchItem vibrationSetting = new()
      {
        Title = Translation("EinstellungenPage_VibrationLabel"),
        Description = Translation("EinstellungenPage_VibrationText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.VibrationOnIncorrectAnswer),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.VibrationOnIncorrectAnswer, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_vibrating_white.png") : MauiImage("settings_icn_options_vibrating_black.png")
      };
      allgOptions.Add(vibrationSetting);

      SettingsOptionSwitchItem datenUebertragungSetting = new()
      {
        Title = Translation("EinstellungenPage_DatenUebertragungLabel"),
        Description = Translation("EinstellungenPage_DatenUebertragungText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.DatatransferMobile),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.DatatransferMobile, value);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_mobiledaten_white.png") : MauiImage("settings_icn_options_mobiledaten_black.png")
      };
      allgOptions.Add(datenUebertragungSetting);


      // The collection is assigned only after it is filled, so the property change fires once with
      // the complete list.
      AllgemeineSettings = allgOptions;

      Themenspezifisch = new DropDownItem
      {
        HeaderText = Translation("EinstellungenPage_Themenspezifisch"),
        IsUnfolded = showThemenspezifisch && !showAllgemein && !showKapitelauswahl
      };
      Kapitelauswahl = new DropDownItem
      {
        HeaderText = "Kapitelauswahl",
        IsUnfolded = showKapitelauswahl && !showAllgemein && !showThemenspezifisch
      };

      // Without a current theme, the theme sections are hidden with empty lists, but the reset
      // section is still created before returning, so the page binds to non-null items.
      CurrentThema = await Service<IAccountFunc>().GetCurrentThema();
      if (CurrentThema == null)
      {
        Themenspezifisch.IsVisible = false;
        ThemenspezifischSettings = [];
        Kapitelauswahl.IsVisible = false;
        KapitelauswahlSettings = [];
        Lernstandreset = new DropDownItem
        {
          HeaderText = Translation("EinstellungenPage_LernstandResetHeader"),
          BottomLineVisible = true
        };
        return;
      }

      // Read per theme; if the stored value has no matching entry below, SelectedItem ends up
      // null.
      Lernalgorithmus currentLernalgorithmus = await settingsFunc.GetSetting((UserSettings x) => x.Lernalgorithmus, CurrentThema);

      // Each entry carries the enum value that the select callback stores and that SelectedActions
      // is keyed by.
      ObservableCollection<SelectItem> selectionItems = new()
      {
        new SelectItem() { Name = "intensives Lernen", Value = Lernalgorithmus.Intensiv },
        new SelectItem() { Name = "schnelles Lernen", Value = Lernalgorithmus.Schnell },
        new SelectItem() { Name = "Reihenfolge / Schulmodus", Value = Lernalgorithmus.Schulmodus }
      };

      ObservableCollection<SettingsOptionItem> themenspOptions = [];

      SettingsOptionSwitchItem fragenreihenfolgeBehaltenSetting = new()
      {
        Title = Translation("EinstellungenPage_AntwortReihenfolgeLabel"),
        Description = Translation("EinstellungenPage_AntwortReihenfolgeText"),
        IsAktiv = await settingsFunc.GetSetting((UserSettings x) => x.AntwortReihenfolgeBeibehalten, CurrentThema),
        ValueChangedAction = async value =>
        {
          await settingsFunc.SetSetting<object>((UserSettings x) => x.AntwortReihenfolgeBeibehalten, value, CurrentThema);
          return true;
        },
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_fragenreihenfolge_behalten_white.png") : MauiImage("settings_icn_options_fragenreihenfolge_behalten_black.png")
      };
      themenspOptions.Add(fragenreihenfolgeBehaltenSetting);

      // The description joins five translated texts, separated by blank lines.
      SettingsOptionSelectItem lernalgorithmusSetting = new()
      {
        Title = Translation("EinstellungenPage_LernalgorithmusLabel"), // Text oben
        Description = Translation("EinstellungenPage_LernalgorithmusWarnung") + Environment.NewLine + Environment.NewLine
        + Translation("EinstellungenPage_LernalgorithmusTextAuswahl") + Environment.NewLine + Environment.NewLine // Auswahl
        + Translation("EinstellungenPage_LernalgorithmusTextIntensiv") + Environment.NewLine + Environment.NewLine // Intensiv
        + Translation("EinstellungenPage_LernalgorithmusTextSchnell") + Environment.NewLine + Environment.NewLine // Schnell
        + Translation("EinstellungenPage_LernalgorithmusTextSchul"), // Schulmodus
        Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_lernmodus_white.png") : MauiImage("settings_icn_options_lernmodus_black.png"),
        ValueChangedAction = async value =>
        {
          // Anything other than a SelectItem carrying a Lernalgorithmus is rejected with false,
          // and nothing is stored.
          if (value is not SelectItem { Value: Lernalgorithmus lernalgorithmus })
            return false;

          await settingsFunc.SetSetting((UserSettings x) => x.Lernalgorithmus, lernalgorithmus, CurrentThema);
          return true;
        },
        SelectedItem = selectionItems.FirstOrDefault(x => x.Value is Lernalgorithmus y && y == currentLernalgorithmus),
        SelectionItems = selectionItems,
        SelectedActions = new Dictionary<object, Func<Task<bool>>>
        {
          { Lernalgorithmus.Schnell, async () =>
            {
              // Intensiv has no entry here; only Schnell and Schulmodus do. Each entry shows a
              // two-button MessagePopup and yields true only when the popup returns the boolean
              // true, so a null or non-bool result counts as false.
              return await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object>
              {
                {"Headline", Translation("SelectionPopup_LernalgoWechsel") },
                {"Message", Translation("SelectionPopup_SchnellesLernen") },
                {"TwoButton", true }
              }) is bool result && result;
            }
          },
          { Lernalgorithmus.Schulmodus, async () =>
            {
              return await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object>
              {
                {"Headline", Translation("SelectionPopup_LernalgoWechsel") },
                {"Message", Translation("SelectionPopup_Schulmodus") },
                {"TwoButton", true }
              }) is bool result && result;
            }
          }
        }
      };
      themenspOptions.Add(lernalgorithmusSetting);

      ThemenspezifischSettings = themenspOptions;

      //Kapitelauswahl

      KapitelauswahlSettings = [];

      // An unset stored value becomes an empty set, so no chapter switch starts active.
      HashSet<string> startSelectedKapitel = await settingsFunc.GetSetting((UserSettings x) => x.SelectedKapitel, CurrentThema) ?? [];
      List<KapitelSelection> predefinedKapitelSelection = Service<IKapitelFilterFunc>().GetPredefinedKapitels(true);
      // The entry with Id -1 acts as the fallback preset. The selector is offered only when that
      // entry exists and at least one other preset is beside it.
      KapitelSelection? predefinedKapitelDefault = predefinedKapitelSelection.FirstOrDefault(x => x.Id == -1);
      if (predefinedKapitelDefault is not null && predefinedKapitelSelection.Count > 1)
      {
        IEnumerable<SelectItem> selectionItemsKapitelPredefined = predefinedKapitelSelection
          .Select(x => new SelectItem() { Id = x.Id, Name = x.Name, Value = x.KapitelIds });

        // The initially selected preset is the one whose ids equal the stored set exactly,
        // ignoring the fallback; without a match, the Id -1 entry is shown.
        SettingsOptionSelectItem kapitelAuswahlSetting = new()
        {
          Title = Translation("EinstellungenPage_KapitelauswahlTitle"),
          Description = Translation("EinstellungenPage_KapitelauswahlDescription"),
          Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_kapitelauswahl_white.png") : MauiImage("settings_icn_options_kapitelauswahl_black.png"),
          ValueChangedAction = async value =>
          {
            // The fallback preset and any value that is not a set of chapter ids are rejected, so
            // choosing the fallback changes nothing stored.
            if (value is not SelectItem selectItem || selectItem.Value is not HashSet<string> || selectItem.Id == -1)
              return false;

            // The chosen set is written to both the exam selection and the chapter selection of
            // the current theme.
            await settingsFunc.SetSetting<object>((UserSettings x) => x.SelectedKapitelPruefung, selectItem.Value, CurrentThema);
            await settingsFunc.SetSetting<object>((UserSettings x) => x.SelectedKapitel, selectItem.Value, CurrentThema);

            // Afterwards every chapter switch is synced: an empty preset set turns all of them on,
            // otherwise only chapters whose id is in the set stay on. Example: preset {a, b}
            // leaves switches a and b on and c off.
            for (int i = 0; i < KapitelauswahlSettings.Count; i++)
            {
              if (KapitelauswahlSettings[i] is SettingsOptionMiniSwitchItem kapitelOption && selectItem.Value is HashSet<string> kapitelIds)
                kapitelOption.IsAktiv = kapitelIds.Count == 0 || ((IEnumerable<object>)kapitelIds).Contains(kapitelOption.Value);
            }
            return true;
          },
          SelectedItem = selectionItemsKapitelPredefined.Where(x => x.Id != -1 && x.Value is HashSet<string> y && y.SetEquals(startSelectedKapitel)).FirstOrDefault()
            ?? selectionItemsKapitelPredefined.FirstOrDefault(x => x.Id == -1),
          SelectionItems = new ObservableCollection<SelectItem>(selectionItemsKapitelPredefined),
        };
        KapitelauswahlSettings.Add(kapitelAuswahlSetting);
      }

      // One mini switch is built per chapter of the theme, in the order returned; each holds its
      // chapter id in Value.
      List<Kapitel> kapitel = await Service<IKapitelAccess>().GetKapitel(CurrentThema);
      foreach (Kapitel x in kapitel)
      {
        SettingsOptionMiniSwitchItem kapitelSetting = new()
        {
          Title = x.Bezeichnung,
          Description = x.Bemerkung,
          Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("settings_icn_options_fragenreihenfolge_behalten_white.png") : MauiImage("settings_icn_options_fragenreihenfolge_behalten_black.png"),
          Value = x.obj_id,
          IsAktiv = startSelectedKapitel.Contains(x.obj_id),
          ValueChangedAction = async value =>
          {
            // Non-bool values are rejected with false, and the stored selection is left untouched.
            if (value is not bool select)
              return false;

            // The current selection is read fresh on every toggle rather than taken from
            // startSelectedKapitel, so earlier toggles and preset choices are included.
            HashSet<string>? currentSelectedKapitels = await settingsFunc.GetSetting((UserSettings x) => x.SelectedKapitel, CurrentThema) ?? [];
            if (select)
            {
              if (!currentSelectedKapitels.Contains(x.obj_id))
                currentSelectedKapitels.Add(x.obj_id);
            }
            else
              currentSelectedKapitels.Remove(x.obj_id);

            // After writing, the preset selector is brought in line with the new set.
            await settingsFunc.SetSetting((UserSettings x) => x.SelectedKapitel, currentSelectedKapitels, CurrentThema);
            // Index 0 exists because this switch itself is in the collection; it is a select item
            // only when the preset selector was added above.
            SettingsOptionItem kapitelSelectionOption = KapitelauswahlSettings[0];
            if (kapitelSelectionOption is SettingsOptionSelectItem kapitelAuswahlOption)
            {
              // An exact set match with a real preset also updates the exam selection; any other
              // set leaves it unchanged and shows the fallback entry. Example: with a preset {a,
              // b}, switching on b while a is already on selects that preset.
              KapitelSelection? predefinedKapitelSelected = predefinedKapitelSelection
                .FirstOrDefault(x => x.Id != -1 && x.KapitelIds.SetEquals(currentSelectedKapitels));
              if (predefinedKapitelSelected != null)
              {
                await settingsFunc.SetSetting((UserSettings x) => x.SelectedKapitelPruefung, predefinedKapitelSelected.KapitelIds, CurrentThema);
              }
              else
              {
                predefinedKapitelSelected = predefinedKapitelDefault;
              }

              // A fresh SelectItem is assigned instead of an entry from SelectionItems; it carries
              // the matched preset's id, name and ids.
              kapitelAuswahlOption.SelectedItem = new SelectItem { Id = predefinedKapitelSelected?.Id ?? 0, Name = predefinedKapitelSelected?.Name ?? string.Empty, Value = predefinedKapitelSelected?.KapitelIds ?? [] };
            }
            return true;
          }
        };
        KapitelauswahlSettings.Add(kapitelSetting);
      }
      // The section shows only when the chapter filter allows it for this theme and at least one
      // option was built.
      Kapitelauswahl.IsVisible = Service<IKapitelFilterFunc>().HasKapitelauswahl(CurrentThema) && KapitelauswahlSettings.Any();

      // lernstand zurücksetzen
      Lernstandreset = new DropDownItem
      {
        HeaderText = Translation("EinstellungenPage_LernstandResetHeader"),
        BottomLineVisible = true
      };
    }
    catch (Exception exception)
    {
        // Any failure while building the page is shown in a popup; properties assigned before the
        // failure keep their values.
        await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
        {
          {"Exception", exception}
        });
    }
  }

  /// <summary>
  /// Exposed to the section headers through the generated OpenHeadCommand; sections are compared by
  /// reference.
  /// </summary>
  [RelayCommand]
  public async Task OpenHead(DropDownItem current)
  {
    try
    {
      // A null argument is reported and otherwise ignored.
      if(current == null)
      {
        await Helper.Context.ReportException(new Exception("current is null"), true);
        return;
      }

      // Every other section is folded first, so after the toggle at most one is open; null
      // sections, as before the page has loaded, are skipped.
      if (Allgemein != null && current != Allgemein)
      {
        Allgemein.IsUnfolded = false;
      }

      if (Themenspezifisch != null && current != Themenspezifisch)
      {
        Themenspezifisch.IsUnfolded = false;
      }

      if (Lernstandreset != null && current != Lernstandreset)
      {
        Lernstandreset.IsUnfolded = false;
      }

      if (Kapitelauswahl != null && current != Kapitelauswahl)
      {
        Kapitelauswahl.IsUnfolded = false;
      }

      // Because this toggles, tapping the open section folds it and leaves every section closed.
      current.IsUnfolded = !current.IsUnfolded;
    }
    catch (Exception exception)
    {
        await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
        {
          {"Exception", exception}
        });
    }
  }

  /// <summary>
  /// Resets scores for CurrentThema only, through the generated ResetLernstandCommand.
  /// </summary>
  [RelayCommand]
  public async Task ResetLernstand()
  {
    try
    {
      // Without a theme, a NoThemaException is raised and shown through the catch popup instead of
      // resetting anything.
      if (CurrentThema is null) throw new NoThemaException();

      // lernstand zurücksetzen
      await Service<IScoreFunc>().ResetLernstand(CurrentThema);
    }
    catch (Exception exception)
    {
        await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
        {
          {"Exception", exception}
        });
    }
  }

  [RelayCommand]
  public async Task SendEmail()
  {
    try
    {
      // The address is read again at call time; a blank one raises an exception that the catch
      // turns into a popup.
      string? supportEmail = Helper.Context.GetApplicationInfo(x => x.MandantEmail);
      if (string.IsNullOrWhiteSpace(supportEmail))
        throw new Exception("No MandantEmail is set in ApplicationInfo");

      // Opens a mailto URI with the address and no subject or body.
      await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync($"mailto:{supportEmail}");

    }
    catch (Exception exception)
    {
      await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new()
      {
        {"Exception", exception}
      });
    }
  }
}
