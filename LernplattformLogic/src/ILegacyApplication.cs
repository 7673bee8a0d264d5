/*
 * Declares asynchronous retrieval of a string-keyed property dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public interface ILegacyApplication
    {
        Task<IDictionary<string, object>> GetPropertiesAsync();
    }
}
