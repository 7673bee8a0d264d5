/*
 * Declares recording purchased Produkte and checking whether a Thema counts as bought under a
 * store key.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IProduktAccess
{
    Task<bool> UpdatePurchase(IEnumerable<Produkte> produktes);
    Task<bool> IsThemaBought(Thema thema, string storeKey);
}
