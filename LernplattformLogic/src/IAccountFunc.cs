/*
 * Declares account operations such as login, registration, password and email changes, and
 * deletion, alongside topic selection and store-purchase handling. Most members are asynchronous
 * and report success as a bool.
 */
using System.Threading.Tasks;
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public interface IAccountFunc
    {
        Task<bool> Login(string username, string password);
        Task<bool> Register(string username, string email, string password, string passwordRepeated, bool agb, bool newsletter);
        Task<bool> PasswordForgotten(string usernameOrEmail);
        Task<bool> ChangeEmail(string password, string newEmail);
        Task<bool> ChangePassword(string password, string passwordNew, string passwordNewRepeated);
        Task<string> GetUsername();
        Task<string> GetEmail();
        /// <summary>
        /// A bare call uses a null thema and throwError set to true.
        /// </summary>
        Task Logout(Thema thema = null, bool throwError = true);
        Task<bool> DeleteAccount();
        Task ResetGemerkteFragen(Thema thema, System.DateTime lastReset);
        Task<Thema> GetCurrentThema();
        /// <summary>
        /// The mapping from Thema to store key is synchronous, while the reverse lookup is
        /// asynchronous and yields a string rather than a Thema.
        /// </summary>
        string GetStoreKey(Thema thema);
        Task<string> GetThemaFromStoreKey(string storeKey);
        Task UnlockStorePurches(bool setSyncFlag = false);
        GruppenKenzeichen GetGruppenKenzeichen(Thema thema);
        Task <bool> SelectThemaAndGruppenKz(Thema thema);
        Task UnsetThemaAndGruppenKz();
        Task<bool> IsThemaBought(Thema thema);
    }
}
