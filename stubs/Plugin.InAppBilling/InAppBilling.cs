// Stand-in for Plugin.InAppBilling (the app store's billing service), written from StoreFunc's calls. It answers
// unpaid: it offers each asked product at a placeholder price, holds no purchases, and every purchase
// attempt ends with an InAppBillingPurchaseException (no payment made), which StoreFunc.PurchaseInAppItem
// handles as "not bought". Only a test's own call to RecordPurchase adds a purchase, which PurchaseAsync
// and GetPurchasesAsync then return.
namespace Plugin.InAppBilling;

public enum ItemType
{
    InAppPurchase
}

public enum PurchaseState
{
    Purchased
}

public class InAppBillingProduct
{
    public string ProductId { get; set; } = string.Empty;
    public string LocalizedPrice { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
}

public class InAppBillingPurchase
{
    public string ProductId { get; set; } = string.Empty;
    public string TransactionIdentifier { get; set; } = string.Empty;
    public PurchaseState State { get; set; }
}

public class InAppBillingPurchaseException : Exception
{
    public InAppBillingPurchaseException(string message) : base(message) { }
}

public interface IInAppBilling
{
    Task<bool> ConnectAsync();
    Task DisconnectAsync();
    Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
    Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
    Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifiers);
    Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
}

public static class CrossInAppBilling
{
    public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
}

public class InAppBillingImplementation : IInAppBilling
{
    private readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

    public Task<bool> ConnectAsync() => Task.FromResult(true);

    public Task DisconnectAsync() => Task.CompletedTask;

    /// <summary>
    /// Every asked product is offered at a placeholder price.
    /// </summary>
    public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
    {
        return Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds.Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = "0,99", CurrencyCode = "EUR" }).ToList());
    }

    /// <summary>
    /// Only a purchase recorded by a test is paid; any other attempt ends unpaid.
    /// </summary>
    public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
    {
        lock (purchases)
            if (purchases.FirstOrDefault(p => p.ProductId == productId) is { } paid) return Task.FromResult(paid);
        throw new InAppBillingPurchaseException($"The purchase of '{productId}' was not completed: no payment was made");
    }

    /// <summary>
    /// Succeeds for the transactions of recorded purchases only.
    /// </summary>
    public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifiers)
    {
        lock (purchases)
        {
            var results = transactionIdentifiers.Select(id => (id, purchases.Any(p => p.TransactionIdentifier == id))).ToList();
            return Task.FromResult<IEnumerable<(string Id, bool Success)>>(results);
        }
    }

    public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
    {
        lock (purchases) return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
    }

    /// <summary>
    /// For tests only; nothing in the app calls it. Records a paid purchase of productId.
    /// </summary>
    public void RecordPurchase(string productId)
    {
        lock (purchases) purchases.Add(new InAppBillingPurchase { ProductId = productId, TransactionIdentifier = Guid.NewGuid().ToString(), State = PurchaseState.Purchased });
    }
}
