/*
 * Declares a single synchronous query that returns an InternetType.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public interface IConnectionFunc
    {
        InternetType IsInternetAvailable();
    }
}
