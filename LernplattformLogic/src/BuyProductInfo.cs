namespace Lernplattform.Logic;

/// <summary>
/// Store product of a topic as the store reports it; null where the store has no product.
/// </summary>
public class BuyProductInfo
{
    public string ProductId { get; set; }
    public string Price { get; set; }
    public string CurrencyCode { get; set; }
}
