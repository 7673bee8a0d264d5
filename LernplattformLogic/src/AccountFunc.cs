/*
 * Handles the user account against the remote API and the device's local state. Most remote
 * actions check connectivity first, trim and validate their input, then call the API and copy the
 * outcome into settings: the login stores the username and token, and the e-mail is cached with a
 * timestamp. Logout and account deletion clear the purchased products, scores, subscribed Themen,
 * settings and the current group marker. Selecting a Thema stores it as current, fills in its
 * selected Kapitel if none are stored, and sets the group marker. Store keys are built from app
 * info and the Thema, and read back to a Thema id by matching the same rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.API;
using Lernplattform.Database;
using System.Linq.Expressions;

namespace Lernplattform.Logic
{    
    public class AccountFunc : BasisFunc, IAccountFunc
    {
        /// <summary>
        /// Returns true on every path that gets past the API call, so a failed login reaches the
        /// caller only as an exception.
        /// </summary>
        public virtual async Task<bool> Login(string username, string password)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            // A null username throws here, before any validation runs; the trimmed value is the
            // one validated, sent and stored.
            username = username.Trim();

            IValidationFunc vldt = Service<IValidationFunc>();
            vldt.UsernameOrEmail(username);
            vldt.Password(password);

            ApiResponse<string> response = await Service<Lernplattform.API.IApiAccess>().Login(username, password);

            // The username is saved only after the API call returns, and next to the token taken
            // from the response data.
            await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.Username, username);
            await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.UserToken, response.Data);

            return true;
        }


        public virtual async Task<bool> Register(string username, string email, string password, string passwordRepeated, bool agb, bool newsletter)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            username = username.Trim();
            email = email.Trim();

            IValidationFunc vldt = Service<IValidationFunc>();
            vldt.Username(username);
            vldt.Email(email);
            vldt.Password(password);
            vldt.RepeatedPassword(password, passwordRepeated);
            vldt.Agb(agb);

            // The newsletter flag goes to the API unvalidated; only the AGB flag has to pass
            // validation.
            ApiResponse<bool> response = await Service<Lernplattform.API.IApiAccess>().Register(username, email, password, newsletter);

            return response.Data;
        }
        public virtual async Task<bool> PasswordForgotten(string usernameOrEmail)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            usernameOrEmail = usernameOrEmail.Trim();

            Service<IValidationFunc>().UsernameOrEmail(usernameOrEmail);

            ApiResponse<bool> response = await Service<Lernplattform.API.IApiAccess>().PasswordForgotten(usernameOrEmail);

            return response.Data;
        }
        public virtual async Task<bool> ChangeEmail(string password, string newEmail)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            newEmail = newEmail.Trim();

            IValidationFunc vldt = Service<IValidationFunc>();
            vldt.Email(newEmail);
            vldt.Password(password);

            // A missing review list counts as empty, so a stored username skips the API only when
            // that list names it.
            List<string> reviewAccounts = Context.GetApplicationInfo((ApplicationInfo x) => x.ReviewAccounts) ?? new List<string>();
            string username = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.Username);

            // With no stored username the method also reports success without calling the API.
            if (string.IsNullOrWhiteSpace(username) || reviewAccounts.Contains(username))
                return true; // Bei Apple Accounts soll nichts passieren

            ApiResponse<bool> response = await Service<Lernplattform.API.IApiAccess>().ChangeEmail(password, newEmail);
            // The cached e-mail is replaced only when the server reports success, so a refused
            // change leaves the old cache in place.
            if (response.Data)
                await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CashedEmail, newEmail);

            return response.Data;
        }
        public virtual async Task<bool> ChangePassword(string password, string passwordNew, string passwordNewRepeated)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            IValidationFunc vldt = Service<IValidationFunc>();
            // The current password goes through the same format check as the new one before the
            // API is called.
            vldt.Password(password);
            vldt.Password(passwordNew);
            vldt.RepeatedPassword(passwordNew, passwordNewRepeated);

            List<string> reviewAccounts = Context.GetApplicationInfo((ApplicationInfo x) => x.ReviewAccounts) ?? new List<string>();
            string username = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.Username);

            if (string.IsNullOrWhiteSpace(username) || reviewAccounts.Contains(username))
                return true; // Bei Apple Accounts soll nichts passieren

            ApiResponse<bool> response = await Service<Lernplattform.API.IApiAccess>().ChangePassword(password, passwordNew);
            return response.Data;
        }

        public virtual async Task<string> GetUsername()
        {
            return await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.Username);
        }

        public virtual async Task<string> GetEmail()
        {
            ISettingsFunc settingsFunc = Service<ISettingsFunc>();

            // Serves the cached address until it is older than RefreshContentAfterDays, then asks
            // the API again. With a limit of 7 and a last request 8 days ago, 8 > 7 refreshes.
            // Connectivity is checked only on that path, so a fresh cache works offline.
            string cashedEmail = await settingsFunc.GetSetting((UserSettings x) => x.CashedEmail);
            double refreshContentAfterDays = Context.GetApplicationInfo((ApplicationInfo x) => x.RefreshContentAfterDays);
            DateTime cashedEmailTime = await settingsFunc.GetSetting((UserSettings x) => x.EmailLastRequested);

            if (string.IsNullOrWhiteSpace(cashedEmail) || (DateTime.UtcNow - cashedEmailTime).TotalDays > refreshContentAfterDays)
            {
                if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                    throw new NoInternetException();

                var response = await Service<Lernplattform.API.IApiAccess>().GetEmail();
                cashedEmail = response.Data;
                // Both the address and the request time are stored, which restarts the age count.
                await settingsFunc.SetSetting((UserSettings x) => x.CashedEmail, response.Data);
                await settingsFunc.SetSetting((UserSettings x) => x.EmailLastRequested, DateTime.UtcNow);
            }

            return cashedEmail;
        }

        public virtual async Task Logout(Thema thema = null, bool throwError = true)
        {
            // With throwError false a failed logout sync is swallowed, so the local data below is
            // still cleared.
            try { await Service<ISynchronisationFunc>().LogoutSync(thema); }
            catch (Exception)
            {
                if (throwError) throw;
            }

            IGeneralAccess generalAccess = Service<IGeneralAccess>();
            // The local product, exam result and score tables are emptied before the subscribed
            // Themen are reset.
            await generalAccess.ClearTable<Produkte>();
            await generalAccess.ClearTable<PruefungAuswertung>();
            await generalAccess.ClearTable<Score>();
            await generalAccess.ClearTable<FrageScore>();
            await Service<IThemaAccess>().ResetSubscribedThemen();

            // Group marker and settings are reset last, after the local tables are cleared; only the
            // settings marked DeleteOnLogout (LastVersion and the device's preferences stay).
            Context.SetCurrentGruppenKenzeichen(GruppenKenzeichen.Unknown);
            await Service<ISettingsFunc>().ResetSettings(thema, true);
        }

        public virtual async Task<bool> DeleteAccount()
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            List<string> reviewAccounts = Context.GetApplicationInfo((ApplicationInfo x) => x.ReviewAccounts) ?? new List<string>();
            string username = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.Username);

            // A review account or missing username skips the API but still gets the same local
            // reset as a successful deletion.
            if (string.IsNullOrWhiteSpace(username) || reviewAccounts.Contains(username))
            {
                await Service<ISettingsFunc>().ResetSettings(logout: true);
                await Service<IThemaAccess>().ResetSubscribedThemen();
                Context.SetCurrentGruppenKenzeichen(GruppenKenzeichen.Unknown);
                return true; // Bei Apple Accounts soll nichts passieren
            }

            ApiResponse<bool> response = await Service<Lernplattform.API.IApiAccess>().DeleteUser();
            // Local state is reset only when the server confirms the deletion; otherwise settings
            // and Themen stay unchanged.
            if (response.Data)
            {
                await Service<ISettingsFunc>().ResetSettings(logout: true);
                await Service<IThemaAccess>().ResetSubscribedThemen();
                Context.SetCurrentGruppenKenzeichen(GruppenKenzeichen.Unknown);
            }

            return response.Data;
        }

        public virtual async Task<bool> DeleteLernstand(Thema thema)
        {
            if (Service<IConnectionFunc>().IsInternetAvailable() == InternetType.nein)
                throw new NoInternetException();

            return await Task.FromResult(false);
        }

        public async Task ResetGemerkteFragen(Thema thema, DateTime lastReset)
        {
            IGemerkteFragenAccess gfAccess = Service<IGemerkteFragenAccess>();

            // The questions are deleted first and the reset date is stored for this Thema
            // afterwards, so the date is recorded only once the deletion has returned.
            await gfAccess.DeleteGemerkteFragen(thema, lastReset);
            await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.LastGemerkteFragenResetDate, lastReset, thema);
        }

        public virtual async Task<Thema> GetCurrentThema()
        {
            string themaId = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.CurrentThema);
            // An empty or whitespace id means no Thema is selected, so null is returned without a
            // lookup.
            if (string.IsNullOrWhiteSpace(themaId))
                return null;

            return await Service<IGeneralAccess>().GetObjectWhere((Thema x) => x.obj_id == themaId);
        }

        /// <summary>
        /// Builds the key as bundle id, optional area key and InAppId joined by dots. With bundle
        /// id "app.x", an area key "g1" for the Thema's Gebiet_id, AddGebietsKey true and InAppId
        /// "t5", the key is "app.x.g1.t5". Without a matching area key or with the flag off, it is
        /// "app.x.t5".
        /// </summary>
        public virtual string GetStoreKey(Thema thema)
        {
            Dictionary<string, string> gebietKeys = Context.GetApplicationInfo((ApplicationInfo x) => x.GebietKeys);
            string prefix = Context.GetApplicationInfo((ApplicationInfo x) => x.BundleIdentifier);

            // A missing key table or area leaves the prefix unchanged rather than failing.
            if (gebietKeys?.TryGetValue(thema.Gebiet_id, out string gebietKey) == true)
            {
                if (Context.GetApplicationInfo((ApplicationInfo x) => x.AddGebietsKey))
                    prefix += "." + gebietKey;
            }

            return $"{prefix}.{thema.InAppId}";
        }

        public virtual async Task<string> GetThemaFromStoreKey(string storeKey)
        {
            // Only the last dot-separated part can be the InAppId, so "app.x.g1.t5" narrows the
            // search to Themen with InAppId "t5".
            string lastPart = storeKey.Split('.').Last();
            var themen = await Service<IGeneralAccess>().GetTableWhere((Thema x) => lastPart == x.InAppId);

            // Several Themen can share an InAppId; rebuilding each key with GetStoreKey and
            // comparing the whole key picks the one whose area part matches. An empty string means
            // no match.
            for (int i = 0; i < themen.Count; i++)
                if (GetStoreKey(themen[i]) == storeKey)
                    return themen[i].obj_id;

            return string.Empty;
        }

        public virtual async Task UnlockStorePurches(bool setSyncFlag = false)
        {
            IGeneralAccess generalAccess = Service<IGeneralAccess>();
            IEnumerable<string> storeKeys = await Service<IStoreFunc>().GetPurchasedInAppItems();

            foreach (string storeKey in storeKeys)
                await generalAccess.Insert<Produkte>(new Produkte() { StoreKey = storeKey, Gekauft = true, IsSynced = !setSyncFlag });
        }

        public GruppenKenzeichen GetGruppenKenzeichen(Thema thema)
        {
            // Hyphens become underscores and case is ignored before parsing, so "ab-c" is parsed
            // as "ab_c". A null Thema, a null GruppenKz or a failed parse gives Default.
            return thema is not null && thema.GruppenKz is not null && Enum.TryParse(thema.GruppenKz.Replace('-', '_'), true, out GruppenKenzeichen gruppenKenzeichen) ? gruppenKenzeichen : GruppenKenzeichen.Default;
        }

        public virtual async Task<bool> SelectThemaAndGruppenKz(Thema thema)
        {
            // False only when the Thema is null; any failure below is rethrown after cleanup.
            if (thema is null) return false;

            try
            {
                // The current Thema is stored first, so the catch block has to clear it again when
                // a later step fails.
                await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CurrentThema, thema.obj_id);
                HashSet<string> selectedKapitel = await Service<ISettingsFunc>().GetSetting((UserSettings x) => x.SelectedKapitel, thema) ?? new HashSet<string>();

                // With no Kapitel stored for this Thema, every Kapitel of the Thema is selected
                // and saved.
                if (selectedKapitel.Count == 0)
                {
                    // Lade ausgewählte Kapitel
                    IKapitelAccess kapitelAccess = Service<IKapitelAccess>();
                    selectedKapitel = new HashSet<string>((await kapitelAccess.GetKapitel(thema)).Select(x => x.obj_id));
                    await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.SelectedKapitel, selectedKapitel, thema);
                }

                GruppenKenzeichen gruppenKz = GetGruppenKenzeichen(thema);

                Context.SetCurrentGruppenKenzeichen(gruppenKz);
                await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CurrentGruppenKz, gruppenKz);
            }
            catch
            {
                // Clears the current Thema and sets the marker to Default before rethrowing, so no
                // half-selected Thema stays active.
                await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CurrentThema, string.Empty);
                Context.SetCurrentGruppenKenzeichen(GruppenKenzeichen.Default);

                throw;
            }

            return true;
        }

        public virtual async Task UnsetThemaAndGruppenKz()
        {
            // Unlike the failure path of the selection, this sets the marker to Unknown, both in
            // the context and in the stored setting.
            Context.SetCurrentGruppenKenzeichen(GruppenKenzeichen.Unknown);
            await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CurrentThema, null);
            await Service<ISettingsFunc>().SetSetting((UserSettings x) => x.CurrentGruppenKz, GruppenKenzeichen.Unknown);
        }

        public virtual async Task<bool> IsThemaBought(Thema thema)
        {
            // Free Themen and Themen without an InAppId count as bought without a store lookup.
            if (thema.AppKostenlos || string.IsNullOrWhiteSpace(thema.InAppId))
                return true;

            // The key is taken from the registered IAccountFunc service rather than from this
            // instance.
            string storeKey = Service<IAccountFunc>().GetStoreKey(thema);
            return await Service<IProduktAccess>().IsThemaBought(thema, storeKey);
        }
    }
}
