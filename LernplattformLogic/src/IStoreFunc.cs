/*
 * Declares in-app store access: product info per Thema, buying a Thema, and listing purchased
 * items as strings.
 */
using Lernplattform.Core;

namespace Lernplattform.Logic;
public interface IStoreFunc
{
    Task<Dictionary<Thema, BuyProductInfo>> GetInAppPurchesInfo(IEnumerable<Thema> themen);
    Task<bool> PurchaseInAppItem(Thema thema);
    Task<IEnumerable<string>> GetPurchasedInAppItems();
}
