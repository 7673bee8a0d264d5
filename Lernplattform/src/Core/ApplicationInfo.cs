/*
 * Holds the app-wide configuration as one mutable object whose properties all have defaults, plus
 * a Clone method that copies it field by field.
 */
using System;
using System.Collections.Generic;

namespace Lernplattform.Core
{
    public class ApplicationInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Mandant { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string BundleIdentifier { get; set; } = string.Empty;
        public bool AddGebietsKey { get; set; }
        public Dictionary<string, string> GebietKeys { get; set; } = [];
        public string MandantWebsite { get; set; } = string.Empty;
        public string MandantEmail { get; set; } = "info@lernapp.example";
        public string ErrorMail { get; set; } = "apps@lernapp.example";
        public int Store { get; set; } = 0;
        public string ContainerId { get; set; } = string.Empty;
        //Path to sqlite database
        public string DatabasePath { get; set; } = string.Empty;
        public string DatabasePathTrace { get; set; } = string.Empty;
        //Url of web api to get fragenkatalog updates, change passwords and send emails
        public string WebApiUrl { get; set; } = string.Empty;
        /// <summary>
        /// With the defaults, HTTP calls get a timeout of 60, up to 3 attempts, and one second
        /// between attempts.
        /// </summary>
        public double HttpClientTimeout { get; set; } = 60;
        public int HttpRetryAttempts { get; set; } = 3;
        public double SecondsBetweenHttpRequestRetry { get; set; } = 1;
        public bool DebugMode { get; set; }
        public double RefreshContentAfterDays { get; set; } = 10;
        /// <summary>
        /// 240 minutes is four hours.
        /// </summary>
        public double RefreshNewsAfterMinutes { get; set; } = 240;
        public string CashePath { get; set; } = string.Empty;
        public bool HasKapitelauswahl { get; set; } = true;
        public bool HasPredefinedKapitels { get; set; } = false;
        // All times are in minutes.
        public int SyncGemerkteFragenTime { get; set; } = 10;
        /// <summary>
        /// 1440 minutes is one day, while the score and SyncGemerkteFragenTime syncs default to
        /// every 10 minutes and purchases to every 60.
        /// </summary>
        public int SyncFragenkatalogTime { get; set; } = 1440;
        public int SyncScoreTime { get; set; } = 10;
        public int SyncPurchaseTime { get; set;} = 60;
        public bool ShowCalculator {get;set;} = false;
        public bool ShowCorrectAnswer {get;set;}
        public bool MultipleChoiceOnlyOneAnswerPossible {get;set;}
        public int VoiceListenDelaySeconds {get;set;} = 5;
        public int NavigationBlockTimer {get;set;} = 1000;
        public int VibrationTime {get;set;} = 500;
        /// <summary>
        /// The test lists start empty, and each TestThemaList entry is a pair of strings.
        /// </summary>
        public List<string> TestGebietList {get;set;} = [];
        public List<(string, string)> TestThemaList {get;set;} = [];
        public List<string> ReviewAccounts {get;set;} = [];
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Strings and value fields are copied, but
        /// GebietKeys, TestGebietList, TestThemaList and ReviewAccounts remain the same instances.
        /// Adding to them through the clone therefore also changes the original.
        /// </summary>
        public ApplicationInfo Clone()
        {
            return (ApplicationInfo)MemberwiseClone();
        }
    }
}
