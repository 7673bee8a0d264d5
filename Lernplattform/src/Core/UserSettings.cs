/*
 * Collects user-level values as plain properties. Each is tagged with SettingInfo, which gives a
 * SettingType scope of Global, Gebiet or Thema plus two booleans. The defaults set here are the
 * values every fresh instance starts from.
 */
using System;
using System.Collections.Generic;

namespace Lernplattform.Core
{
    public class UserSettings
    {
        /// <summary>
        /// The request and sync timestamps default to DateTime.MinValue, so until one is set, any
        /// comparison with the current time sees it as long past. The third SettingInfo argument is
        /// true for exactly the nine request and sync timestamps, and false for every other
        /// property, including LastGemerkteFragenResetDate.
        /// </summary>
        [SettingInfo(SettingType.Global, false, true)]
        public DateTime GebietLastRequested { get; set; }
        /// <summary>
        /// ThemenLastRequested is the only property scoped to SettingType.Gebiet.
        /// </summary>
        [SettingInfo(SettingType.Gebiet, false, true)]
        public DateTime ThemenLastRequested { get; set; }
        [SettingInfo(SettingType.Global, false, true)]
        public DateTime LegalLastRequested { get; set; }
        [SettingInfo(SettingType.Global, true, true)]
        public DateTime EmailLastRequested { get; set; }
        [SettingInfo(SettingType.Global, true, true)]
        public DateTime NewsLastRequested { get; set; }
        [SettingInfo(SettingType.Global, true, true)]
        public DateTime LastPurchaseSync { get; set; }
        /// <summary>
        /// The Thema scope covers eight properties: the three Thema sync times,
        /// LastGemerkteFragenResetDate, both Kapitel selections, Lernalgorithmus and
        /// LetztePruefungsauswahl.
        /// </summary>
        [SettingInfo(SettingType.Thema, true, true)]
        public DateTime LastScoreSync { get; set; }
        [SettingInfo(SettingType.Thema, true, true)]
        public DateTime LastFragenkatalogSync { get; set; }
        [SettingInfo(SettingType.Thema, true, true)]
        public DateTime LastGemerkteFragenSync { get; set; }
        [SettingInfo(SettingType.Thema, true, false)]
        public DateTime LastGemerkteFragenResetDate { get; set; }
        /// <summary>
        /// AutomatischesFragenUpdate, LernleisteAnzeigen, GemerkteFragenLernenRandomEnabled,
        /// ShowTimer and DatatransferMobile default to true, while the other bools start false.
        /// </summary>
        [SettingInfo(SettingType.Global, true, false)]
        public bool AutoSyncScore { get; set; }
        [SettingInfo(SettingType.Global, true, false)]
        public bool FixButtonsAtBottom { get; set; }
        [SettingInfo(SettingType.Global, true, false)]
        public bool VorlesefunktionEnabled { get; set; }
        [SettingInfo(SettingType.Global, true, false)]
        public bool VoiceAssistant {get;set;}
        /// <summary>
        /// The second SettingInfo argument is false only for GebietLastRequested,
        /// ThemenLastRequested, LegalLastRequested, PlayAppSounds, VibrationOnIncorrectAnswer,
        /// LastVersion and GemerkteFragenLernenRandomEnabled.
        /// </summary>
        [SettingInfo(SettingType.Global, false, false)]
        public bool PlayAppSounds { get; set; }
        [SettingInfo(SettingType.Global, false, false)]
        public bool VibrationOnIncorrectAnswer { get; set; }
        [SettingInfo(SettingType.Global, false, false)]
        public string LastVersion { get; set; } = "0.0.0";
        [SettingInfo(SettingType.Global, true, false)]
        public string Username { get; set; } = string.Empty;
        [SettingInfo(SettingType.Global, true, false)]
        public string Email { get; set; } = string.Empty;
        [SettingInfo(SettingType.Global, true, false)]
        public string UserToken { get; set; } = string.Empty;
        [SettingInfo(SettingType.Global, true, false)]
        public string CurrentThema { get; set; } = string.Empty;
        [SettingInfo(SettingType.Global, true, false)]
        public GruppenKenzeichen CurrentGruppenKz { get; set; } = GruppenKenzeichen.NO;
        [SettingInfo(SettingType.Global, true, false)]
        public string LastMenuPage { get; set; } = string.Empty;
        [SettingInfo(SettingType.Global, true, false)]
        public string CashedEmail { get; set; } = string.Empty;
        /// <summary>
        /// Both Kapitel selections start as empty sets, not null.
        /// </summary>
        [SettingInfo(SettingType.Thema, true, false)]
        public HashSet<string> SelectedKapitel { get; set; } = [];
        [SettingInfo(SettingType.Thema, true, false)]
        public HashSet<string> SelectedKapitelPruefung { get; set; } = [];
        [SettingInfo(SettingType.Thema, true, false)]
        public Lernalgorithmus Lernalgorithmus { get; set; } = Lernalgorithmus.TalvoraAlgorithmus;
        /// <summary>
        /// The default of -1 is distinct from any non-negative value.
        /// </summary>
        [SettingInfo(SettingType.Thema, true, false)]
        public int LetztePruefungsauswahl { get; set; } = -1;
        [SettingInfo(SettingType.Global, true, false)]
        public bool AutomatischesFragenUpdate { get; set; } = true;
        [SettingInfo(SettingType.Global, true, false)]
        public bool LernleisteAnzeigen { get; set; } = true;
        [SettingInfo(SettingType.Global, false, false)]
        public bool GemerkteFragenLernenRandomEnabled { get; set; } = true;
        [SettingInfo(SettingType.Global, true, false)]
        public bool ShowTimer {get;set;} = true;
        [SettingInfo(SettingType.Global, true, false)]
		public bool AntwortReihenfolgeBeibehalten {get;set;}
        [SettingInfo(SettingType.Global, true, false)]
		public bool DatatransferMobile {get;set;} = true;
    }
}
