/*
 * Declares the version-update step, a string Decrypt, and a Maui conversion marked Obsolete.
 */
using System;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface IAppUpdate
    {
        Task UpdateToNewVersion();

        [Obsolete]
        Task ConvertFromXamarinToMaui();
        string Decrypt(string data);
    }
}
