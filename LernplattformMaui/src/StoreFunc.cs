/*
 * Wraps the InAppBilling plugin for buying themen. Each method connects, performs one store
 * operation and disconnects in its finally block, so the connection is closed even when the method
 * throws. A failed connect throws rather than returning an empty result. Products are identified
 * in the store by the store key that IAccountFunc derives from a thema. A successful purchase is
 * also written locally as a Produkte row and pushed to the server.
 */
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Plugin.InAppBilling;

namespace Lernplattform.Maui;

public class StoreFunc : BasisFunc, IStoreFunc
{
    /// <summary>
    /// The result has one entry per thema, holding the product info whose ProductId equals that
    /// thema's store key, or null when the store returned no match. Two themen that compare equal
    /// make ToDictionary throw ArgumentException.
    /// </summary>
    public async Task<Dictionary<Thema, BuyProductInfo>> GetInAppPurchesInfo(IEnumerable<Thema> themen)
    {
        IInAppBilling billing = CrossInAppBilling.Current;

        try
        {
            var connected = await billing.ConnectAsync();
            if (!connected) throw new Exception("Could not connect to Store");

            // Themen without an InAppId are left out of the store query, yet they still get a
            // (null) entry in the result. The store knows its products by store key.
            var productIds = themen.Where(x => !String.IsNullOrWhiteSpace(x.InAppId)).Select(x => Service<IAccountFunc>().GetStoreKey(x));
            var products = await billing.GetProductInfoAsync(
                ItemType.InAppPurchase,
                productIds.ToArray());

            // The Select is deferred, so it is enumerated again for each thema lookup below. The
            // products themselves were already fetched before the disconnect.
            var productInfos = products.Select(x =>
            {
                return new BuyProductInfo()
                {
                    ProductId = x.ProductId,
                    Price = x.LocalizedPrice,
                    CurrencyCode = x.CurrencyCode

                };
            });

            return themen.ToDictionary(thema => thema, thema =>
            {
                // Matched by the same store key that the query used.
                var result = productInfos.FirstOrDefault(x => x.ProductId == Service<IAccountFunc>().GetStoreKey(thema));
                return result;
            });
        }
        finally
        {
            await billing.DisconnectAsync();
        }
    }

    /// <summary>
    /// Returns true only when the store reports Purchased and the first finalize result's flag is
    /// true. Other purchase states and unconfirmed finalization return false without storing
    /// anything. InAppBillingPurchaseException is reported as false, while other exceptions
    /// propagate.
    /// </summary>
    public async Task<bool> PurchaseInAppItem(Thema thema)
    {
        IInAppBilling billing = CrossInAppBilling.Current;

        try
        {
            var connected = await billing.ConnectAsync();
            if (!connected) throw new Exception("Could not connect to Store");

            string storeKey = Service<IAccountFunc>().GetStoreKey(thema);
            var purchase = await billing.PurchaseAsync(storeKey, ItemType.InAppPurchase);
            if (purchase == null) throw new Exception("Could not purchase item");

            if (purchase.State == PurchaseState.Purchased)
            {
                var results = await Plugin.InAppBilling.CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                if (results != null && results.Any() && results.First().Item2)
                {
                    // The row is keyed by thema.obj_id and marked IsSynced false before the forced
                    // sync runs.
                    await Service<IGeneralAccess>().ReplaceOrUpdate<Produkte>(new Produkte() { DatabaseId = thema.obj_id, StoreKey = storeKey, IsSynced = false });
                    // Forced: the purchase is paid, so the interval since the last purchase sync
                    // must not keep it from the server.
                    await Service<ISynchronisationFunc>().SyncPurchase(true);
                    return true;
                }
            }

            return false;
        }
        catch (InAppBillingPurchaseException)
        {
            return false;
        }
        finally
        {
            await billing.DisconnectAsync();
        }
    }

    /// <summary>
    /// Returns the store product ids, which are store keys, of all in-app purchases the store
    /// reports for this account. They are compared against GetStoreKey values, not thema ids.
    /// </summary>
    public async Task<IEnumerable<string>> GetPurchasedInAppItems()
    {
        IInAppBilling billing = CrossInAppBilling.Current;

        try
        {
            var connected = await billing.ConnectAsync();
            if (!connected) throw new Exception("Could not connect to Store");

            var purchasedItems = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
            return purchasedItems.Select(x => x.ProductId);
        }
        finally
        {
            await billing.DisconnectAsync();
        }
    }
}
